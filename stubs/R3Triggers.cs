// Stand-in for R3's Unity triggers (R3.Triggers), which no registry serves; R3 itself is the real package. The
// observable is fed by the OnTriggerEnter messages that the engine stand-in sends to the component's GameObject.
using UnityEngine;

namespace R3.Triggers;

public class ObservableTriggerEnterTrigger : MonoBehaviour
{
    internal readonly Subject<Collider> entered = new();
    void OnTriggerEnter(Collider other) => entered.OnNext(other);
}

public static class ObservableTriggerExtensions
{
    public static Observable<Collider> OnTriggerEnterAsObservable(this Component component) =>
        (component.GetComponent<ObservableTriggerEnterTrigger>() ?? component.gameObject.AddComponent<ObservableTriggerEnterTrigger>()).entered;
}
