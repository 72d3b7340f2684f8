/*
 * One purchasable credit pack in a store list. SetInfo stores the pack's id, credit amount and
 * price and wires the button to start a purchase, and SetActiveRibbon toggles the two badges. Both
 * redraw through RefreshUI, which reads only the stored fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IVCreditItem : MonoBehaviour
{
    public string DefinitionId { get; private set; }

    [SerializeField]
    private Image CoinImage;
    [SerializeField]
    private TMP_Text CreditElementValueText;
    [SerializeField]
    private TMP_Text CreditTitleText;
    [SerializeField]
    private TMP_Text CurrencyTitleText;
    [SerializeField]
    private TMP_Text CurrencyValueText;
    [SerializeField]
    private GameObject RibbonBest;
    [SerializeField]
    private GameObject RibbonPopular;

    private Image _image;
    private int _credit;
    private string _currencyCode;
    private float _price;
    private bool _activeRibbonPopular = false;
    private bool _activeRibbonBestPrice = false;

    /// <summary>
    /// Draws the defaults before any SetInfo call: a missing currency code shows as an empty title
    /// and both ribbons are hidden.
    /// </summary>
    public void Awake()
    {
        RefreshUI();
    }

    public void SetInfo(string definitionId, int credit, string currencyCode, float price)
    {
        DefinitionId = definitionId;
        _credit = credit;
        _currencyCode = currencyCode;
        _price = price;
        // Ribbons are reset so a reused item drops badges from an earlier pack until
        // SetActiveRibbon is called.
        _activeRibbonPopular = false;
        _activeRibbonBestPrice = false;
        RefreshUI();

        Button purchaseBtn = gameObject.GetComponent<Button>();
        // The handler reads the fields when clicked, so it buys whichever pack id is stored at
        // that moment, after showing a waiting popup.
        purchaseBtn.onClick.AddListener(() =>
                                        {
                                            Debug.Log($"{DefinitionId}, {_credit}, {_currencyCode} {_price}");
                                            IVPopupManager.Instance.ShowWaitingPopup();
                                            IVIAPManager.Instance.BuyProductID(DefinitionId);
                                        });
    }

    public void SetActiveRibbon(bool popular, bool bestPrice)
    {
        _activeRibbonPopular = popular;
        _activeRibbonBestPrice = bestPrice;
        RefreshUI();
    }

    private void RefreshUI()
    {
        // Groups thousands, so 12000 shows as "12,000" in an English culture. USD prices always
        // get two decimals (5 shows as "5.00"); other currencies use the default float text (1200
        // shows as "1200").
        CreditElementValueText.text = string.Format("{0:#,###}", _credit);
        CurrencyTitleText.text = _currencyCode ?? "";
        if (_currencyCode == "USD")
        {
            CurrencyValueText.text = string.Format("{0:N2}", _price);
        }
        else
        {
            CurrencyValueText.text = string.Format("{0}", _price);
        }
        RibbonPopular.SetActive(_activeRibbonPopular);
        RibbonBest.SetActive(_activeRibbonBestPrice);
    }
}
