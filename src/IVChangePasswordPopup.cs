/*
 * Shows a form with current, new and repeated new password fields and asks the server to change
 * the password. Each field is checked when its editing ends. The two password fields must have no
 * spaces and at least eight characters, and the repeat field must match the new password exactly.
 * Each check stores its result in a flag and sets the field colour and message. The OK button
 * re-runs all three checks, and only when every flag holds does it show a waiting popup and call
 * the password update API with the user's UUID. The popup closes with true on success and false on
 * cancel, while server errors are shown on a field and keep it open.
 */
using UnityEngine;
using UnityEngine.UI;
using VELSALIO.Web;
using Newtonsoft.Json.Linq;
using System.Linq;
using TMPro;

public class IVChangePasswordPopup : IVBasePopup<bool>
{
    [SerializeField] private IVInputfieldTemplate _currentPWInput;
    [SerializeField] private IVInputfieldTemplate _newPWInput;
    [SerializeField] private IVInputfieldTemplate _newPWInput2;


    [SerializeField] private Button _cancelButton;
    [SerializeField] private Button _okButton;

    /// <summary>
    /// _currentPW is stored only by a passing current-password check; _newPW is set by a matching
    /// repeat check and again from the new field in OnOkButton.
    /// </summary>
    private string _currentPW;
    private string _newPW;

    /// <summary>
    /// Each flag is cleared at the start of its check, so it reflects only the last value checked;
    /// OnOkButton needs all three true before calling the server.
    /// </summary>
    private bool _currentPWValid = false;
    private bool _newPWValid = false;
    private bool _newPWValid2 = false;


    private void Start()
    {
        _cancelButton.onClick.AddListener(() =>
        {
            Close(false);
        });
        _okButton.onClick.AddListener(OnOkButton);

        _currentPWInput._inputField.onEndEdit.AddListener(OnCurrentPWEndEdit);
        _newPWInput._inputField.onEndEdit.AddListener(OnNewPWEndEdit);
        _newPWInput2._inputField.onEndEdit.AddListener(OnNewPWEndEdit2);

    }
    private void OnCurrentPWEndEdit(string value)
    {
        // Spaces are tested before length, so a five-character value containing a space shows the
        // space message rather than the too-short one.
        _currentPWValid = false;

        // 공백이 있는지 검사해서 true/false 저장
        if (value.Contains(" "))
        {
            _currentPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _currentPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Space");
            _currentPWInput._description.gameObject.SetActive(true);
            return;
        }
        // 8자리 이상인지 검사해서 true/false 저장
        else if (value.Length < 8)
        {
            _currentPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _currentPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Shot");
            _currentPWInput._description.gameObject.SetActive(true);
            return;
        }
        else
        {
            _currentPWValid = true;
            _currentPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
            _currentPW = value;
            // A passing value empties the message text but leaves the description object active.
            _currentPWInput._description.text = "";
        }
    }

    private void OnNewPWEndEdit(string value)
    {
        _newPWValid = false;
        // 공백이 있는지 검사해서 true/false 저장
        if (value.Contains(" "))
        {
            _newPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _newPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Space");
            _newPWInput._description.gameObject.SetActive(true);
            return;
        }
        // 8자리 이상인지 검사해서 true/false 저장
        else if (value.Length < 8)
        {
            _newPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _newPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Shot");
            _newPWInput._description.gameObject.SetActive(true);
            return;
        }
        else
        {
            _newPWValid = true;
            _newPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
            _newPWInput._description.gameObject.SetActive(false);
        }
    }

    private void OnNewPWEndEdit2(string value)
    {
        // The repeat is compared ordinally and case-sensitively with the new field's current text,
        // not with a checked value, so it can match a new password that fails the rules;
        // OnOkButton still requires _newPWValid as well.
        _newPWValid2 = false;
        // 비밀번호 다시 체크하기
        if (!string.Equals(value, _newPWInput._inputField.text))
        {
            _newPWInput2._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
            _newPWInput2._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.CheckPW");
            _newPWInput2._description.gameObject.SetActive(true);
            return;
        }
        else
        {
            _newPWValid2 = true;
            _newPWInput2._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
            _newPWInput2._description.gameObject.SetActive(false);
            _newPW = value;
        }
    }

    public void OnOkButton()
    {
        // All three checks run again on the texts on screen at the moment of the click, so the
        // flags cannot lag behind the last end-edit.
        OnCurrentPWEndEdit(_currentPWInput._inputField.text);
        OnNewPWEndEdit(_newPWInput._inputField.text);
        OnNewPWEndEdit2(_newPWInput2._inputField.text);
        // Read from the new field directly, because the repeat check only stores _newPW when it
        // matches.
        _newPW = _newPWInput._inputField.text;


        if (!_currentPWValid || !_newPWValid || !_newPWValid2)
        {
            // Every failing field gets the same CheckPW message, replacing the space or length
            // message its check has just set.
            if (!_currentPWValid)
            {
                _currentPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
                _currentPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.CheckPW");
            }
            if (!_newPWValid)
            {
                _newPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
                _newPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.CheckPW");
            }
            if (!_newPWValid2)
            {
                _newPWInput2._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
                _newPWInput2._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.CheckPW");
            }
        }
        else
        {

            SingletonMonoBehaviour<IVPopupManager>.Instance.ShowWaitingPopup();
            Api.UpdateUserPassword(SingletonMonoBehaviour<IVUserManager>.Instance.UUID, _currentPW, _newPW, (res) =>
            {
                // The waiting popup is closed first, for every response, before the status is
                // inspected.
                SingletonMonoBehaviour<IVPopupManager>.Instance.CloseWaitingPopup();
                
                // Success is decided on the decimal text of the status code, so values such as
                // 200, 201 or 302, which contain "20" or "30", take this branch and close the
                // popup with true.
                if(res.statusCode.ToString().Contains("20") || res.statusCode.ToString().Contains("30"))
                {
                    Debug.Log($" @[Update PW] Success !!  : {res.statusCode}");
                        
                    // The login popup keeps the password only for remember-me.
                    if (PlayerPrefs.GetInt("rememberMe", 1) == 1)
                        PlayerPrefs.SetString("userPW", _newPW);
                    Close(true);
                }

                else if (res.statusCode.ToString() == (403.ToString()))
                {
                    // A 403 marks the current password field red with the CheckPW message and
                    // leaves the popup open.
                    Debug.Log($" @[Update PW] Error code : {res.statusCode}");

                    // 현재 비밀번호
                    _currentPWInput._description.gameObject.SetActive(true);
                    _currentPWInput._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.CheckPW");
                    _currentPWInput._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
                }
                else
                {
                    Debug.Log($" @[Update PW] Error code : {res.statusCode}");

                    // Any other status shows the text for key "APIError." plus the detail code
                    // under the repeat field, then appends the detail code, or the status code
                    // when the detail code is empty; for example an empty detail code with status
                    // 500 adds " (500)".
                    _newPWInput2._description.gameObject.SetActive(true);
                    _newPWInput2._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("APIError." + res.detailCode);
                    _newPWInput2._description.text += " (" + (string.IsNullOrEmpty(res.detailCode) ? res.statusCode.ToString() : res.detailCode) + ")";
                    Debug.Log($" @[Update PW] Error code : {res.detailCode}");

                    _newPWInput2._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
                }
            });
        }
    }

    public void Close(bool result)
    {
        // _result is set before base.Close runs; it is true only from the success branch and false
        // from the cancel button.
        _result = result;

        base.Close();
    }

}
