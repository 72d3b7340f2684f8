/*
 * Dispatches parameterless game events by IVGameEventEnum key, with one UnityEvent per key.
 * Raising a key that never had a listener added does nothing.
 */
using UnityEngine.Events;

public static class IVGameEvent
{
    /// <summary>
    /// Entries are only ever added, so a key keeps its empty UnityEvent after its last listener is
    /// removed.
    /// </summary>
    private static readonly System.Collections.Generic.IDictionary<IVGameEventEnum, UnityEngine.Events.UnityEvent> _events = new System.Collections.Generic.Dictionary<IVGameEventEnum, UnityEngine.Events.UnityEvent>();

    public static void RaiseEvent(IVGameEventEnum type)
    {
        if(_events.TryGetValue(type, out var unityEvent))
        {
            unityEvent.Invoke();
        }
    }

    public static void AddListener(IVGameEventEnum type, UnityAction action)
    {
        if(_events.TryGetValue(type, out var unityEvent))
        {
            unityEvent.AddListener(action);
        }
        else
        {
            // A key's UnityEvent is created by its first AddListener call.
            _events.Add(type, new UnityEvent());
            _events[type].AddListener(action);
        }
    }

    public static void RemoveListener(IVGameEventEnum type, UnityAction action)
    {
        if(_events == null)
        {
            return;
        }
        
        if(_events.TryGetValue(type, out var unityEvent))
        {
            // Removing from a key that was never added is a no-op.
            unityEvent.RemoveListener(action);
        }
    }
}
