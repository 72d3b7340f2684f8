/*
 * Shows the Bluetooth connection state on a button and lets the button connect or disconnect.
 * Awake subscribes to the device connect and disconnect events and wires the click. Start paints
 * the current state once, and each later event repaints it through OnConnected or OnDisconnected.
 * Both paths end by queuing a layout rebuild so the rect resizes to fit the new label.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class IVBluetoothUI : MonoBehaviour
{
    [SerializeField]
    private Color _noDeviceColor = new Color(255f, 192f, 0f, 1f);

    [SerializeField]
    private RectTransform _bluetoothRect;

    [SerializeField]
    private Button _bluetoothButton;

    [SerializeField]
    private Image _bluetoothImage;

    [SerializeField]
    private TMP_Text _bluetoothText;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.DeviceConnected, OnConnected);
        IVGameEvent.AddListener(IVGameEventEnum.DeviceDisconnected, OnDisconnected);

        // A click while connected asks for confirmation and disconnects only on a yes answer;
        // otherwise it opens the pairing popup with no result callback.
        _bluetoothButton.onClick.AddListener(() =>
        {
            if (SQGConnector.Instance.IsBLEConnected)
            {
                IVPopupManager.CreatePopup<bool>("Popup/IVSimpleConfirmPopup", (bool isYes) =>
                {
                    if (isYes)
                        SQGConnector.Instance.DisconnectBLE();
                }, IVPopupType.Auto).GetComponent<IVSimpleConfirmPopup>().Set(
                        IVLocalizationManager.Instance.Localize("Popup.Bluetooth.Disconnection.Title"),
                        IVLocalizationManager.Instance.Localize("Common.Bluetooth.Disconnect.Question"));
            }
            else
            {
                IVPopupManager.CreatePopup<bool>("Popup/IVBluetoothPopup", null, IVPopupType.Auto);
            }
        });
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceConnected, OnConnected);
        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceDisconnected, OnDisconnected);
    }

    /// <summary>
    /// Runs after Awake has subscribed, so the initial state is drawn even when no connect or
    /// disconnect event follows.
    /// </summary>
    private void Start()
    {
        if (SQGConnector.Instance.IsBLEConnected)
        {
            OnConnected();
        }
        else
        {
            OnDisconnected();
        }
    }

    public void OnConnected()
    {
        _bluetoothImage.color = Color.white;
        _bluetoothText.color = Color.white;

        string bluetoothName = SQGConnector.BluetoothName;
        // A null or empty name keeps whatever text the label had. The label is the name minus its
        // last six characters, a hyphen, then the four characters from index 11 in upper case, so
        // the name needs at least 15 characters; "ABCDEFGHIJKabcdef" becomes "ABCDEFGHIJK-ABCD".
        if (!string.IsNullOrEmpty(bluetoothName))
        {
            _bluetoothText.text = bluetoothName.Substring(0, bluetoothName.Length - 6) + "-" + bluetoothName.Substring(11, 4).ToUpper();
        }
        StartCoroutine(LayoutRebuild(_bluetoothRect));
    }

    public void OnDisconnected()
    {
        _bluetoothImage.color = _noDeviceColor;
        _bluetoothText.color = _noDeviceColor;
        _bluetoothText.text = "No device";
        StartCoroutine(LayoutRebuild(_bluetoothRect));
    }

    /// <summary>
    /// Waits for the end of the frame so the new text and color are in place before the rect is
    /// marked for rebuild.
    /// </summary>
    private IEnumerator LayoutRebuild(RectTransform rt)
    {
        yield return IVYieldInstructionCache.WaitForEndOfFrame;
        LayoutRebuilder.MarkLayoutForRebuild(rt);
    }
}
