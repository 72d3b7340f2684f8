/*
 * Logs the object's name and the current call stack each time this component is enabled or
 * disabled.
 */
using UnityEngine;

public class IVActiveTracker : MonoBehaviour
{
    void OnEnable()
    {
        Debug.Log($"IVActiveTracker: {name} was enabled at:\n{new System.Diagnostics.StackTrace()}");
    }

    void OnDisable()
    {
        Debug.Log($"IVActiveTracker: {name} was disabled at:\n{new System.Diagnostics.StackTrace()}");
    }
}
