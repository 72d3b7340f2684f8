/*
 * Connects the game to a Bluetooth LE client, BLEClient.ClientWrapper: it registers callbacks with
 * the client, raises each incoming callback again as a C# event, and turns connection changes into
 * a device-info sequence and game events. Client callbacks arrive through PluginCallback, which
 * forwards them to the singleton instance. The instance then queues most subscriber calls on
 * UnityMainThreadDispatcher, often after first hopping to a thread-pool task. Outgoing operations
 * such as scan, connect, disconnect, notification and command writes run on thread-pool tasks too.
 * After a CONNECTED state the component reads serial, firmware and OS version before raising
 * DeviceConnected, and a disconnect clears all cached device data and raises DeviceDisconnected.
 */
#define IV_DEBUG_ON

using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AOT;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// Singleton component that other code reaches through SQGConnector.Instance or
/// SingletonMonoBehaviour&lt;SQGConnector&gt;.Instance; the static properties keep the last
/// connected device's data readable without the instance.
/// </summary>
public class SQGConnector : SingletonMonoBehaviour<SQGConnector>
{
    IosContainer iosContainer;
    BLEClient.ClientWrapper clientWrapper;

    private const string TAG = "SQGConnector";
    /// <summary>
    /// Written from a thread-pool task in OnBLEConnectionStateChanged and read on the main thread
    /// by IsBLEConnected and the coroutines; OnAwake sets it to DISCONNECTED.
    /// </summary>
    private BLEConnectionStatus m_BLEConnectionStatus;
    /// <summary>
    /// Created in OnAwake and cancelled in OnDisable during quit; OnEnable reads its Token, so
    /// OnAwake must run before OnEnable.
    /// </summary>
    private CancellationTokenSource m_CancellationTokenSource;



    
    
    
    /// <summary>
    /// Hold a managed reference to every delegate handed to ClientWrapper for as long as this
    /// component exists, rather than passing short-lived method-group conversions.
    /// </summary>
    BLEClient.ClientWrapper.ScanResultHandler mScanResultHandler;
    BLEClient.ClientWrapper.ConnectionStateChangedHandler mConnectionStateChangedHandler;
    BLEClient.ClientWrapper.ServiceDiscoveredHandler mServiceDiscoveredHandler;
    BLEClient.ClientWrapper.CharacteristicValueChangedHandler mCharacteristicValueChangedHandler;
    BLEClient.ClientWrapper.NotificationHandler mNotificationHandler;
    PluginCallback pluginCallback;

    /// <summary>
    /// Holds the address string passed to ConnectBLE, not a name read from the device;
    /// OnDisconnected resets it to empty.
    /// </summary>
    public static string BluetoothName { get; private set; }

    public bool IsBLEConnected => m_BLEConnectionStatus == BLEConnectionStatus.CONNECTED;

    /// <summary>
    /// Plain object whose methods are registered with ClientWrapper; each forwarder calls the
    /// current singleton and silently does nothing while Instance is null.
    /// </summary>
    private class PluginCallback
    {
        /// <summary>
        /// Last characteristic value seen, shared across all uuids, used to drop back-to-back
        /// repeats.
        /// </summary>
        string _previousValue = String.Empty;
        public void OnScanStateChanged(int state)
        {

        }

        public void OnScanResult(string addr, int addrLength, string name, int nameLength, int rssi)
        {
            SingletonMonoBehaviour<SQGConnector>.Instance?.OnScanResult(addr, addrLength, name, nameLength, rssi);
        }

        public void OnConnectionStateChanged(int state)
        {
            SingletonMonoBehaviour<SQGConnector>.Instance?.OnBLEConnectionStateChanged(state);
        }

        public void OnServiceDiscovered(int type, string uuid, int uuidLength)
        {
            SingletonMonoBehaviour<SQGConnector>.Instance?.OnServiceDiscovered(type, uuid, uuidLength);
        }

        public void OnCharacteristicValueChanged(string uuid, int uuidLength, string value, int valueLength)
        {
            // Only the value is compared, so the same hex string arriving twice in a row is
            // dropped even when it comes from a different uuid; a changed value always passes and
            // becomes the new reference.
            if (value.Equals(_previousValue)) return;
            _previousValue = value;
            SingletonMonoBehaviour<SQGConnector>.Instance?.OnCharacteristicValueChanged(uuid, value);
        }

        public void OnNotify(string uuid, int uuidLength, byte[] value, int valueLength)
        {
            
        }
    }

