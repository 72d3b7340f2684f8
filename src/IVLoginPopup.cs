/*
 * Login screen. Awake wires the inputs and buttons, and Start focuses the ID field and refills
 * saved credentials from PlayerPrefs. OnLoginButtonClick locks the form, shows progress and calls
 * Api.Login. Success leads to OnLoginSuccess, which saves or clears the credentials and fetches
 * the profile for the user manager. Every failure path ends in OnLoginFailed, which unlocks the
 * form and shows a localized error. _retryCount is shared by the session-conflict retry and the
 * profile-fetch retry.
 */
using UnityEngine;
using UnityEngine.UI;
using VELSALIO.Web;
using UnityEngine.U2D;

public class IVLoginPopup : IVBasePopup<bool>
{
    [SerializeField] GameObject _warningMessage = null;
    [SerializeField] IVLocalizedText _warningText = null;
    [SerializeField] IVInputfieldTemplate _idInputTPL = null;
    [SerializeField] IVInputfieldTemplate _pwInputTPL = null;
    [SerializeField] Button _loginButton = null;
    [SerializeField] Button _createButton = null;
    [SerializeField] Button _guestButton = null;
    [SerializeField] Button _findIDButton = null;
    [SerializeField] Button _findPWButton = null;
    [SerializeField] Button _quitButton = null;
    [SerializeField] Button _resendButton = null;
    [SerializeField] GameObject _progress = null;
    [SerializeField] Toggle _rememberMe = null;

    /// <summary>
    /// Cap shared by both retry loops. The post-increment checks pass while the counter was 0, 1 or
    /// 2, so each loop allows three retries.
    /// </summary>
    private readonly int RertyLimit = 3;

    string _exitPopupPrefab = "Popup/IVConfirmPopup";
    string _signUpPopupPrefab = "Popup/IVSignupPopup";
    string _findIDPopupPrefab = "Popup/IVFindIDPopup";
    string _findPWPopupPrefab = "Popup/IVFindPWPopup";
    string _showResendPoupPrefab = "Popup/IVResendTokenPopup";

    string _loginID;
    string _loginPW;

    /// <summary>
    /// Only OnLoginFailed resets this, so it carries over from the 605 retries into the
    /// profile-fetch retries.
    /// </summary>
    int _retryCount = 0;

    // Life cycle...
    void Awake()
    {
        _idInputTPL._inputField.onSelect.AddListener(OnIDInputSelect);
        _pwInputTPL._inputField.onSelect.AddListener(OnPWInputSelect);
        _loginButton.onClick.AddListener(OnLoginButtonClick);
        _quitButton.onClick.AddListener(OnQuitButtonClick);
        _createButton.onClick.AddListener(OnCreateButtonClick);
        _guestButton.onClick.AddListener(OnGuestButtonClick);
        _findIDButton.onClick.AddListener(OnFindIDButtonClick);
        _findPWButton.onClick.AddListener(OnFindPWButtonClick);
        _resendButton.onClick.AddListener(OnResendButtonClick);
    }

    void Start()
    {
        IVUtil.SetSelectedGameObject(_idInputTPL._inputField.gameObject);

        // 로그인정보 기억하기가 등록된 경우
        if (UnityEngine.PlayerPrefs.GetInt("rememberMe", 1) == 1)
        {
            _rememberMe.isOn = true;
            _idInputTPL._inputField.text = UnityEngine.PlayerPrefs.GetString("userID", "");
            _pwInputTPL._inputField.text = UnityEngine.PlayerPrefs.GetString("userPW", "");
        }
        else
        {
            _rememberMe.isOn = false;
        }
    }

    // event handler...
    void OnIDInputSelect(string value)
    {
        // Selecting a field hides the previous error and the resend button, and resets the field's
        // highlight colour.
        _warningMessage.gameObject.SetActive(false);
        _resendButton.gameObject.SetActive(false);
        _idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL;
    }

    void OnResendButtonClick()
    {
        IVPopupManager.CreatePopup<bool>(_showResendPoupPrefab);
    }

    void OnFindPWButtonClick()
    {
        IVPopupManager.CreatePopup<bool>(_findPWPopupPrefab);
    }

    void OnFindIDButtonClick()
    {
        IVPopupManager.CreatePopup<bool>(_findIDPopupPrefab);
    }

    void OnGuestButtonClick()
    {
        SingletonMonoBehaviour<IVUserManager>.Instance.GuestLogin();
        // Guest login closes with true, just like a normal login.
        Close(true);
    }

    void OnCreateButtonClick()
    {
        IVPopupManager.CreatePopup<(bool, string)>(_signUpPopupPrefab, (result) =>
        {
            // Item1 reports whether signup succeeded, and Item2 supplies the ID to prefill.
            if (result.Item1) // 등록 성공
            {
                _idInputTPL._inputField.text = result.Item2;
            }
        });
    }

    void OnQuitButtonClick()
    {
        IVPopupManager.CreatePopup<bool>(_exitPopupPrefab, (result) =>
        {
            if (result)
            {
                Application.Quit();
            }
        }).GetComponent<IVConfirmPopup>().Set("Common.Application.Quit.Question");
    }

