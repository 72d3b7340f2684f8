/*
 * Requests a password reset for an ID and e-mail address. Each field is checked when editing ends,
 * and only valid input is stored in _id and _email. The find button sends both to FindPW. On
 * success it shows a "sent" message whose result closes this popup. On failure it shows a
 * localized error and re-enables the find button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IVFindPWPopup : IVBasePopup<bool>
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

    void Start()
    {
        _idInputTPL._inputField.onSelect.AddListener((btext) => { _idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL; });
        _emailInputTPL._inputField.onSelect.AddListener((btext) => { _emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL; });

        _idInputTPL._inputField.onEndEdit.AddListener((btext) => { OnIDInput(_idInputTPL._inputField.text); });
        _emailInputTPL._inputField.onEndEdit.AddListener((btext) => { OnEmailInput(_emailInputTPL._inputField.text); });

        _findButton.onClick.AddListener(() =>
        {
            _description.text = "";
            _progress.SetActive(true);
            OnFindButton();
        });

        _backButton.onClick.AddListener(() => { Close(false); });
    }

    public void OnIDInput(string inputText)
    {
        // Reset first so a bad edit clears an ID that was accepted before.
        _id = "";

        // A space is checked before length. An ID under 4 characters, such as "abc", shows the
        // short-ID message.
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

    public void OnEmailInput(string inputText)
    {
        // Reset first so only an address that matches the pattern stays stored.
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
        // Only _email gates the request; the ID check just colors its field and does not block
        // sending.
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

        // Locks both fields and both buttons while the request runs.
        _findButton.interactable = false;
        _idInputTPL._inputField.enabled = false;
        _emailInputTPL._inputField.enabled = false;        
        _backButton.interactable = false;

        VELSALIO.Web.Api.FindPW(_id, _email, (res) =>
        {
            if (res.IsSuccess)
            {
                var popup = IVPopupManager.CreatePopup<bool>("Popup/IVDescriptionPopup", (result) =>
                {
                    Close(result);
                }, IVPopupType.Auto);

                // The message shows the e-mail the reset was sent to.
                popup.GetComponent<IVDescriptionPopup>().Set("Login.FindPW", "Login.FindPassword.Sent.Email", _email);
            }
            else
            {
                OnFindPWFail(res.statusCode, res.detailCode);
            }

            // Back and both fields are unlocked after either outcome. The find button is unlocked
            // only by OnFindPWFail.
            _backButton.interactable = true;
            _idInputTPL._inputField.enabled = true;
            _emailInputTPL._inputField.enabled = true;
        });
    }

    private void OnFindPWFail(int statusCode, string detailCode)
    {
        _progress.SetActive(false);

        _description.GetComponent<IVLocalizedText>().UpdateLocalizeKey($"APIError.{detailCode}");

        // The key is APIError.{detailCode}. The suffix shows the detail code, or the status code
        // when the detail code is empty.
        _description.text += $" ({(string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode)})";

        _findButton.interactable = true;
    }

    #region Private Methods

    /// <summary>
    /// Sets _result before base.Close() so the base class sees the final answer.
    /// </summary>
    public void Close(bool result)
    {
        _result = result;

        base.Close();
    }

    #endregion
}
