/*
 * Reports the outcome of a purchase. On success it refetches the user profile, updates the local
 * user, logs the credit change and shows a success message, or a server-error message if the fetch
 * fails. On failure it only shows the fail message. The OK button closes the popup with true.
 */
using VELSALIO.Model;
using VELSALIO.Web;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class IVPaymentConfirmPopup : IVBasePopup<bool>
{
    public TMP_Text _title;
    public TMP_Text _description;

    public Button _okButton;

    public GameObject _progress;

    private void Start()
    {
        _okButton.onClick.AddListener(() => { Close(true); });
    }

    public void Set(bool success)
    {
        if (success)
        {
            _progress.SetActive(true);
            // Read before the request so that the log records the balance from before and after
            // the update.
            int  previousCredit = SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance;
            Api.GetUserProfile(SingletonMonoBehaviour<IVUserManager>.Instance.UUID, res =>
            {
                // Success is judged by the status code's decimal text containing "20" or "30",
                // e.g. 200 and 302 pass while 404 does not.
                if (res.statusCode.ToString().Contains("20") || res.statusCode.ToString().Contains("30"))
                {
                    User data = JsonConvert.DeserializeObject<User>(res.data.ToString());
                    SingletonMonoBehaviour<IVUserManager>.Instance.UpdateUser(data);

                    SingletonMonoBehaviour<IVUserActivityManager>.Instance.LogCreditChanged(previousCredit, SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance, "Charge credits");

                    _progress.SetActive(false);
                    _description.gameObject.SetActive(true);
                    _description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Credit.Purchase.Success");
                }
                else
                {
                    _progress.SetActive(false);
                    _description.gameObject.SetActive(true);
                    _description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Network.Server.Error.NotConnected");

                    Debug.Log($" @[GetUserProfile] Server error code {res.statusCode}");
                }
            });
        }
        else
        {
            // The progress indicator is not shown on this path.
            _description.gameObject.SetActive(true);
            _description.GetComponent<IVLocalizedText>().UpdateLocalizeKey("Credit.Purchase.Fail");
        }
    }

    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