    // 로그인
    void OnLoginButtonClick()
    {
        // The active progress indicator acts as a busy flag, so clicks during a pending request
        // are ignored.
        if (_progress.gameObject.activeSelf)
        {
            return;
        }

        _warningMessage.gameObject.SetActive(false);
        _warningText.text = string.Empty;
        _progress.SetActive(true);       
        _loginID = _idInputTPL._inputField.text;
        _loginPW = _pwInputTPL._inputField.text;
        // The button and fields stay locked until OnLoginFailed runs or the popup closes.
        _loginButton.interactable = false;
        _idInputTPL._inputField.enabled = false;
        _pwInputTPL._inputField.enabled = false;

        // An empty ID or password skips the server entirely and reports detail code "600"
        // directly.
        if (string.IsNullOrEmpty(_loginID) || string.IsNullOrEmpty(_loginPW))
        {
            this.OnLoginFailed(600, "600");
            return;
        }

        Api.Login(_loginID, _loginPW, (res) =>
        {
            if (res.IsSuccess)
            {
                OnLoginSuccess(res);
            }
            else
            {
                // Detail code "605" logs the ID out and then calls OnLoginButtonClick again.
                // Progress is hidden first because the busy check would otherwise return at once;
                // the fields are re-read from the still-locked inputs.
                if (res.detailCode == "605")
                {
                    // 기존에 로그인 한 세션이 종료되지 않은 경우
                    Api.Logout(_loginID);

                    // 다시 로그인 요청
                    if (this._retryCount++ < RertyLimit)
                    {
                        _progress.gameObject.SetActive(false);
                        OnLoginButtonClick();
                        return;
                    }
                    // 재시도를 초과해서 에러 메시지 표시하기
                    this.OnLoginFailed(res.statusCode, res.detailCode);
                }
                else
                {
                    // 로그인에 실패하였습니다. Fail 메시지를 표시하기
                    this.OnLoginFailed(res.statusCode, res.detailCode);
                }
            }
        });
    }

    void OnPWInputSelect(string value)
    {
        _warningMessage.gameObject.SetActive(false);
        _resendButton.gameObject.SetActive(false);
        _pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL;
    }

    void OnLoginFailed(int statusCode, string detailCode)
    {
        Debug.Log($" @[Login] Server error code {statusCode}, {detailCode}");
        // The message is the localized "APIError." plus detail-code text with the code appended,
        // so detail code 605 shows that text followed by " (605)". An empty detail code falls back
        // to the status code.
        _warningText.UpdateLocalizeKey("APIError." + detailCode);
        _warningText.text += " (" + (string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode) + ")";
        _progress.SetActive(false);
        string _localizedMessage = _warningText.text;
        _warningMessage.gameObject.SetActive(true);
        _loginButton.interactable = true;
        _idInputTPL._inputField.enabled = true;
        _pwInputTPL._inputField.enabled = true;
        _warningText.text = _localizedMessage; // 로그인 정보 오류 보여주기!!! 컨트롤을 일시 리터럴에 넣기 때문에 불가피
        // Resetting here gives the next manual attempt a full retry budget.
        _retryCount = 0;
    }

    void OnLoginSuccess(Api.Response result)
    {
        // 로그인 정보 기억하기 선택인 경우 처리
        if (_rememberMe.isOn)
        {
            UnityEngine.PlayerPrefs.SetInt("rememberMe", 1);
            UnityEngine.PlayerPrefs.SetString("userID", _loginID);
            UnityEngine.PlayerPrefs.SetString("userPW", _loginPW);
        }
        else
        {
            UnityEngine.PlayerPrefs.SetInt("rememberMe", 0);
            UnityEngine.PlayerPrefs.SetString("userID", "");
            UnityEngine.PlayerPrefs.SetString("userPW", "");
        }

        // The uuid from the login response keys the profile request, and the user manager receives
        // the profile data as a string.
        Api.GetUserProfile(result.data["uuid"].ToString(), (res) =>
        {
            if (res.IsSuccess)
            {
                SingletonMonoBehaviour<IVUserManager>.Instance.Login(res.data.ToString());
                SingletonMonoBehaviour<IVUserActivityManager>.Instance.LogLogInOut(true);
                Close(true);
            }
            else
            {
                Debug.Log($" @[Login, GetUserProfile] Server error code {res.statusCode}");
                // 사용자 프로필 정보 불러오기에 실패한 경우, 재시도 처리 하기
                if (this._retryCount++ < RertyLimit)
                {
                    this.OnLoginSuccess(result);
                }
                else
                {
                    // 로그인에 실패하였습니다. Fail 메시지를 표시하기
                    this.OnLoginFailed(res.statusCode, res.detailCode);
                }
            }
        });
    }

    // public method...
    public void Close(bool result)
    {
        _result = result;

        // Coroutines are stopped before the base close runs.
        StopAllCoroutines();
        Close();
    }
}
