/*
 * Spins the object about world-up at 10 degrees per second and bobs its local height between -0.2
 * and 0.2, following a sine of the time since the level loaded.
 */
using UnityEngine;
public class CollectableAnimation : MonoBehaviour
{
    void Update()
    {
        var euler = transform.rotation.eulerAngles;
        euler.y += Time.deltaTime * 10;
        transform.rotation = Quaternion.Euler(euler);

        var pos = transform.localPosition;
        pos.y = Mathf.Sin(Time.timeSinceLevelLoad) * 0.2f;
        transform.localPosition = pos;
    }
}
