/*
 * Re-exposes this object's trigger enter and exit callbacks as UnityEvents hidden from the
 * Inspector, so listeners are added in code, as IVHolecupController does for its three triggers.
 */
using UnityEngine;
using UnityEngine.Events;

public class IVHolecup : MonoBehaviour
{
    [HideInInspector]
    public UnityEvent<Collider> triggerEnter = new UnityEvent<Collider>();

    [HideInInspector]
    public UnityEvent<Collider> triggerExit = new UnityEvent<Collider>();

    private void OnTriggerEnter(Collider other)
    {
        this.triggerEnter.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        this.triggerExit.Invoke(other);
    }
}
