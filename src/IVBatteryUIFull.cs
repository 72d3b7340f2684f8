/*
 * Extends the battery icon into a full gauge with a cover fill, an outline and an optional text
 * label. The gauge is shown for every valid message rather than only when the battery is low.
 * Invalid or disconnected readings route to the disconnect path, which makes every part
 * transparent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVBatteryUIFull : IVBatteryUI
{
    [SerializeField]
    private Image _coverIamge;
    [SerializeField]
    private Image _lineImage;
    [SerializeField]
    private TMP_Text _btrText;
    [Space]
    [SerializeField]
    private Sprite _charginSprite;

    private Sprite _originSprite;

    protected override void Awake()
    {
        base.Awake();
        _originSprite = _batteryImage.sprite;
    }

    protected override void OnDeviceDisonnected()
    {
        // The blink here is started on this component, so it is stopped here. Its handle is
        // cleared before the base method runs, so the base method does not also stop it through
        // IVHelper.
        if (_blinkCoroutine != null)
        {
            StopCoroutine(_blinkCoroutine);
            _blinkCoroutine = null;
        }

        base.OnDeviceDisonnected();

        _batteryImage.color = _transColor;
        _lineImage.color = _transColor;

        if(_btrText)
            _btrText.color = _transColor;
    }

    protected override bool OnBatteryMessage(int level, BLEChargingStauts chargingStatus)
    {
        // Skips the base handler: every message makes all parts opaque, then UpdateRemainBattery
        // decides what to show.
        _batteryImage.color = _originColor;
        _lineImage.color = _originColor;

        if(_btrText)
            _btrText.color = _originColor;

        UpdateRemainBattery(level, chargingStatus);

        return true;
    }

    public void UpdateRemainBattery(int level, BLEChargingStauts chargingStatus)
    {
        // Readings outside 0 to 100, an UNKNOWN status or a lost connection make the gauge
        // transparent.
        if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected == false || chargingStatus == BLEChargingStauts.UNKNOWN || level > 100 || level < 0)
        {
            OnDeviceDisonnected();
            return;
        }

        if (_btrText)
            _btrText.text = level <= LOWBATTERY ? "Low battery" : string.Format("{0}%", level);
        
        if(chargingStatus != BLEChargingStauts.CHARGING)
        {
            if (_batteryImage.sprite != _originSprite)
                _batteryImage.sprite = _originSprite;

            // The cover grows as the level falls: 80 gives 0, 60 gives 0.25, 30 gives 0.5 and 10
            // gives 0.75.
            if (level >= 75)
                _coverIamge.fillAmount = 0f;
            else if (level >= 50)
                _coverIamge.fillAmount = 0.25f;
            else if (level >= 25)
                _coverIamge.fillAmount = 0.5f;
            else
                _coverIamge.fillAmount = 0.75f;

            if (level <= 5 && _blinkCoroutine == null)
            {
                _blinkCoroutine = StartCoroutine(BlankCoroutine());
            }
        }
        else
        {
            if(chargingStatus == BLEChargingStauts.CHARGING)
            {
                // Charging swaps to the charging sprite with no cover; the next non-charging
                // reading restores the original sprite.
                _batteryImage.sprite = _charginSprite;
                _coverIamge.fillAmount = 0f;
            }
        }
    }
}
