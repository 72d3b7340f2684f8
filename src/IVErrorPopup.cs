/*
 * Shows an error from an IVException with Retry (true) and Quit (false) choices. Closing raises
 * ModalPopupClosed before the base close.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVErrorPopup : IVBasePopup<bool>
{
    #region SerializeField

    [SerializeField]
    private IVLocalizedText _titleText = null;
    [SerializeField]
    private IVLocalizedText _contentText = null;
    [SerializeField]
    private Button _retryButton = null;
    [SerializeField]
    private Button _quitButton = null;

    #endregion

    #region MonoBehaviourFunctions

    private void Awake()
    {
        _retryButton.onClick.AddListener(() => { Close(true); });
        _quitButton.onClick.AddListener(() => { Close(false); });
    }

    #endregion

    #region Public methods

    public void Set(IVException exception)
    {
        _titleText.UpdateLocalizeKey("ErrorPopup.Title");
        // The message key comes from the error type, and the numeric code is appended. For
        // example, ErrorCode 12 adds " E12".
        _contentText.UpdateLocalizeKey($"ErrorPopup.Description.{exception.Errortype}");
        _contentText.text += " E" + exception.ErrorCode;

        // Logs the inner exception if there is one; it is not shown in the popup.
        if (exception.BaseException != null)
            Debug.LogException(exception.BaseException);
    }

    #endregion

    #region privateMethods

    public void Close(bool result)
    {
        _result = result;

        IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupClosed);

        base.Close();
    }

    #endregion
}
