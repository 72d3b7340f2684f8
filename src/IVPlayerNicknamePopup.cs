/*
 * Lets the user enter a new nickname and returns it as the popup result. Input is checked when
 * editing ends and again on OK. A name passes only if it has just letters and digits, is 4 to 12
 * characters long and contains no listed bad word; the field turns red or green, and a message is
 * shown for the first failed check. Cancel closes with the nickname passed to Set, so the caller
 * gets the old value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVPlayerNicknamePopup : IVBasePopup<string>
{
    [SerializeField] private IVInputfieldTemplate _input;
    [SerializeField] private TextAsset _badwords;

    [SerializeField] private Button _cancelButton;
    [SerializeField] private Button _okButton;


    /// <summary>
    /// True only after the current text passed every check; _newNickname then holds that text.
    /// </summary>
    private bool _isValid;
    private string _newNickname;

    private string _currentNickname;
    private List<string> badwordList = new List<string>();

    public void Set(string currentNickname)
    {
        _currentNickname = currentNickname;
        _input._inputField.text = currentNickname;

        _cancelButton.onClick.AddListener(() => { Close(currentNickname); });
        _okButton.onClick.AddListener(OnOkButton);

        _input._inputField.onEndEdit.AddListener(OnEndEdit);

        // Splits on "\r\n", so the word file needs CRLF line endings; with bare "\n" the whole
        // file becomes a single entry.
        if (_badwords != null)
            foreach (var item in _badwords.text.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
                badwordList.Add(item);
    }

    private void OnEndEdit(string value)
    {
        _isValid = false;
        _newNickname = "";

        // The checks run in this order and only the first failure is reported; empty text fails
        // here because the pattern needs at least one character.
        if (!System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-9a-zA-Z]+$"))
        {
            _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;

            _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("NicknameChange.Description.Symbol");
            _input._description.gameObject.SetActive(true);
        }
        else if (value.Length < 4 || value.Length > 12)
        {
            _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;

            _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("NicknameChange.Description.Lengh");
            _input._description.gameObject.SetActive(true);
        }
        else if (badwordList.Any(word => value.ToLower().Contains(word)))
        {
            // Only the input is lowercased, so a listed word matches only if it is stored in
            // lowercase; e.g. "SuperGolf" matches a listed "golf" but not "Golf".
            _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;

            _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("NicknameChange.Description.BadWord");
            _input._description.gameObject.SetActive(true);
        }
        else
        {
            _newNickname = value;

            _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;

            _input._description.gameObject.SetActive(false);

            _isValid = true;
        }
    }


    public void OnOkButton()
    {
        // When the last check failed or none has run, the field's current text is checked again,
        // with the same order and messages as OnEndEdit.
        if (!_isValid)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(_input._inputField.text, "^[0-9a-zA-Z]+$"))
            {
                _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;

                _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("NicknameChange.Description.Symbol");
                _input._description.gameObject.SetActive(true);
            }
            else if (_input._inputField.text.Length < 4 || _input._inputField.text.Length > 12)
            {
                _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;

                _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("NicknameChange.Description.Lengh");
                _input._description.gameObject.SetActive(true);
            }
            else if (badwordList.Any(word => _input._inputField.text.ToLower().Contains(word)))
            {
                _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;

                _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("NicknameChange.Description.BadWord");
                _input._description.gameObject.SetActive(true);
            }
            else
            {
                _newNickname = _input._inputField.text;

                _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;

                _input._description.gameObject.SetActive(false);

                _isValid = true;
            }
        }

        // Closes only with a nickname that passed every check.
        if (_isValid)
        {
            Close(_newNickname);
        }
    }

    public void Close(string result)
    {
        _result = result;
        Close();
    }
}
