/*
 * Blinks a battery icon while the connected device reports a low, non-charging battery, and keeps
 * the icon transparent otherwise. Battery levels arrive through the connector's message handler.
 * Connect and enable events replay the connector's latest static values through the same handler.
 * The blink loop runs on the IVHelper singleton and clears its own handle once the battery
 * recovers or starts charging.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVBatteryUI : MonoBehaviour
{
    [SerializeField]
    protected Image _batteryImage;
    [SerializeField]
    protected Color _transColor = new Color(1f, 1f, 1f, 0f);
    [SerializeField]
    protected Color _originColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Levels at or below 5 count as low.
    /// </summary>
    protected readonly int LOWBATTERY = 5;

    protected Coroutine _blinkCoroutine;

    protected virtual void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.DeviceConnected, OnDeviceConnected);
        IVGameEvent.AddListener(IVGameEventEnum.DeviceDisconnected, OnDeviceDisonnected);
        // Passes the virtual handler, so the connector calls a subclass override when there is
        // one.
        SingletonMonoBehaviour<SQGConnector>.Instance?.SetBatteryMessageHandler(OnBatteryMessage);
    }

    protected void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceConnected, OnDeviceConnected);
        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceDisconnected, OnDeviceDisonnected);
        SingletonMonoBehaviour<SQGConnector>.Instance?.UnsetBatteryMessageHandler(OnBatteryMessage);

        if (_blinkCoroutine != null)
            StopCoroutine(_blinkCoroutine);
    }

    protected void OnEnable()
    {
        // Refreshes from the last known values so the icon is current as soon as it appears.
        OnBatteryMessage(SQGConnector.BatteryLevel, SQGConnector.BatteryChargingStatus);
    }

    protected virtual void OnDeviceConnected()
    {
        OnBatteryMessage(SQGConnector.BatteryLevel, SQGConnector.BatteryChargingStatus);
    }

    protected virtual void OnDeviceDisonnected()
    {
        _batteryImage.color = _transColor;
        if (_blinkCoroutine != null)
        {
            SingletonMonoBehaviour<IVHelper>.Instance.StopCoroutine(_blinkCoroutine);
            _blinkCoroutine = null;
        }
    }

    protected virtual bool OnBatteryMessage(int level, BLEChargingStauts chargingStatus)
    {
        if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected == false)
        {
            _batteryImage.color = _transColor;
            return false;
        }
        // An inactive object ignores the message and reports false.
        if (gameObject.activeInHierarchy == false)
            return false;

        if (chargingStatus != BLEChargingStauts.CHARGING)
        {
            // While a blink is already running, a low message takes the else branch and sets the
            // icon transparent; the loop overwrites that on its next step.
            if (level <= LOWBATTERY && _blinkCoroutine == null)
                _blinkCoroutine = SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(BlankCoroutine());
            else
                _batteryImage.color = _transColor;
        }
        else
            _batteryImage.color = _transColor;

        return true;
    }

    protected IEnumerator BlankCoroutine()
    {
        // Each pass shows the icon transparent for 0.5 seconds, then opaque for 1 second,
        // rechecking the connector's current values rather than the message arguments. On exit the
        // handle is cleared, so the next low message can start a new blink.
        while (SQGConnector.BatteryLevel <= LOWBATTERY && SQGConnector.BatteryChargingStatus != BLEChargingStauts.CHARGING)
        {
            _batteryImage.color = _transColor;
            yield return IVYieldInstructionCache.WaitForSeconds(0.5f);

            _batteryImage.color = _originColor;
            yield return IVYieldInstructionCache.WaitForSeconds(1f);
        }

        _batteryImage.color = _transColor;
        _blinkCoroutine = null;
    }
}
