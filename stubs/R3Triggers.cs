// Stand-in for R3's Unity triggers (R3.Triggers), fed by the engine stand-in's OnTriggerEnter messages.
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