    /// <summary>
    /// Builds the callback object, stores its delegates, registers them with ClientWrapper and only
    /// then calls Open, so no client callback can fire before a handler is in place.
    /// </summary>
    protected override void OnAwake()
    {
        Debug.Log("SQGConnector::OnAwake");
      
        this.m_BLEConnectionStatus = BLEConnectionStatus.DISCONNECTED;
        pluginCallback = new PluginCallback();
        mScanResultHandler = pluginCallback.OnScanResult;
        mConnectionStateChangedHandler = pluginCallback.OnConnectionStateChanged;
        mServiceDiscoveredHandler = pluginCallback.OnServiceDiscovered;
        mCharacteristicValueChangedHandler = pluginCallback.OnCharacteristicValueChanged;
        mNotificationHandler = pluginCallback.OnNotify;

        
        BLEClient.ClientWrapper.SetScanResultHandler(mScanResultHandler);
        BLEClient.ClientWrapper.SetConnectionStateChangedHandler(mConnectionStateChangedHandler);
        BLEClient.ClientWrapper.SetServiceDiscoveredHandler(mServiceDiscoveredHandler);
        BLEClient.ClientWrapper.SetCharacteristicValueChangedHandler(mCharacteristicValueChangedHandler);
        BLEClient.ClientWrapper.SetNotificationHandler(mNotificationHandler);
        BLEClient.ClientWrapper.Open();

        this.m_CancellationTokenSource = new CancellationTokenSource();
    }
    
