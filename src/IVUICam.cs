using UnityEngine;

/// <summary>
/// Toggles its own GameObject: it is active while a modal popup is open or data mode is on, and
/// inactive in graphic mode.
/// </summary>
public class IVUICam : MonoBehaviour
{
    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.ModalPopupOpend, OnGameMenuOpend);
        IVGameEvent.AddListener(IVGameEventEnum.ModalPopupClosed, OnGameMenuClosed);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchGraphicMode, OnGraphicMode);

        // Listeners are registered before the object deactivates itself, so it starts hidden but
        // still reacts to events.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ModalPopupOpend, OnGameMenuOpend);
        IVGameEvent.RemoveListener(IVGameEventEnum.ModalPopupClosed, OnGameMenuClosed);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchGraphicMode, OnGraphicMode);
    }

    private void OnGameMenuClosed()
    {
        // Closing a popup hides the object only outside data mode.
        if (!IVGameData.IsDataMode)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnGameMenuOpend()
    {
        gameObject.SetActive(true);
    }

    private void OnGraphicMode()
    {
        gameObject.SetActive(false);
    }

    private void OnDataMode()
    {
        gameObject.SetActive(true);
    }
}
