/*
 * Asks for an ID and an e-mail and requests that the server resend a token. Each field is
 * validated when editing ends and its value is stored only if it passes. The find button sends the
 * request and locks the inputs until the reply arrives. On success a description popup opens, and
 * closing it also closes this popup with the same result; on failure a localized API error with
 * its code is shown.
 */
using VELSALIO.Web;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVResendTokenPopup : IVBasePopup<bool>
{
    public IVInputfieldTemplate _idInputTPL;
    public IVInputfieldTemplate _emailInputTPL;

    public Button _findButton;
    public Button _backButton;

    public TMP_Text _description;
    public GameObject _progress;

    private string _id;
    private string _email;

    private bool _done;

    private void Start()
    {
        // Selecting a field clears its red or green state.
        _idInputTPL._inputField.onSelect.AddListener((btext) => { _idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL; });
        _emailInputTPL._inputField.onSelect.AddListener((btext) => { _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL; });

        _idInputTPL._inputField.onEndEdit.AddListener((btext) => { OnIDInput(_idInputTPL._inputField.text); });
        _emailInputTPL._inputField.onEndEdit.AddListener((btext) => { OnEmailInput(_emailInputTPL._inputField.text); });

        // The old error is cleared and progress shown before any check, so OnResendButton hides
        // progress again on the path that sends nothing.
        _findButton.onClick.AddListener(()=> { _description.text = ""; _progress.SetActive(true); OnResendButton(); });
        _backButton.onClick.AddListener(() => { Close(true); });
    }

    /// <summary>
    /// ID에 대한 체크 (공백, 길이 체크)
    /// </summary>
    public void OnIDInput(string inputText)
    {
        // Cleared first, so a failed check leaves _id empty instead of holding an older valid
        // value.
        _id = "";

        // Example: "ab c" fails the space check first, while "abc" fails the length check.
        if (inputText.Contains(" "))
        {
            _idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.ID.WrongID.Space");
        }
        else if (inputText.Length < 4)
        {
            _idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.ID.WrongID.Shot");

        }
        else
        {
            _id = inputText;
            _idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
            _idInputTPL._description.text = "";
        }
    }
    /// <summary>
    /// 이메일 형식 체크
    /// </summary>
    public void OnEmailInput(string inputText)
    {
        _email = "";

        // The pattern has no anchors, so IsMatch passes when any part of the text looks like an
        // address.
        Regex emailRegex = new Regex(@"[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?");

        bool emailResult = emailRegex.IsMatch(inputText);

        if (!emailResult)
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

    public void OnResendButton()
    {
        _done = true;
       
        // Only the e-mail is required here; _id is sent as it is, even when empty.
        if(string.IsNullOrWhiteSpace(_email))
        {
            _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _done = false;
        }

        if (_done)
        {
            // Find stays disabled after a success; only the failure path turns it back on.
            _findButton.interactable = false;
            _idInputTPL._inputField.enabled = false;
            _emailInputTPL._inputField.enabled = false;
            _backButton.interactable = false;
            Api.ResendToken(_id, _email, res =>
            {
                if (res.IsSuccess)
                {
                    IVPopupManager.CreatePopup<bool>("Popup/IVDescriptionPopup", result => { Close(result); }).GetComponent<IVDescriptionPopup>()
                    .Set("Login.Resend", "Alert.Signup.Description", _email);
                }
                else
                {
                    OnResendTokenfail(res.statusCode, res.detailCode);
                }
                // The inputs and the back button are re-enabled whatever the outcome.
                _idInputTPL._inputField.enabled = true;
                _emailInputTPL._inputField.enabled = true;
                _backButton.interactable = true;
            });

        }
        else
        {
            // 검증 실패  
            _progress.SetActive(false);
        }
    }
    private void OnResendTokenfail(int statusCode, string detailCode)
    {
        // The key is built from detailCode, and the suffix is appended after it: detailCode, or
        // statusCode when detailCode is empty, e.g. status 400 with no detail adds " (400)".
        _description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("APIError." + detailCode);
        _description.text += " (" + (string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode) + ")";
        _progress.SetActive(false);
        _findButton.interactable = true;
    }
    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
