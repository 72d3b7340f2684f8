/*
 * A button that opens the session popup in the mode set in _mode. It hides itself on the Shot game
 * event and shows again on InitializedScene. Guests have the whole object destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVSessionUI : MonoBehaviour
{
    [SerializeField] private Button _button;

    [Tooltip("DR:0, NP:1, PT:2")]
    [SerializeField] private int _mode;

    private void Awake()
    {
        _button.onClick.AddListener(OnButtonClick);

        if(IVUserManager.Instance.IsGuest)
        {
            // Destroy is deferred to the end of the frame, so the listeners below are still
            // registered and OnDestroy removes them.
            Destroy(this.gameObject);
		}

        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnIntializedScene);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnIntializedScene);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    private void OnShot()
    {
        Hide();
    }

    private void OnIntializedScene()
    {
        Show();
    }

    private void OnButtonClick()
    {
        // The bool-result popup comes from a resource path, and its IVSessionPopup component then
        // gets the mode.
        var popup = IVPopupManager.CreatePopup<bool>("Popup/IVSessionPopup", null, IVPopupType.CameraPopup);
        popup.GetComponent<IVSessionPopup>().Init(_mode);
    }
}
