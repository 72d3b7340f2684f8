/*
 * Forwards this object's trigger enter and exit callbacks to two C# events, passing the other
 * collider through; with no subscribers the callbacks do nothing.
 */
using UnityEngine;

public class IVHoleInController : MonoBehaviour
{
    public delegate void HoleTriggerEventDelegate(Collider other);
    public delegate void HoleTriggerExitEventDelegate(Collider other);

    public event HoleTriggerEventDelegate triggerEvent;
    public event HoleTriggerExitEventDelegate triggerExitEvent;

    private void OnTriggerEnter(Collider other)
    {
        if (triggerEvent != null)
        {
            triggerEvent(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (triggerExitEvent != null)
        {
            triggerExitEvent(other);
        }
    }
}
