/*
 * Shows the signed-in user's credit balance and hides itself for guests or when nobody is logged
 * in. The listener is added in Awake and removed only in OnDestroy, so updates still arrive while
 * the object is inactive and can show it again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class IVCreditUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _creditText;

    private void Awake()
    {
        IVUserManager.AddListener(OnUserUpdate);
    }

    private void OnDestroy()
    {
        IVUserManager.RemoveListener(OnUserUpdate);
    }

    private void OnEnable()
    {
        if (IVUserManager.Instance.IsLogin)
        {
            OnUserUpdate();
        }
    }

    private void OnUserUpdate()
    {
        gameObject.SetActive(IVUserManager.Instance.IsLogin && !IVUserManager.Instance.IsGuest);

        if (IVUserManager.Instance.IsGuest)
        {
            _creditText.text = "0";
        }
        else
        {
            _creditText.text = IVUserManager.Instance.CreditBalance.ToString();
        }
    }
}