    /// <summary>
    /// Subscribes this component's own lowercase handlers to the events it raises, so connection,
    /// discovery and characteristic traffic drives the connect sequence and message parsing below.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("SQGConnector::OnEnable");
        var ct = this.m_CancellationTokenSource.Token;
        this.SetBLEConnectionStateChangedHandler(this.onConnectionStateChanged);
        this.SetServiceDiscoveredHandler(this.onServiceDiscovered);
        this.SetCharacteristicValueChangedHandler(this.onCharacteristicValueChanged);
    }

    /// <summary>
    /// Both calls only queue thread-pool tasks, so quitting does not wait for scan stop or
    /// disconnect to finish.
    /// </summary>
    protected override void OnApplicationQuit()
    {
        base.OnApplicationQuit();

        this.StopScan();
        this.DisconnectBLE();
    }
    
    void OnDisable()
    {
        // Handlers and the token are released only when Quitting is set; an ordinary disable keeps
        // everything subscribed.
        if (Quitting)
        {
            Debug.Log("SQGConnector::OnDisable");
            this.m_CancellationTokenSource.Cancel();

            this.UnsetCharacteristicValueChangedHandler(this.onCharacteristicValueChanged);
            this.UnsetServiceDiscoveredHandler(this.onServiceDiscovered);
            this.UnsetBLEConnectionStateChangedHandler(this.onConnectionStateChanged);
        }
    }
    
    void OnDestroy()
    {
        if (Quitting)
        {
            Debug.Log("SQGConnector::OnDestroy");
            
            // Clears the client's callbacks before Close so no callback reaches this object while
            // it is being destroyed.
            BLEClient.ClientWrapper.SetNotificationHandler(null);
            BLEClient.ClientWrapper.SetServiceDiscoveredHandler(null);
            BLEClient.ClientWrapper.SetConnectionStateChangedHandler(null);
            BLEClient.ClientWrapper.SetScanResultHandler(null);
            BLEClient.ClientWrapper.Close();
        }
    }

    public delegate void fnScanResultHandler(string address, string name, int rssi);

    event fnScanResultHandler _scanResultHandler;
    public void SetScanResultHandler(fnScanResultHandler handler)
    {
        this._scanResultHandler += handler;
    }

    public void UnsetScanResultHandler(fnScanResultHandler handler)
    {
        this._scanResultHandler -= handler;
    }

    /// <summary>
    /// Skips the main-thread hop entirely when no one is subscribed; the length arguments are not
    /// forwarded to subscribers.
    /// </summary>
    public void OnScanResult(string address, int addressLength, string name, int nameLength, int rssi)
    {
        if (this._scanResultHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                // Checked again on the main thread because a subscriber may unsubscribe between
                // enqueue and execution.
                if (this._scanResultHandler != null)
                {
                    _scanResultHandler(address, name, rssi);
                }
            });
        }
    }

    public delegate void fnServiceDiscoveredHandler(int type, string uuid, int uuidLength);
    event fnServiceDiscoveredHandler _serviceDiscoveredHandler;
    public void SetServiceDiscoveredHandler(fnServiceDiscoveredHandler handler)
    {
        this._serviceDiscoveredHandler += handler;
    }

    public void UnsetServiceDiscoveredHandler(fnServiceDiscoveredHandler handler)
    {
        this._serviceDiscoveredHandler -= handler;
    }

    /// <summary>
    /// Forwards discovery to subscribers on the main thread and, independently of any subscriber,
    /// enables notifications on the 86602101 uuid (case-insensitive match) on a thread-pool task.
    /// </summary>
    public void OnServiceDiscovered(int type, string uuid, int uuidLength)
    {
        if (this._serviceDiscoveredHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (this._serviceDiscoveredHandler != null)
                {
                    _serviceDiscoveredHandler(type, uuid, uuidLength);
                }
            });
        }

        if (string.Equals(uuid, "86602101-6b7e-439a-bdd1-489a3213e9bb", StringComparison.OrdinalIgnoreCase))
        {
            Task.Factory.StartNew(() =>
            {
                this.EnableNotification(uuid);
            });
        }
    }

    public delegate void fnBLEConnectionStateChangedHandler(int state);
    event fnBLEConnectionStateChangedHandler _bleConnectionStateChangedHandler;
    public void SetBLEConnectionStateChangedHandler(fnBLEConnectionStateChangedHandler handler)
    {
        this._bleConnectionStateChangedHandler += handler;
    }

    public void UnsetBLEConnectionStateChangedHandler(fnBLEConnectionStateChangedHandler handler)
    {
        this._bleConnectionStateChangedHandler -= handler;
    }

    /// <summary>
    /// The status field is updated inside the task before the main-thread subscribers run, so
    /// IsBLEConnected may already show the new state while the event is still queued.
    /// </summary>
    void OnBLEConnectionStateChanged(int state)
    {
        Task.Factory.StartNew(() =>
        {
            // The raw int from the client is cast directly onto BLEConnectionStatus, so the
            // client's numbering must match the enum's values.
            this.m_BLEConnectionStatus = (BLEConnectionStatus)state;

            if (this._bleConnectionStateChangedHandler != null)
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    if (this._bleConnectionStateChangedHandler != null)
                    {
                        if (state == (int)BLEConnectionStatus.CONNECTED)
                        {
                            Debug.Log("SQGConnector: BLE Connection Success");
                        }
                        _bleConnectionStateChangedHandler(state);
                    }
                });
            }
        });
    }

    public delegate void fnCharacteristicValueChangedHandler(string uuid, byte[] value);
    event fnCharacteristicValueChangedHandler _characteristicValueChangedHandler;
    public void SetCharacteristicValueChangedHandler(fnCharacteristicValueChangedHandler handler)
    {
        this._characteristicValueChangedHandler += handler;
    }

    public void UnsetCharacteristicValueChangedHandler(fnCharacteristicValueChangedHandler handler)
    {
        this._characteristicValueChangedHandler -= handler;
    }

    /// <summary>
    /// Called with the hex string from PluginCallback; the conversion to bytes happens on the main
    /// thread just before subscribers are invoked.
    /// </summary>
    void OnCharacteristicValueChanged(string uuid, string value)
    {
        if (this._characteristicValueChangedHandler != null)
        {
            Task.Factory.StartNew(() =>
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    if (this._characteristicValueChangedHandler != null)
                    {
                        // Subscribers always receive bytes, for example "1105" becomes {0x11,
                        // 0x05}.
                        _characteristicValueChangedHandler(uuid, HexStringToByteArray(value));
                    }
                });
            });
        }
    }
    
    
    public delegate void fnNotificationHandler(string uuid, byte[] value);
    event fnNotificationHandler _notificationHandler;
    public void SetNotificationHandler(fnNotificationHandler handler)
    {
        this._notificationHandler += handler;
    }

    public void UnsetNotificationHandler(fnNotificationHandler handler)
    {
        this._notificationHandler -= handler;
    }

    /// <summary>
    /// Not wired to PluginCallback.OnNotify in this component; any caller invoking it gets
    /// subscribers run on the main thread via a thread-pool hop.
    /// </summary>
    public void OnNotify(string uuid, byte[] value)
    {
        if (this._notificationHandler != null)
        {
            Task.Factory.StartNew(() =>
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    if (this._notificationHandler != null)
                    {
                        _notificationHandler(uuid, value);
                    }
                });
            });
        }
    }


    /// <summary>
    /// Unlike the other events, this one is replaced, not added to, by Download, so only the most
    /// recent Download handler receives progress.
    /// </summary>
    public delegate void fnDownloadProgressHandler(int state, int total, int current);
    event fnDownloadProgressHandler _downloadProgressHandler;
    public void OnDownloadProgress(int state, int total, int current)
    {
        if (this._downloadProgressHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (this._downloadProgressHandler != null)
                {
                    _downloadProgressHandler(state, total, current);
                }
            });
        }
    }


    public delegate bool fnEventMessageHandler(byte[] value);
    event fnEventMessageHandler _eventMessageHandler;
    public void SetEventMessageHandler(fnEventMessageHandler handler)
    {
        this._eventMessageHandler += handler;
    }
    public void UnsetEventMessageHandler(fnEventMessageHandler handler)
    {
        this._eventMessageHandler -= handler;
    }

    /// <summary>
    /// Delivers the payload already stripped of its leading type byte by
    /// onCharacteristicValueChanged.
    /// </summary>
    public void OnEventMessage(byte[] message)
    {
        if (this._eventMessageHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (this._eventMessageHandler != null)
                {
                    _eventMessageHandler(message);
                }
            });
        }
    }

    public delegate bool fnIRMessageHandler(uint code, int repeat);
    event fnIRMessageHandler _irMessageHandler;
    public void SetIRMessageHandler(fnIRMessageHandler handler)
    {
        this._irMessageHandler += handler;
    }
    public void UnsetIRMessageHandler(fnIRMessageHandler handler)
    {
        this._irMessageHandler -= handler;
    }

    /// <summary>
    /// Expects at least four bytes; shorter messages are logged with their hex dump and dropped.
    /// </summary>
    public void OnIRMessage(byte[] message)
    {
        if (message.Length < 4)
        {
            Debug.LogError($"IR message is too short ({BitConverter.ToString(message)}:{message.Length})");
            return;
        }

        // Bytes 0 to 3 are read in the platform's byte order; on little-endian hardware {0x01,
        // 0x00, 0x00, 0x00, 0x02} yields code 1.
        var code = BitConverter.ToUInt32(message, 0);
        // The optional fifth byte becomes the repeat count, so the example above gives repeat 2,
        // and a four-byte message gives repeat 0.
        var repeat = message.Length > 4 ? message[4] : 0;
        if (this._irMessageHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (this._irMessageHandler != null)
                {
                    _irMessageHandler(code, repeat);
                }
            });
        }
    }

    public delegate bool fnBatteryMessageHandler(int batteryLevel, BLEChargingStauts chargingStatus);

    /// <summary>
    /// Reset to UNKNOWN in OnDisconnected; only updated when a battery message carries a second
    /// byte.
    /// </summary>
    public static BLEChargingStauts BatteryChargingStatus { get; private set; } = BLEChargingStauts.UNKNOWN;
    /// <summary>
    /// -1 means no battery message received since start or since the last disconnect.
    /// </summary>
    public static int BatteryLevel { get; private set; } = -1;
    
    event fnBatteryMessageHandler _batteryMessageHandler;
    public void SetBatteryMessageHandler(fnBatteryMessageHandler handler)
    {
        this._batteryMessageHandler += handler;
    }

    public void UnsetBatteryMessageHandler(fnBatteryMessageHandler handler)
    {
        this._batteryMessageHandler -= handler;
    }

    /// <summary>
    /// Reads the level from the first byte and the charging status from the second when present;
    /// e.g. {80, 1} sets level 80 and status (BLEChargingStauts)1. A one-byte message leaves the
    /// previous charging status in place.
    /// </summary>
    public void OnBatteryMessage(byte[] message)
    {
        BatteryLevel = message[0];
        if (message.Length >= 2)
        {
            BatteryChargingStatus = (BLEChargingStauts)message[1];
        }

        Debug.Log($"battery: {BatteryLevel}, {BatteryChargingStatus}");
        
        if (this._batteryMessageHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (this._batteryMessageHandler != null)
                {
                    // Reads the static properties at execution time, so a later battery message
                    // arriving before this runs makes subscribers see the newer values.
                    _batteryMessageHandler(BatteryLevel, BatteryChargingStatus);
                }
            });
        }
    }

    public delegate bool fnHeartBeatMessageHandler();
    event fnHeartBeatMessageHandler _heartbeatMessageHandler;
    public void SetHeartBeatMessageHandler(fnHeartBeatMessageHandler handler)
    {
        this._heartbeatMessageHandler += handler;
    }
    public void UnsetHeartBeatMessageHandler(fnHeartBeatMessageHandler handler)
    {
        this._heartbeatMessageHandler -= handler;
    }

    public void OnHeartBeatMessage(byte[] message)
    {
        if (this._heartbeatMessageHandler != null)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (this._heartbeatMessageHandler != null)
                {
                    _heartbeatMessageHandler();
                }
            });
        }
    }
    
    public delegate void fnMessageHandler(string uuid, byte[] value);
    event fnMessageHandler _messageHandler;
    public void SetMessageHandler(fnMessageHandler handler)
    {
        this._messageHandler += handler;
    }

    public void UnsetMessageHandler(fnMessageHandler handler)
    {
        this._messageHandler -= handler;
    }

    /// <summary>
    /// Unlike the other events, this runs subscribers synchronously on the caller's thread with no
    /// main-thread dispatch.
    /// </summary>
    public void OnMessage(string uuid, byte[] payload)
    {
        this._messageHandler?.Invoke(uuid, payload);
    }

    void StartScanImpl(bool enableFilter)
    {
        BLEClient.ClientWrapper.StartScan(enableFilter);
    }

    /// <summary>
    /// Each public BLE operation starts a separate thread-pool task, so consecutive calls are not
    /// guaranteed to reach ClientWrapper in call order and the caller never waits for completion.
    /// </summary>
    public void StartScan(bool enableFilter)
    {
        Task.Factory.StartNew(() =>
        {
            this.StartScanImpl(enableFilter);
        });
    }

    void StopScanImpl()
    {
        BLEClient.ClientWrapper.StopScan();
    }

    public void StopScan()
    {
        Task.Factory.StartNew(() =>
        {
            this.StopScanImpl();
        });
    }

    void DiscoverServicesImpl()
    {
        BLEClient.ClientWrapper.DiscoverServices();
    }

    public void DiscoverServices()
    {
        Task.Factory.StartNew(() =>
        {
            this.DiscoverServicesImpl();
        });
    }

    void ConnectImpl(string address)
    {
        BLEClient.ClientWrapper.Connect(address);
    }

    /// <summary>
    /// Records the address before the task starts, so BluetoothName is set even if the connection
    /// later fails.
    /// </summary>
    public void ConnectBLE(string address)
    {
        BluetoothName = address;
        Task.Factory.StartNew(() =>
        {
            this.ConnectImpl(address);
        });
    }

    void DisconnectImpl()
    {
        BLEClient.ClientWrapper.Disconnect();
    }

    /// <summary>
    /// The waiting popup shown here is closed in OnDisconnected once the client reports
    /// DISCONNECTED.
    /// </summary>
    public void DisconnectBLE()
    {
        if (IsBLEConnected)
        {
            IVPopupManager.Instance.ShowWaitingPopup();
        }
        Task.Factory.StartNew(() =>
        {
            this.DisconnectImpl();
        });
    }

    void EnableNotificationImpl(string uuid)
    {
        BLEClient.ClientWrapper.EnableNotification(uuid);
    }

    public void EnableNotification(string uuid)
    {
        Task.Factory.StartNew(() =>
        {
            this.EnableNotificationImpl(uuid);
        });
    }

    void DisableNotificationImpl(string uuid)
    {
        BLEClient.ClientWrapper.DisableNotification(uuid);
    }

    public void DisableNotification(string uuid)
    {
        Task.Factory.StartNew(() =>
        {
            this.DisableNotificationImpl(uuid);
        });
    }

    void SendCommandImpl(byte[] cmd)
    {
        // Checked when the task runs, not when SendCommand was called, so a command queued just
        // before a disconnect is dropped silently.
        if (!IsBLEConnected) return;
        
        // Prepends one type byte: cmd {0x05, 0x06} becomes {0x11, 0x05, 0x06}, written to the
        // 86602101 characteristic.
        var message = new byte[cmd.Length + 1];
        message[0] = 0x11; // Event Message;
        Array.Copy(cmd, 0, message, 1, cmd.Length);
        BLEClient.ClientWrapper.Write("86602101-6b7e-439a-bdd1-489a3213e9bb", message);
    }

    public void SendCommand(byte[] cmd)
    {
        Task.Factory.StartNew(() =>
        {
            this.SendCommandImpl(cmd);
        });
    }

    /// <summary>
    /// Runs on the caller's thread, unlike the other writes, and passes OnDownloadProgress to
    /// WriteChunk so progress reaches the given handler on the main thread.
    /// </summary>
    public void Download(byte[] chunk, string filename, fnDownloadProgressHandler handler)
    {
        this._downloadProgressHandler = handler;

        BLEClient.ClientWrapper.WriteChunk("86602201-6b7e-439a-bdd1-489a3213e9bb", chunk, filename, this.OnDownloadProgress);
    }

    /// <summary>
    /// Returns -1 with data null when not connected; otherwise returns whatever ClientWrapper.Read
    /// reports, which the callers treat as a byte count when positive.
    /// </summary>
    public int Read(string uuid, out byte[] data)
    {
        if (!IsBLEConnected)
        {
            data = null;
            return -1;
        }
        return BLEClient.ClientWrapper.Read(uuid, out data);
    }

    /// <summary>
    /// -1 until OnConnected runs, so before any connection GetTimeSinceConnect returns
    /// realtimeSinceStartup plus one; e.g. at 10.0 seconds it returns 11.0.
    /// </summary>
    private float _connectTime = -1;
    public float GetTimeSinceConnect()
    {
        return Time.realtimeSinceStartup - _connectTime;
    }

    /// <summary>
    /// Runs on the main thread as a subscriber of the connection event and drives the connect and
    /// disconnect sequences.
    /// </summary>
    private void onConnectionStateChanged(int state)
    {
        Debug.Log($"{TAG}::onConnectionStateChanged({state})");
        switch ((BLEConnectionStatus)state)
        {
            case BLEConnectionStatus.DISCONNECTED:
                Debug.Log($"{TAG}::onConnectionStateChanged({state}):DISCONNECTED");
                OnDisconnected();
                break;
            case BLEConnectionStatus.CONNECTING:
                Debug.Log($"{TAG}::onConnectionStateChanged({state}):CONNECTING");
                break;
            case BLEConnectionStatus.CONNECTED:
                Debug.Log($"{TAG}::onConnectionStateChanged({state}):CONNECTED");
                StartCoroutine(OnConnected());
                break;
            case BLEConnectionStatus.DISCONNECTING:
                // Stops any running connect-sequence coroutine, then waits for a DISCONNECTED that
                // may never arrive.
                StopAllCoroutines();
                StartCoroutine(DisconnectCheckCoroutine());
                Debug.Log($"{TAG}::onConnectionStateChanged({state}):DISCONNECTING");
                break;
        }
    }

    public static string CONNECTED_DEVICE_SERIALNUMBER { get; private set; } = string.Empty;
    public static string CONNECTED_DEVICE_MMI_VERSION { get; private set; } = string.Empty;
    public static string CONNECTED_DEVICE_LM_VERSION { get; private set; } = string.Empty;
    /// <summary>
    /// Public setter so code outside this component can supply the OS version that GetOSVersion
    /// polls for.
    /// </summary>
    public static string CONNECTED_DEVICE_OS_VERSION { get; set; } = string.Empty;

    /// <summary>
    /// Resets every cached device property to its initial value and stops the info coroutines
    /// before announcing the disconnect.
    /// </summary>
    void OnDisconnected()
    {
        IVPopupManager.Instance.CloseWaitingPopup();
        BluetoothName = String.Empty;
        BatteryChargingStatus = BLEChargingStauts.UNKNOWN;
        BatteryLevel = -1;
        CONNECTED_DEVICE_SERIALNUMBER = String.Empty;
        CONNECTED_DEVICE_LM_VERSION = String.Empty;
        CONNECTED_DEVICE_MMI_VERSION = String.Empty;
        CONNECTED_DEVICE_OS_VERSION = String.Empty;
        StopAllCoroutines();
        IVGameEvent.RaiseEvent(IVGameEventEnum.DeviceDisconnected);
    }
    
    /// <summary>
    /// Waits two seconds after CONNECTED, then discovers services and reads serial and firmware in
    /// sequence; each step is skipped if the link dropped meanwhile.
    /// </summary>
    private IEnumerator OnConnected()
    {
        _connectTime = Time.realtimeSinceStartup;
        yield return IVYieldInstructionCache.WaitForSeconds(2);
        
        if (IsBLEConnected)
        {
            this.DiscoverServices();
            // The serial read must finish before the firmware read starts because each yields on
            // its own coroutine.
            yield return StartCoroutine(GetDeviceUUIDCoroutine());
            yield return StartCoroutine(GetFirmwareVersionCoroutine());
        }
    }

    private IEnumerator GetDeviceUUIDCoroutine()
    {
        if (!IsBLEConnected)
        {
            yield break;
        }
        CONNECTED_DEVICE_SERIALNUMBER = string.Empty;
        // The loop reads at most six times, one second apart: failures move retry through 1 to 5,
        // and the sixth failed check leaves retry at 6.
        int retry = 0;
        byte[] data = null;
        do
        {
            var len = SingletonMonoBehaviour<SQGConnector>.Instance.Read("86602001-6b7e-439a-bdd1-489a3213e9bb", out data);
            if (len > 0)
            {
                var deviceUuidData = new byte[len];
                // Copies only the reported length, since the buffer from Read may be longer than
                // the valid data.
                Array.Copy(data, deviceUuidData, len);
                Debug.Log("SQGConnector.CoGetDeviceUUID: (deviceUuid) -" + Encoding.Default.GetString(deviceUuidData));
                CONNECTED_DEVICE_SERIALNUMBER = Encoding.Default.GetString(deviceUuidData).Trim();
                break;
            }
            
            Debug.Log(" @@ [Device BT] Failed get deviceUuid");
            yield return new WaitForSeconds(1);
            
        } while (IsBLEConnected && string.IsNullOrEmpty(CONNECTED_DEVICE_SERIALNUMBER) && retry++ < 5);

        // After all retries fail while still connected, runs the local DISCONNECTED handling,
        // clearing device data and raising DeviceDisconnected; it does not itself call
        // DisconnectBLE.
        if (IsBLEConnected && string.IsNullOrEmpty(CONNECTED_DEVICE_SERIALNUMBER) && retry >= 5)
        {
            onConnectionStateChanged((int)BLEConnectionStatus.DISCONNECTED);
        }
    }

    private IEnumerator GetFirmwareVersionCoroutine()
    {
        if (!IsBLEConnected)
        {
            yield break;
        }
        
        byte[] versionRawData = null;
        string versionData = string.Empty;
        
        // Polls once per second while connected until Read yields a non-null buffer; the returned
        // length is ignored here.
        do
        {
            SQGConnector.Instance.Read("86602003-6b7e-439a-bdd1-489a3213e9bb", out versionRawData);
            if (versionRawData != null)
            {
                versionData = Encoding.Default.GetString(versionRawData);
                break;
            }
            yield return IVYieldInstructionCache.WaitForSeconds(1);
        } while (IsBLEConnected && versionRawData == null);

        // The firmware characteristic is parsed as a flat JSON object of string values, read for
        // the "mmi" and "lm" keys.
        var versionDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(versionData);
        if (versionDict.TryGetValue("mmi", out var mmiVersion))
        {
            // Keeps only the text before the first space, so "1.9.2 build" becomes "1.9.2".
            CONNECTED_DEVICE_MMI_VERSION = mmiVersion.Split(' ')[0];
            IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Device_MMI_Version, CONNECTED_DEVICE_MMI_VERSION);
        }

        if (versionDict.TryGetValue("lm", out var lmVersion))
        {
            CONNECTED_DEVICE_LM_VERSION = lmVersion.Split(' ')[0];
            // An empty lm value is stored as "0.0.0" so the later version comparison has a
            // parsable string.
            if (String.IsNullOrEmpty(CONNECTED_DEVICE_LM_VERSION))
            {
                CONNECTED_DEVICE_LM_VERSION = "0.0.0";
            }
            IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Device_LM_Version, CONNECTED_DEVICE_LM_VERSION);
        }

        Debug.Log("SQGConnector.FirmwareVersion MMI: " + CONNECTED_DEVICE_MMI_VERSION + ", LM: " +
                  CONNECTED_DEVICE_LM_VERSION);
        // Started rather than yielded, so GetFirmwareVersionCoroutine ends here and
        // DeviceConnected is raised later by GetOSVersion.
        StartCoroutine(GetOSVersion(CONNECTED_DEVICE_LM_VERSION));
    }

    private IEnumerator GetOSVersion(string lmVersion)
    {
        if (!IsBLEConnected)
        {
            yield break;
        }

        // When CompareFirmwareVersions returns zero or less against 1.8.0, the OS version is
        // requested from IVHomeGolfManager once per second until something sets
        // CONNECTED_DEVICE_OS_VERSION or the link drops.
        if (IVUtil.CompareFirmwareVersions(lmVersion, "1.8.0") <= 0)
        {
            while (IsBLEConnected && String.IsNullOrEmpty(CONNECTED_DEVICE_OS_VERSION))
            {
                Debug.Log("SQGConnector::HG_Get_OSVersion");
                SingletonMonoBehaviour<IVHomeGolfManager>.Instance.HG_Get_OSVersion();
                yield return IVYieldInstructionCache.WaitForSeconds(1);
            }
        }
        else
        {
            // For other lm versions no request is made and the OS version is fixed at "0.0.0".
            CONNECTED_DEVICE_OS_VERSION = "0.0.0";
        }
        
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Device_OS_Version, CONNECTED_DEVICE_OS_VERSION);
        Debug.Log("SQGConnector.GetOSVersion: " + CONNECTED_DEVICE_OS_VERSION);
        // Raised only at the end of the whole connect sequence, after serial, firmware and OS
        // version steps.
        IVGameEvent.RaiseEvent(IVGameEventEnum.DeviceConnected);
    }
    
    /// <summary>
    /// If the client is still DISCONNECTING after five seconds, feeds a synthetic DISCONNECTED
    /// through the normal path so the status field, subscribers and OnDisconnected all run.
    /// </summary>
    IEnumerator DisconnectCheckCoroutine()
    {
        yield return IVYieldInstructionCache.WaitForSeconds(5);
        if (m_BLEConnectionStatus == BLEConnectionStatus.DISCONNECTING)
        {
            OnBLEConnectionStateChanged((int)BLEConnectionStatus.DISCONNECTED);
        }
    }

    void onServiceDiscoveredImpl(int type, string uuid, int uuidLength)
    {
        // Only characteristics matter here; for the 86602102 characteristic notifications are
        // enabled, and the call is queued on the main thread before EnableNotification starts its
        // own task.
        if (type == 1) // 0 == service, 1 == characteristic
        {
            Debug.Log("SQGConnector::onServiceDiscoveredImpl: " + uuid + " is characteristic");
            if (string.Equals(uuid, "86602102-6b7e-439a-bdd1-489a3213e9bb", StringComparison.OrdinalIgnoreCase))
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    this.EnableNotification(uuid);
                });
            }
        }
        else
        {
            Debug.Log("SQGConnector::onServiceDiscoveredImpl: " + uuid + " is service ... skip");
        }
    }

    public void onServiceDiscovered(int type, string uuid, int uuidLength)
    {
        Task.Factory.StartNew(() =>
        {
            this.onServiceDiscoveredImpl(type, uuid, uuidLength);
        });
    }

    public void onCharacteristicValueChanged(string uuid, byte[] rawvalue)
    {
        // Accepts the uuid with or without surrounding braces, matched case-insensitively.
        if (string.Equals(uuid, "86602102-6b7e-439a-bdd1-489a3213e9bb", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(uuid, "{86602102-6b7e-439a-bdd1-489a3213e9bb}", StringComparison.OrdinalIgnoreCase))
        {
            // An empty packet is ignored; otherwise byte 0 is the message type and the rest is the
            // payload.
            if (rawvalue.Length <= 0) return;
            
            // For {type, a, b} the payload becomes {a, b}; a one-byte packet gives an empty
            // payload.
            var data = new byte[rawvalue.Length - 1];
            System.Buffer.BlockCopy(rawvalue, 1, data, 0, rawvalue.Length - 1);

            // Types not listed are dropped without logging.
            switch (rawvalue[0])
            {
                case (byte)GameEventMessageType.EventMsg: OnEventMessage(data); break; // Event Message
                case (byte)GameEventMessageType.IRMsg: OnIRMessage(data); break; // IR Message
                case (byte)GameEventMessageType.HeartBeatMsg: OnHeartBeatMessage(data); break; // Heartbeat Message
                case (byte)GameEventMessageType.BatInfoMsg: OnBatteryMessage(data); break; // Battery Message
            }
        }
        else
        {
            Debug.LogWarning($"SQGConnector::onCharacteristicValueChangedImpl() - Value should not processed by client");
        }
    }

    /// <summary>
    /// Only the 86602101 uuid is forwarded, as an event message; other uuids are ignored.
    /// </summary>
    void onNotifyImpl(string uuid, byte[] value)
    {
        if (string.Equals(uuid, "86602101-6b7e-439a-bdd1-489a3213e9bb", StringComparison.OrdinalIgnoreCase))
        {
            this.OnEventMessage(value);
        }
    }

    /// <summary>
    /// Reads the current characteristic value synchronously on the caller's thread and routes it
    /// through onNotifyImpl.
    /// </summary>
    public void onNotify(string uuid)
    {
        Debug.Log("SQGConnector::onNotify()");
        var value = new byte[0];
        this.Read(uuid, out value);
        onNotifyImpl(uuid, value);
    }

    /// <summary>
    /// Pairs characters from the start: "0A1F" gives indices 0 and 2, producing {10, 31}; an
    /// odd-length string makes the final Substring run past the end and throw.
    /// </summary>
    private static byte[] HexStringToByteArray(string s)
    {
        return Enumerable.Range(0, s.Length)
            .Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(s.Substring(x, 2), 16))
            .ToArray();
    }
}
