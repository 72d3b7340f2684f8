/*
 * Collects a coupon code, registers it on the server and refreshes the user's credit balance.
 * While the user types, OnEdit uppercases lowercase letters and inserts hyphens after every four
 * characters. OnEndEdit keeps the finished text in _couponNumber. OkButtonClick sends that stored
 * value with the user's UUID and the connected device serial number. On success it fetches the
 * wallet to update the balance, closes and shows a success popup. On failure it shows a localized
 * error and restores the OK button.
 */
using System;
using UnityEngine;
using VELSALIO.Web;
using TMPro;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IVCouponCodeRegisterPopup : IVBasePopup<bool>
{
    #region SerializeField

    public IVInputfieldTemplate _input;
    public Button _ok;
    public TMP_Text _okText;
    public Button _close;
    public GameObject _progress;

    /// <summary>
    /// Filled only by OnEndEdit, so the OK button sends the last committed text, not live
    /// keystrokes.
    /// </summary>
    private string _couponNumber = "";

    /// <summary>
    /// Each flag records whether the hyphen at length 4, 9 or 14 has been inserted. A later edit
    /// that brings the text back to that length removes a character instead of adding a hyphen.
    /// </summary>
    private bool _hyphen1 = false;
    private bool _hyphen2 = false;
    private bool _hyphen3 = false;

    private bool _notConnectedDevice;

    /// <summary>
    /// Set whenever OnEdit appends a hyphen; the next call that reaches the non-lowercase branch
    /// clears it and returns at once, skipping the call that follows that change.
    /// </summary>
    bool _repeat = false;

    #endregion

    #region MonoBehaviour Function

    void Start()
    {
        _input._inputField.onSelect.AddListener(delegate
        {
            // Clears the field on every focus, so each selection starts a new code.
            _input._inputField.text = "";

        });

        _input._inputField.onEndEdit.AddListener(OnEndEdit);

        _input._inputField.onValueChanged.AddListener(OnEdit);

        _close.onClick.AddListener(() => { Close(true); });
        _ok.onClick.AddListener(() => { OkButtonClick(); });
    }

    #endregion

    #region Events / Action

    /// <summary>
    /// Only the last character is examined, because the checks assume the user typed at the end.
    /// </summary>
    private void OnEdit(string value)
    {
        Debug.Log($"onEdit -----> {value}, {value.Length}");

        if (value.Length < 1)
            return;                

        // Lowercase a–z is replaced by its uppercase form. For example, "ABCDe" becomes "ABCDE".
        if (_input._inputField.text[value.Length - 1] >= 'a' && _input._inputField.text[value.Length - 1] <= 'z')
        {
            if (_input._inputField.text[value.Length - 1] == '-')
                return;

            _input._inputField.text = _input._inputField.text.Substring(0, value.Length - 1) + value[value.Length - 1].ToString().ToUpper();
        }
        else
        {
            if (_repeat)
            {
                _repeat = false;
                return;
            }

            if (_input._inputField.text[value.Length - 1] == '-')
                return;

            // Hyphen positions make groups of four, as in "ABCD-EFGH-IJKL-". Typing the fourth
            // character gives length 4, so "-" is appended and the caret moved to the end.
            if (value.Length == 4)
            {
                if (!_hyphen1)
                {
                    _input._inputField.text += "-";
                    _input._inputField.MoveTextEnd(false);

                    _hyphen1 = true;
                    _repeat = true;
                }
                else
                {
                    // Reached when the flag is already set, for example after the hyphen of
                    // "ABCD-" is deleted and the text is "ABCD" again. The text is cut to "ABC"
                    // and the flag is cleared, so the next fourth character adds the hyphen again.
                    _input._inputField.text = value.Substring(0, 3);
                    _hyphen1 = false;
                }
            }
            else if (value.Length == 9)
            {
                if (!_hyphen2)
                {
                    _input._inputField.text += "-";
                    _input._inputField.MoveTextEnd(false);
                    _hyphen2 = true;
                    _repeat = true;
                }
                else
                {
                    _input._inputField.text = value.Substring(0, 8);
                    _hyphen2 = false;
                }
            }
            else if (value.Length == 14)
            {

                if (!_hyphen3)
                {
                    _input._inputField.text += "-";
                    _input._inputField.MoveTextEnd(false);
                    _hyphen3 = true;
                    _repeat = true;
                }
                else
                {
                    _input._inputField.text = value.Substring(0, 13);
                    _hyphen3 = false;
                }
            }
        }
    }

    private void OnEndEdit(string value)
    {
        _couponNumber = value;
    }   

    private void OkButtonClick()
    {        
        // Without a connected device, the popup closes with false.
        if (_notConnectedDevice)
            Close(false);

        // Shows the spinner and hides OK while the request is running. OnCoupneResisterFail undoes
        // both.
        _progress.SetActive(true);
        _ok.gameObject.SetActive(false);

        VELSALIO.Web.Api.CouponRegister(SingletonMonoBehaviour<IVUserManager>.Instance.UUID, SQGConnector.CONNECTED_DEVICE_SERIALNUMBER, _couponNumber, (res) =>
         {
             if (res.IsSuccess)
             {
                VELSALIO.Web.Api.GetWallet(SingletonMonoBehaviour<IVUserManager>.Instance.UUID, string.Empty, (walletRes) =>
                 {
                     // Any status code whose decimal text contains "20" or "30" counts as success,
                     // for example 200 or 304.
                     if (walletRes.statusCode.ToString().Contains("20") || walletRes.statusCode.ToString().Contains("30"))
                     {
                         // The new balance is read from data.userCreditWallet.balance. The change
                         // is logged with the old and new balance before the stored value is
                         // replaced.
                         int credit = int.Parse(walletRes.data["userCreditWallet"]["balance"].ToString());
                         SingletonMonoBehaviour<IVUserActivityManager>.Instance.LogCreditChanged(SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance, credit, string.Format("Register coupon : {0}", credit), false);
                         SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance = credit;
                     }
                     else
                     {
                         OnCoupneResisterFail(walletRes.statusCode, walletRes.detailCode);
                     }
                 });

                 // Runs as soon as GetWallet has been started, not inside its callback.
                 Close(true);

                 var popupResult = IVPopupManager.CreatePopup<bool>("Popup/IVSimplePopup", null, IVPopupType.Auto);

                 popupResult.GetComponent<IVSimplePopup>().Set("Credit.Coupon.Registered.Success", "Credit.Coupon.Registered.Success.Description");                 

                 return;
             }

             OnCoupneResisterFail(res.statusCode, res.detailCode);             
         });
    }

    /// <summary>
    /// Used for both the register and the wallet failure paths.
    /// </summary>
    private void OnCoupneResisterFail(int statusCode, string detailCode)
    {
        Debug.Log(" @[Coupon Register] Error code : " + statusCode + detailCode);

        _input._filed.color = IVGlobalConstants.IV_COLOR_ACCENT_RED;
        {

            _input._description.GetComponent<IVLocalizedText>().UpdateLocalizeKey($"APIError.{detailCode}");

            // The key names the detail code, and the suffix shows it in parentheses. If the detail
            // code is empty, the status code is shown instead, for example " (500)".
            _input._description.text += $" ({(string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode)})";

            SingletonMonoBehaviour<IVUserActivityManager>.Instance.LogCouponResisterFail($"{((string.IsNullOrEmpty(detailCode) ? statusCode.ToString() : detailCode) ?? "")}");
        }

        // Restores the spinner and OK button that OkButtonClick changed, so the user can try
        // again.
        _progress.SetActive(false);
        _ok.gameObject.SetActive(true);
    }

    #endregion

    #region private methods

    public void Close(bool result)
    {
        _result = result;
        base.Close();
    }

    #endregion
}
