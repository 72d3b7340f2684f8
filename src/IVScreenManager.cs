/*
 * Polls the screen size every frame. On a change, it stores the new resolution and notifies
 * listeners through a UnityEvent queued on the main thread dispatcher.
 */
using UnityEngine;
using UnityEngine.Events;

public class IVScreenManager : SingletonMonoBehaviour<IVScreenManager>
{
    private readonly UnityEvent _onScreenChanged = new UnityEvent();

    protected float _width;
    protected float _height;
    
    public static void AddListener(UnityAction listener)
    {
        if (Quitting) return;
        if (Instance == null) return;

        Instance._onScreenChanged.AddListener(listener);
    }

    public static void RemoveListener(UnityAction listener)
    {
        if (Quitting) return;
        if (Instance == null) return;

        Instance._onScreenChanged.RemoveListener(listener);
    }

    private static void OnScreenChanged()
    {
        if (Quitting) return;
        if (Instance == null) return;

        IVGraphicQualitySetter.ORIGINAL_RESOLUTION = new Vector2Int(Screen.width, Screen.height);
        
        // Listeners run later from the dispatcher's queue, not inside this Update call.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            Instance._onScreenChanged.Invoke();
        });
    }


    protected override void OnAwake()
    {
        // Seeding with the current size keeps the first Update from reporting a change.
        _width = Screen.width;
        _height = Screen.height;
    }


    protected virtual void Update()
    {
        // Example: a resize from 1920x1080 to 1280x720 fires once, after which the stored size
        // matches again.
        if (Screen.width != _width || Screen.height != _height)
        {
            _width = Screen.width;
            _height = Screen.height;

            OnScreenChanged();
        }
    }
	
}
