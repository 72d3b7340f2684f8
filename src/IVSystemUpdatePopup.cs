/*
 * Notice popup with a close button that returns true and a second button that opens a support web
 * page without closing the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVSystemUpdatePopup : IVBasePopup<bool>
{
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _hyperLinkButton;

    public void Start()
    {
        _closeButton.onClick.AddListener(() => { Close(true); });
        _hyperLinkButton.onClick.AddListener(() => {  Application.OpenURL("www.vendor.example/support"); });
    }
    
    public void Close(bool result)
    {
        _result = result;
        Close();
    }
}
