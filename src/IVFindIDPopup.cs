/*
 * Sends the user's ID reminder to an e-mail address. The e-mail is checked when editing ends, and
 * only a matching address is stored in _email. The find button calls the API and shows a "sent"
 * message. On failure it shows an error, and the request can be retried.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IVFindIDPopup : IVBasePopup<bool>
{
    public IVInputfieldTemplate _emailInputTPL;
    public Button _findButton;
    public Button _backButton;
    public TMP_Text _description;
    public GameObject _progress;

    private string _email;
    private bool _done;

    void Start()
    {
        _emailInputTPL._inputField.onSelect.AddListener((btext) => { _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL; });
        _emailInputTPL._inputField.onEndEdit.AddListener((btext) => { OnEmailInput(_emailInputTPL._inputField.text); });

        _findButton.onClick.AddListener(() =>
        {
            // The old error text is cleared and the spinner shown before validation, so
            // OnFindButton must hide the spinner on every early return.
            _description.text = "";
            _progress.SetActive(true);
            OnFindButton();
        });

        _backButton.onClick.AddListener(() => { Close(false); });
    }

    public void OnEmailInput(string inputText)
    {
        // Cleared first so an invalid edit drops any address that was valid earlier.
        _email = "";

        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?");

        if (!regex.IsMatch(inputText))
        {
            _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _emailInputTPL._description.text = IVLocalizationManager.Localize("Login.CreateProfile.Email.Wrong.Format");
        }
        else
        {
            _email = inputText;
            _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
            _emailInputTPL._description.text = "";
        }
    }

    public void OnFindButton()
    {
        // _done starts true and is cleared by any failed check; only the e-mail is checked.
        _done = true;

        if (string.IsNullOrWhiteSpace(_email))
        {
            _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _done = false;
        }

        if (!_done)
        {
            _progress.SetActive(false);
            return;
        }

        _findButton.interactable = false;
        _emailInputTPL._inputField.enabled = false;              
        _backButton.interactable = false;

        VELSALIO.Web.Api.FindID(_email, (res) =>
        {
            if (res.IsSuccess)
            {
                // The message popup's result is passed on as this popup's result.
                var popup = IVPopupManager.CreatePopup<bool>("Popup/IVDescriptionPopup", (result) =>
                 {
                     Close(result);
                 }, IVPopupType.Auto);

                popup.GetComponent<IVDescriptionPopup>().Set("Login.FindID", "Login.FindID.Sent.Email", _email);
            }
            else
            {
                OnFindIDFail(res.statusCode, res.detailCode);
            }

            // Back and input are unlocked in both outcomes. The find button is unlocked only by
            // OnFindIDFail.
            _backButton.interactable = true;
            _emailInputTPL._inputField.enabled = true;
        });
    }

    private void OnFindIDFail(int statusCode, string detailCode)
    {
        _progress.SetActive(false);

        _description.GetComponent<IVLocalizedText>().UpdateLocalizeKey($"APIError.{detailCode}");

        // The key is APIError.{detailCode}, followed by a suffix. It shows the detail code, or the
        // status code when the detail code is empty.
        _description.text += $" ({(string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode)})";

        _findButton.interactable = true;
    }

    #region Private Methods

    public void Close(bool result)
    {
        _result = result;

        base.Close();
    }

    #endregion
}
