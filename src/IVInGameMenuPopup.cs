/*
 * In-game menu popup with back, quit-to-main and target-alignment buttons. Showing and closing
 * raise the modal opened and closed game events, and Close(bool) stores the result before the base
 * close runs. _popupGo remembers the quit confirmation so repeated clicks don't stack more popups.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVInGameMenuPopup : IVBasePopup<bool>
{
    [SerializeField] protected Button _backbutton;
    [SerializeField] protected Button _quitbutton;
    [SerializeField] protected Button _targetAlignmentButton;

    [Space]
    [SerializeField] protected GameObject _exitPopupPrefab = null;

    /// <summary>
    /// Only the quit button assigns this. While it is non-null, both quit and target alignment are
    /// ignored, and Unity's null check reports true again once the confirmation object is
    /// destroyed.
    /// </summary>
    GameObject _popupGo;

    protected virtual void Awake()
    {
        // 메뉴 버튼 클릭 이벤트 등록하기
        _backbutton.onClick.AddListener(() =>
        {
            Close(true);
        });

        _quitbutton.onClick.AddListener(() =>
        {
            // 확인 팝업 옵션 띄우기
            if (_popupGo == null)
            {
                // Only a confirmed result leaves for the main scene; cancelling just closes the
                // confirmation.
                _popupGo = IVPopupManager.CreatePopup<bool>(_exitPopupPrefab, (result) =>
                {
                    if (result)
                    {
                        IVSceneController.ChangeSceneTo(IVSceneEnum.MAIN_SCENE);
                    }
                });
                // 메시지 텍스트를 조정한다.
                _popupGo.GetComponent<IVConfirmPopup>().Set("Popup.GoMain");
            }
        });

        _targetAlignmentButton.onClick.AddListener(() =>
        {
            if (_popupGo == null)
            {
                // The aiming popup opens only while BLE is connected; otherwise the Bluetooth
                // popup opens instead.
                if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected)
                {
                    IVPopupManager.CreatePopup<bool>("Popup/IVAimingStickPopup", null);
                }
                else
                {
                    IVPopupManager.CreatePopup<bool>("Popup/IVBluetoothPopup", null);
                }
            }
        });
    }

    public override void Show()
    {
        base.Show();
        IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupOpend);
    }

    public void Close(bool result)
    {
        _result = result;
        Close();
    }

    public override void Close()
    {
        // The closed event is raised before the base close runs.
        IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupClosed);
        base.Close();
    }
}
