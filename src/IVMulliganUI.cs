/*
 * Shows a mulligan button after each scene initialization if there is a previous player who has
 * not used a mulligan, and hides it on every shot. A click opens a confirmation popup for that
 * player, and a true result calls UseMulligan on the player controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVMulliganUI : MonoBehaviour
{
    [SerializeField] private GameObject _parentUI;
    [SerializeField] private Button _button;
    [SerializeField] private IVPlayerController _playerController = null;
    private GameObject _popupGo;

    private void Awake()
    {
        _button.onClick.AddListener(OnButtonClick);

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, Hide);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, Hide);
    }

    private void OnInitializedScene()
    {
        if (_playerController.PreviouPlayer != null && _playerController.PreviouPlayer.useMulligan == false)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        _parentUI.SetActive(true);
    }

    private void Hide()
    {
        _parentUI.SetActive(false);
    }

    private void OnButtonClick()
    {
        // Further clicks do nothing while the earlier popup object exists. Unity's == treats a
        // destroyed object as null, so a new popup can open once the old one is destroyed.
        if (_popupGo == null)
        {
            _popupGo = IVPopupManager.CreatePopup<bool>("Popup/IVMulliganPopup", (bool useMulligan) =>
            {
                if (useMulligan)
                {
                    _playerController.UseMulligan();
                }
            }, IVPopupType.OverlayPopup);

            _popupGo.GetComponent<IVMulliganPopup>().Set(_playerController.PreviouPlayer);
        }
    }
}
