/*
 * Confirms account deletion by asking for the user's password. Awake puts the current credit
 * balance into the description value. The password is checked for spaces and length when editing
 * ends. OnContinueButtonClick sends the user name and password. A success message then closes this
 * popup. A failure shows the API error and re-enables input.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IVDeleteAccountPopup : IVBasePopup<bool>
{

    #region SerializeField

    [SerializeField]
    private IVInputfieldTemplate _pwInputTPL = null;
    [SerializeField]
    private IVLocalizedText _descriptionText = null;
    [SerializeField]
    private Button _continueButton = null;
    [SerializeField]
    private GameObject _progress = null;

    #endregion

    #region MonoBehaviour Fields    

    private void Awake()
    {
        // Selecting the field resets its color, clearing any red or green from the last check.
        _pwInputTPL._inputField.onSelect.AddListener((btext) => { _pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL; });
        _pwInputTPL._inputField.onEndEdit.AddListener((btext) => { OnPWInput(_pwInputTPL._inputField.text); });
        _continueButton.onClick.AddListener(OnContinueButtonClick);

        _descriptionText.UpdateValue(SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance.ToString());
    }

    #endregion

    #region Action / Event

    /// <summary>
    /// Only colors the field and sets a message; it does not block Continue. A space is checked
    /// before length, so "ab c" shows the space message even though it is also short.
    /// </summary>
    public void OnPWInput(string inputText)
    {
        if (inputText.Contains(" "))
        {
            _pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _pwInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Space");
        }
        else if (inputText.Length < 8)
        {
            _pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _pwInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Shot");
        }
        else
        {
            _pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
            _pwInputTPL._description.text = "";
        }
    }

    public void OnContinueButtonClick()
    {
        string id = SingletonMonoBehaviour<IVUserManager>.Instance.UserName;
        string password = _pwInputTPL._inputField.text;

        // Only an empty password is rejected here; the length rule from OnPWInput is not repeated.
        if (string.IsNullOrEmpty(password))
        {
            _pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            return;
        }

        _progress.SetActive(true);

        // Input and button stay locked until the callback runs. Only the failure path unlocks
        // them.
        _pwInputTPL._inputField.enabled = false;
        _continueButton.interactable = false;

        VELSALIO.Web.Api.DeleteAccount(id, password,(resp) =>
        {
            if (resp.IsSuccess)
            {
                // This popup closes with true only after the user dismisses the confirmation. The
                // saved login keys are deleted at that point.
                var popup = IVPopupManager.CreatePopup<bool>("Popup/IVDescriptionPopup", (result) =>
                {
                    Close(true);
                    PlayerPrefs.DeleteKey("rememberMe");
                    PlayerPrefs.DeleteKey("userID");
                    PlayerPrefs.DeleteKey("userPW");
                }, IVPopupType.Auto);                

                popup.GetComponent<IVDescriptionPopup>().Set(IVLocalizationManager.Localize("Account.DeleteAccount"), IVLocalizationManager.Localize("DeleteAccount.Done"));
            }
            else
            {
                OnDeleteAccountFailed(resp.statusCode, resp.detailCode);
            }

            // Runs after both outcomes, so the spinner is hidden on success as well.
            _progress.SetActive(false);
        });
    }

    private void OnDeleteAccountFailed(int statusCode, string detailCode)
    {
        _progress.SetActive(false);

        // The error text uses the detail code as key, followed by the code in parentheses. If the
        // detail code is empty, the status code is shown instead.
        _pwInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey($"APIError.{detailCode}");

        _pwInputTPL._description.text += $" ({(string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode)})";

        _continueButton.interactable = true;
        _pwInputTPL._inputField.enabled = true;
    }

    #endregion

    #region Private Methods

    public void Close(bool result)
    {
        _result = result;        

        base.Close();
    }

    #endregion
}
