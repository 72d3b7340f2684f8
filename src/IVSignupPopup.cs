/*
 * Drives an account sign-up form: each of the four input fields is validated when editing ends,
 * and the ID and e-mail are also checked against the server for duplicates. Each validator clears
 * its stored value first and sets _signID, _signPW or _signEmail only when its latest check
 * passes. OnClickSignup sends the registration only when all three are set. Field frame colours
 * double as status: red fails, yellow waits on the server and green passes, and CheckInput reads
 * them back after a failed registration. Start wires every listener and runs a coroutine that
 * scrolls the form toward the selected field.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The result tuple is (false, empty) when the login or back button is pressed, and (true, ID) once
/// a successful registration has been acknowledged.
/// </summary>
public class IVSignupPopup : IVBasePopup<(bool success, string id)>
{
	[SerializeField] private TMP_Text _createAccountTitle;
	[SerializeField] private TMP_Text _alreadyAccountText;
	[SerializeField] private IVInputfieldTemplate _idInputTPL;
	[SerializeField] private IVInputfieldTemplate _pwInputTPL;
	[SerializeField] private IVInputfieldTemplate _pwconfirmInputTPL;
	[SerializeField] private IVInputfieldTemplate _emailInputTPL;
	[SerializeField] private IVLocalizedText _warningText;
	[SerializeField] private GameObject _progress;
	[SerializeField] private Button _signupButton;
	[SerializeField] private Button _loginButton;
	[SerializeField] private Button _backButton;

	/// <summary>
	/// ScrollMove drives this transform's anchored position toward a target derived from uiCount.
	/// </summary>
	public RectTransform _scrollRect;

	private string _signID;
	private string _signPW;
	private string _signNick;
	private string _signEmail;
	// Number of the latest ID or e-mail check; a server reply for an older check is ignored.
	private int _idCheck;
	private int _emailCheck;
	/// <summary>
	/// Index of the last selected field (0 ID, 1 password, 2 confirm, 3 e-mail), set by the
	/// onSelect listeners and read by ScrollMove.
	/// </summary>
	private int uiCount ;

	//20220704 이용약관 UI
	public Toggle _toggle1;
	
	private Button _togglebtn1;
	private Button _togglebtn2;

	public Button[] _termsButtons1;
	public Button[] _termsButtons2;

	public GameObject[] _termsToggleUI;
	
	void Start()
	{
		StartCoroutine(ScrollMove());
		
		//이용약관 언어별 적용 할당
		_togglebtn1 = _termsButtons1[(int) IVLocalizationManager.Instance.CurrentLanguage];
		// Both terms buttons and the visible terms block are picked by indexing with the current
		// language value, so _termsButtons1, _termsButtons2 and _termsToggleUI need one entry per
		// language, in the enum's order.
		_togglebtn2 = _termsButtons2[(int) IVLocalizationManager.Instance.CurrentLanguage];

		_termsToggleUI[(int) IVLocalizationManager.Instance.CurrentLanguage].SetActive(true);
		// Forces an immediate layout pass on the block that was just activated, so its size is
		// already correct in this frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(_termsToggleUI[(int) IVLocalizationManager.Instance.CurrentLanguage].GetComponent<RectTransform>());

		// Selecting a field resets its frame to the neutral colour, clearing any earlier red,
		// yellow or green status, and records the field's index for ScrollMove.
		_idInputTPL._inputField.onSelect.AddListener((btext => {
			_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL;
			uiCount = 0;
		}));

		_pwInputTPL._inputField.onSelect.AddListener((btext => {
			_pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL;
			uiCount = 1;
		}));

		_pwconfirmInputTPL._inputField.onSelect.AddListener((btext => {
			_pwconfirmInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL;
			uiCount = 2;
		}));

		_emailInputTPL._inputField.onSelect.AddListener((btext => {
			_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_NULL;
			uiCount = 3;
		}));

		// Validation runs when editing ends and reads each field's current text rather than the
		// callback argument.
		_idInputTPL._inputField.onEndEdit.AddListener((btext => OnIDInput(_idInputTPL._inputField.text)));
		_pwInputTPL._inputField.onEndEdit.AddListener((btext => OnPWInput(_pwInputTPL._inputField.text)));
		_pwconfirmInputTPL._inputField.onEndEdit.AddListener((btext => OnPWConfirm(_pwconfirmInputTPL._inputField.text)));
		_emailInputTPL._inputField.onEndEdit.AddListener((btext => OnEmailInput(_emailInputTPL._inputField.text)));

		_loginButton.onClick.AddListener(() => { Close((false, string.Empty)); });
		_signupButton.onClick.AddListener(() => {OnClickSignup();});
		_backButton.onClick.AddListener(() => { Close((false, string.Empty)); });

		_toggle1.onValueChanged.AddListener((res) =>
		{
			// The sign-up button's CanvasGroup follows the agreement toggle: when the toggle is
			// unchecked the button cannot be pressed and is dimmed to 0.8 alpha.
			if (_toggle1.isOn)
			{
				_signupButton.GetComponent<CanvasGroup>().interactable = true;
				_signupButton.GetComponent<CanvasGroup>().alpha = 1f;
			}
			else
			{
				_signupButton.GetComponent<CanvasGroup>().interactable = false;
				_signupButton.GetComponent<CanvasGroup>().alpha = 0.8f;
			}
		});
		_togglebtn1.onClick.AddListener(() =>
		{
			// Set(false) shows the terms of use and Set(true) the privacy policy in IVTermsPopup.
			IVPopupManager.CreatePopup<bool>("Popup/IVTermsPopup", null, IVPopupType.Auto).GetComponent<IVTermsPopup>().Set(false);
		});
		_togglebtn2.onClick.AddListener(() =>
		{
			IVPopupManager.CreatePopup<bool>("Popup/IVTermsPopup", null, IVPopupType.Auto).GetComponent<IVTermsPopup>().Set(true);
		});
	}

	/// <summary>
	/// 실시간 주석 : ID값 체크 리턴 함수
	/// </summary>
	/// <param name="inputText"></param>
	public void OnIDInput(string inputText)
	{
		// Clearing _signID and stamping a new check number come first, so an early return leaves
		// no stale ID, and a reply to an older check is dropped.
		_signID = "";
		int check = ++_idCheck;
		if (inputText.Contains(" "))
		{
			_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Space");
			return; 
		}
		// IDs must be 4 to 20 ASCII letters or digits; for example 'abc' (3 characters) or
		// 'user_1' (underscore) fail here before any server call.
		if (Regex.IsMatch(inputText, @"^[0-9a-zA-Z]+$") == false || inputText.Length < 4 || inputText.Length > 20)
		{
			_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.ID.WrongID.Shot");
			return;
		}

		_idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Checking.Duplication");
		_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_YELLO;
		// The reply arrives later; _signID is set only when the server returns 200 or 201 for the
		// latest check.
		VELSALIO.Web.Api.ExistID(inputText, (res) =>
		{
			if (check != _idCheck)
				return;
			if (res == null)
			{
				_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
				_idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Network.Server.Error.NotConnected");
				return;
			}
			else if (res.statusCode == 200 || res.statusCode == 201)
			{
				_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
				_idInputTPL._description.text = "";
				_signID = inputText;
			}
			else
			{
				// A 406 reply is shown as an existing ID and a 506 reply as no connection.
				if (res.statusCode == 406)
				{
					_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
					_idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.ID.WrongID.Exist");
				}
				else if (res.statusCode == 506)
				{
					_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
					_idInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Network.Server.Error.NotConnected");
				}
			}		
		});
	}
	
	/// <summary>
	/// 실시간 주석 : PW값 체크 리턴 함수
	/// </summary>
	/// <param name="inputText"></param>
	public void OnPWInput(string inputText)
	{
		// A changed password drops the confirmed one; _signPW is set only in OnPWConfirm, so the
		// confirm field has to be re-checked.
		if (_signPW != inputText)
			_signPW = "";
		if (inputText.Contains(" "))
		{ 
			_pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_pwInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Space");
			return; 
		}
		// The minimum length is 8 with no upper bound; spaces are checked first, so 'a b' reports
		// the space message rather than the length message.
		if (inputText.Length < 8)
		{
			_pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_pwInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Shot");
			return;
		}

		_pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
		_pwInputTPL._description.text = "";
	}
    
	/// <summary>
	/// 실시간 주석 : PW값 체크 리턴 함수
	/// </summary>
	/// <param name="inputText"></param>
	public void OnPWConfirm(string inputText)
	{
		_signPW = "";
		// The confirm value must equal the password field's current text; the space and length
		// rules are then repeated, so a matching but short pair still fails here.
		if (inputText != _pwInputTPL._inputField.text)
		{
			_pwconfirmInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_pwconfirmInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.CheckPW");
			return;
		}
		if (inputText.Contains(" "))
		{ 
			_pwconfirmInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_pwconfirmInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Space");
			return; 
		}
		if (inputText.Length < 8)
		{
			_pwconfirmInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_pwconfirmInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Password.Wrong.Shot");
			return;
		}

		// Only this method sets _signPW, so the stored password always comes from a confirm value
		// that passed every check above.
		_signPW = inputText;
		_pwconfirmInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
		_pwconfirmInputTPL._description.text = "";
	}
	
	/// <summary>
	/// 실시간 주석 : Email값 체크 리턴 함수
	/// </summary>
	/// <param name="inputText"></param>
	public void OnEmailInput(string inputText)
	{
		_signEmail = "";
		int check = ++_emailCheck;
		if (Regex.IsMatch(inputText, @"[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?") == false)
		{
			_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			_emailInputTPL._description.text = IVLocalizationManager.Localize("Login.CreateProfile.Email.Wrong.Format");
			return;
		}

		_emailInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Checking.Duplication");
		_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_YELLO;
		VELSALIO.Web.Api.ExistEmail(inputText, (res) =>
		{
			if (check != _emailCheck)
				return;
			if (res == null)
			{
				_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
				_emailInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Network.Server.Error.NotConnected");
				return;
			}
			else if (res.statusCode == 200 || res.statusCode == 201)
			{
				_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_GREEN;
				_emailInputTPL._description.text = "";
				_signEmail = inputText;
			}
			else
			{
				if (res.statusCode == 406)
				{
					_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
					_emailInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Login.CreateProfile.Email.Wrong.Exist");
				}
				else if (res.statusCode == 506)
				{
					_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
					_emailInputTPL._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Network.Server.Error.NotConnected");
				}
			}
		});
	}

	/// <summary>
	/// Checks the stored values rather than the fields: a field whose last check failed, or is
	/// still waiting on the server, has an empty value and is turned red. A missing _signPW colours
	/// the password field, not the confirm field.
	/// </summary>
	public void OnClickSignup()
	{
		bool isOK = true;
		if (string.IsNullOrWhiteSpace(_signID))
		{
			_idInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			isOK = false;
		}
		if (string.IsNullOrWhiteSpace(_signPW))
		{
			_pwInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			isOK = false;
		}
		if (string.IsNullOrWhiteSpace(_signEmail))
		{
			_emailInputTPL._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
			isOK = false;
		}

		if (isOK == false)
			return;

		
		// While the registration is pending, every input, the agreement toggle and the sign-up and
		// back buttons are disabled so the stored values cannot change mid-request; OnSignUPFailed
		// enables them again.
		_warningText.gameObject.SetActive(false);
		_progress.SetActive(true);
		
		_idInputTPL._inputField.enabled = false;
		_pwInputTPL._inputField.enabled = false;
		_pwconfirmInputTPL._inputField.enabled = false;
		_emailInputTPL._inputField.enabled = false;

		_toggle1.enabled = false;
		
		_signupButton.interactable = false;
		_backButton.interactable = false;
		// On success an acknowledgement popup is shown, and this popup closes with (true, _signID)
		// only when that popup returns; the progress indicator is hidden in both cases.
		VELSALIO.Web.Api.Register(_signID, _signPW, _signEmail, (res) =>
		{
			if (res.IsSuccess)
			{
				// go back to the login popup
				IVPopupManager.CreatePopup<bool>("Popup/IVDescriptionPopup", result =>
					{
						Close((true, _signID));
					}, IVPopupType.Auto)
					.GetComponent<IVDescriptionPopup>()
					.Set(IVLocalizationManager.Localize("Alert.Signup.Title"), IVLocalizationManager.Localize("Alert.Signup.Description"));
			}
			else
				OnSignUPFailed(res.statusCode, res.detailCode);

			_progress.SetActive(false);
		});
		
	}
	
	private void OnSignUPFailed(int statusCode, string detailCode)
	{
		Debug.Log($" @[SignUp] Server error code {statusCode}, {detailCode}");
		// The warning text is looked up as 'APIError.' plus the detail code, then the detail code,
		// or the status code if the detail code is empty, is appended in brackets; for example,
		// status 500 with no detail ends in ' (500)'.
		_warningText.UpdateLocalizeKey("APIError." + detailCode);
         _warningText.text += " (" + (string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode) + ")";
		 
		_idInputTPL._inputField.enabled = true;
		_pwInputTPL._inputField.enabled = true;
		_pwconfirmInputTPL._inputField.enabled = true;
		_emailInputTPL._inputField.enabled = true;
		
		_toggle1.enabled = true;
		
		_signupButton.interactable = true;
		_backButton.interactable = true;

		// Re-running every validator refreshes the field colours and restarts the ID and e-mail
		// server checks; the warning is shown only when CheckInput returns false.
		if (CheckInput() == false)
		{
			_warningText.gameObject.SetActive(true);
		}
	}
	
	private bool CheckInput()
	{
		bool result = true;
		OnIDInput(_idInputTPL._inputField.text);
		OnPWInput(_pwInputTPL._inputField.text);
		OnPWConfirm(_pwconfirmInputTPL._inputField.text);
		OnEmailInput(_emailInputTPL._inputField.text);

		// The result is read from the field colours right after the validators run, so only fields
		// that are green now count; ID and e-mail server replies arrive later and change colours
		// without affecting this return value.
		return result &
			   (_idInputTPL._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_GREEN &&
				_pwInputTPL._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_GREEN &&
				_pwconfirmInputTPL._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_GREEN &&
				_emailInputTPL._filed.color == IVGlobalConstants.IV_COLOR_ACCENT_GREEN);
	}
	

	IEnumerator ScrollMove()
	{
		while (true)
		{
			// This loop runs for the popup's lifetime. Each frame an input field has focus, it
			// moves the anchored position at most 20 units toward (0, uiCount * 225 + 150); for
			// example, the e-mail field (3) targets Y 825 and the ID field (0) targets Y 150.
			if (EventSystem.current.currentSelectedGameObject?.GetComponent<TMP_InputField>())
			{
				_scrollRect.anchoredPosition = Vector2.MoveTowards(_scrollRect.anchoredPosition, new Vector2(0,  uiCount * 225 + 150), 20);
			}
			
			yield return null;
		}
	}

	public void Close((bool success, string id) result)
	{
		// The tuple is stored as the base popup's result before the base Close runs.
		_result = result;
		Close();
	}
}
