/*
 * Opens the in-game menu popup when the remote's Menu button is pressed, between scene
 * initialization and the next shot. Scene initialization subscribes to IR input and allows
 * showing; a shot unsubscribes and blocks showing until the scene initializes again.
 */
using UnityEngine;

public class IVInGameMenuPopupCaller : MonoBehaviour
{
    [SerializeField]
    private GameObject _inGameMenuPopupPrefab;

    private GameObject _popupGo;

    private bool _canShow;


    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        // Also removes the IR listener, because it stays registered if no shot happened before
        // destruction.
        IVIRInputManager.RemoveListener(OnIREvent);
    }

    private void OnShot()
    {
        IVIRInputManager.RemoveListener(OnIREvent);
        _canShow = false;
    }

    private void OnInitializedScene()
    {
        IVIRInputManager.AddListener(OnIREvent);
        _canShow = true;
    }

    private void OnIREvent(IVIRInputManager.IREvent irEvent, IVIRInputManager.IRAction irAction)
    {
        if(irEvent == IVIRInputManager.IREvent.Menu && irAction == IVIRInputManager.IRAction.Pressed)
        {
            ShowInGameMenuPopup();
        }
    }

    public void ShowInGameMenuPopup()
    {
        // A destroyed popup compares equal to null in Unity, so a new popup can open once the
        // previous one is gone.
        if (_canShow && _popupGo == null)
        {
            _popupGo = IVPopupManager.CreatePopup<bool>(_inGameMenuPopupPrefab, null, IVPopupType.CameraPopup).gameObject;
        }
    }
}
