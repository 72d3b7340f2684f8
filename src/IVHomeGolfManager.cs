/*
 * Drives a home golf sensor over Bluetooth LE through SQGConnector: it builds fixed-layout command
 * packets, queues them, and decodes reply packets into IVGameData. Each HG_ command writes an
 * opcode and a wrapping transaction byte into its own buffer and passes it to HG_Send_CMD, whose
 * queued actions MesseageQueueHandle runs one per 0.15 s. A device connect event starts
 * HomeGolfMain, which polls status every 4 s and re-arms shot detection, and also starts a charge
 * poll; disconnect stops the main loop. OnEventMessage dispatches replies on their first byte, and
 * shot and ready replies read the club stored by HG_Set_Club.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class IVHomeGolfManager : SingletonMonoBehaviour<IVHomeGolfManager>
{
    private const string TAG = "ShotManager";

    /// <summary>
    /// Incremented by every command builder; its low byte goes into byte 1 of the packet, so ids
    /// wrap from 255 to 0.
    /// </summary>
    private int _tx_id = 0;            // message transaction id
    private int _rx_id = 0;            // message receiption id

    /// <summary>
    /// One reusable buffer per command. Builders overwrite only the bytes they set, and HG_Send_CMD
    /// queues a copy.
    /// </summary>
    private byte[] _cmd_msg_shot      = new byte[8];
    private byte[] _cmd_msg_club      = new byte[8];
    private byte[] _cmd_msg_status    = new byte[8];
    private byte[] _cmd_msg_close     = new byte[8];
    private byte[] _cmd_msg_stick     = new byte[8];
    private byte[] _cmd_msg_charge    = new byte[8];
    private byte[] _cmd_msg_shotclub  = new byte[8];
    private byte[] _cmd_msg_osversion = new byte[8];

    /// <summary>
    /// Set by HG_Detect_Shot(1). While it is set, OnEventMessage passes shot packets on and
    /// HomeGolfMain re-arms detection after idle polls. Any other mode clears it, and so does the
    /// first shot packet handled.
    /// </summary>
    private bool _isDetectmode = false;
    /// <summary>
    /// Stored by HG_Set_Club and read when shot and ready packets arrive, so it must be set before
    /// either is decoded.
    /// </summary>
    private IVClubInfoSO _currentClub;
    private HandedOption _currentHanded;

    /// <summary> SensorTask </summary>
    private Coroutine _mainCoroutine = null;

    /// <summary> Recv Messages Queue </summary>
    private Queue<Action> _messageQueue = new Queue<Action>();

    public enum HG_STATUS
    {
        HG_STATUS_NONE = 0,
        HG_STATUS_IDLE = 1,
        HG_STATUS_INIT = 2,
        HG_STATUS_DETECT = 3,
        HG_STATUS_READY = 4,
        HG_STATUS_SHOT = 5,
        HG_STATUS_DONE = 6,
    }
    /// <summary>
    /// Updated only from byte 2 of a status reply (0x03), so it lags behind the poll that requested
    /// it.
    /// </summary>
    public HG_STATUS HG_Status
    {
        get;
        private set;
    } = HG_STATUS.HG_STATUS_NONE;

    /// <summary>
    /// Set from charge replies (0x06) and reset on disconnect; CapacityChargeCoroutine keeps
    /// polling while it is false.
    /// </summary>
    public bool IsCapacityCharge
    {
        get;
        private set;
    } = false;

    /// <summary>
    /// Name of the link dropped on pause. It is non-empty only between a pause that disconnected
    /// and the reconnect attempt on resume.
    /// </summary>
    string _previousBTName = string.Empty;

    protected override void OnAwake()
    {
        Debug.Log(TAG + "::OnAwake");

        // Incoming BLE event packets are routed to OnEventMessage; OnDestroy removes this handler
        // and the same listeners.
        SingletonMonoBehaviour<SQGConnector>.Instance.SetEventMessageHandler(OnEventMessage);

        IVGameEvent.AddListener(IVGameEventEnum.DeviceConnected, OnDeviceConnected);
        IVGameEvent.AddListener(IVGameEventEnum.DeviceDisconnected, OnDeviceDisconnected);
    }

    private void Start()
    {
        Debug.Log(TAG + "::Start");

        // start message handle task
        StartCoroutine(MesseageQueueHandle());
    }

    private void OnDestroy()
    {
        Debug.Log(TAG + "::OnDestroy");

        SingletonMonoBehaviour<SQGConnector>.Instance?.UnsetEventMessageHandler(OnEventMessage);

        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceConnected, OnDeviceConnected);
        IVGameEvent.RemoveListener(IVGameEventEnum.DeviceDisconnected, OnDeviceDisconnected);
    }

    /// <summary>
    /// On pause, an open link is closed and its name is remembered. On resume, after 0.5 s, the
    /// same device is reconnected behind a waiting popup. The loop then waits up to 10 s of summed
    /// frame deltas for both the link and HomeGolfMain to be running, and shows the Bluetooth popup
    /// if the link is still down.
    /// </summary>
    private IEnumerator OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected)
            {
                _previousBTName = SQGConnector.BluetoothName;
                SingletonMonoBehaviour<SQGConnector>.Instance.DisconnectBLE();
            }
        }
        else
        {
            yield return IVYieldInstructionCache.WaitForSeconds(0.5f);
            if (!SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected
                && !string.IsNullOrEmpty(_previousBTName))
            {
                SingletonMonoBehaviour<IVPopupManager>.Instance.ShowWaitingPopup();
                SingletonMonoBehaviour<SQGConnector>.Instance.ConnectBLE(_previousBTName);
                float elapsedTime = 0.0f;
                while ((_mainCoroutine == null || SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected == false) && elapsedTime < 10.0f)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }
                // Cleared whether or not the reconnect worked, so a later resume does not retry
                // this name.
                _previousBTName = string.Empty;
                SingletonMonoBehaviour<IVPopupManager>.Instance.CloseWaitingPopup();

                if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected == false)
                {
                    IVPopupManager.CreatePopup<bool>("Popup/IVBluetoothPopup", null, IVPopupType.Auto);
                }
            }
        }
    }

    IEnumerator HomeGolfMain()
    {
        yield return new WaitForSecondsRealtime(3f); // 앱 실행 후 홈골프와 연결 시간 

        // Counts consecutive polls that found the sensor with no status or idle while detection
        // should be armed.
        int statusValidCount = 0;
        while (!SingletonMonoBehaviour<IVHomeGolfManager>.Quitting)
        {

            if (SingletonMonoBehaviour<SQGConnector>.Instance != null)
            {
                if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected)
                {
                    // This only queues the request; the HG_Status checked next still holds the
                    // reply to an earlier poll.
                    HG_Get_Status();
                    if (_isDetectmode)
                    {
                        if (HG_Status == HG_STATUS.HG_STATUS_NONE ||
                            HG_Status == HG_STATUS.HG_STATUS_IDLE )
                        {
                            // Detection is re-sent on the second such poll in a row. The first
                            // poll makes the count 1, and the second makes it 2, which is greater
                            // than 1. At 4 s per poll, that is roughly 8 s of idle reports, and
                            // any other status resets the count.
                            if (++statusValidCount > 1)
                            {
                                HG_Detect_Shot(1);
                                statusValidCount = 0;
                            }
                        }
                        else
                        {
                            statusValidCount = 0;
                        }
                    }
                }
                else
                {
                    Debug.Log(string.Format("{0}::WorkerTaskImpl: BLE:{1}", TAG, 
                        SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected));
                }
            }
            yield return IVYieldInstructionCache.WaitForSeconds(4.0f);
        }
    }

    private IEnumerator MesseageQueueHandle()
    {
        while(!SingletonMonoBehaviour<IVHomeGolfManager>.Quitting)
        {
            if (_messageQueue.Count > 0)
            {
                // One action runs per tick, so a burst of N commands takes about N × 0.15 s to go
                // out.
                Action action = _messageQueue.Dequeue();
                action();
            }
            yield return IVYieldInstructionCache.WaitForSeconds(0.15f);
        }
    }

    private void OnDeviceDisconnected()
    {
        IsCapacityCharge = false;

        // stop main coroutine
        if (_mainCoroutine != null)
        {
            // Nulling the reference lets the next connect start a fresh loop.
            StopCoroutine(_mainCoroutine);
            _mainCoroutine = null;
        }
    }

    private void OnDeviceConnected()
    {
        // start main coroutine
        if (_mainCoroutine == null)
        {
            _mainCoroutine = StartCoroutine(HomeGolfMain());
        }

        // start battery check coroutine
        StartCoroutine(CapacityChargeCoroutine());
    }

    private IEnumerator CapacityChargeCoroutine()
    {
        while (IsCapacityCharge == false)
        {
            HG_Get_Charge();
            yield return IVYieldInstructionCache.WaitForSeconds(3f);
        }
    }

    public int HG_Send_CMD(byte[] msg)
    {
        // The copy keeps later rebuilds of the shared command buffer from changing bytes that are
        // already waiting in the queue.
        byte[] data = (byte[])msg.Clone();
        _messageQueue.Enqueue(() =>
        {
            // The connection is checked when the action runs, not when it is queued; a command
            // dequeued while disconnected is dropped.
            if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected)
            {
                SingletonMonoBehaviour<SQGConnector>.Instance?.SendCommand(data);
                Debug.Log(string.Format(" TX(CMD): {0}, tx_id: {1}", BitConverter.ToString(data).Replace("-", ""), _tx_id));
            }
        });

        // Returns the counter's low byte after the builder's increment; for example, a packet
        // stamped 5 returns 6.
        return _tx_id & 0xFF;
    }

    public int HG_Detect_Shot(int mode)
    {
        // Layout is 0x81, tx id, mode, then 16 or 17 depending on whether spin measurement is set
        // to Calculation.
        _cmd_msg_shot[0] = 0x81;
        _cmd_msg_shot[1] = (byte)(_tx_id++ & 0xFF);
        _cmd_msg_shot[2] = (byte)mode;
        _cmd_msg_shot[3] = (IVGameSettingManager.SpinMeasurement == SpinMeasurementOption.Calculation) ? (byte)16 : (byte)17;

        if (mode == 1)
        {
            _isDetectmode = true;
        }
        else
        {
            _isDetectmode = false;
        }

        return HG_Send_CMD(_cmd_msg_shot);
    }

    public int HG_Set_Club(HandedOption handed, IVClubInfoSO club)
    {
        _currentHanded = handed;
        _currentClub = club;
        int clubNum = club.clubNumber;
        // Swing-stick clubs send stickSel in the selection byte; other clubs send clubSel.
        int clubSel = club.isSwingStick ? club.stickSel : club.clubSel;

        _cmd_msg_club[0] = 0x82;
        _cmd_msg_club[1] = (byte)(_tx_id++ & 0xFF);
        _cmd_msg_club[2] = (byte)clubNum;
        _cmd_msg_club[3] = (byte)clubSel;
        _cmd_msg_club[4] = (byte)handed;
        
        return HG_Send_CMD(_cmd_msg_club);
    }

    public int HG_Get_Status()
    {
        _cmd_msg_status[0] = 0x83;
        _cmd_msg_status[1] = (byte)(_tx_id++ & 0xFF);

        return HG_Send_CMD(_cmd_msg_status);
    }

    public int HG_Close()
    {
        _cmd_msg_close[0] = 0x84;
        _cmd_msg_close[1] = (byte)(_tx_id++ & 0xFF);

        return HG_Send_CMD(_cmd_msg_close);
    }

    public int HG_Set_Stick(int confirm, int angle)
    {
        _cmd_msg_stick[0] = 0x85;
        _cmd_msg_stick[1] = (byte)(_tx_id++ & 0xFF);
        _cmd_msg_stick[2] = (byte)confirm;
        // The angle is split little-endian over bytes 3–6, so 300 (0x12C) becomes 2C 01 00 00 and
        // -1 becomes FF FF FF FF.
        _cmd_msg_stick[3] = (byte)((angle >> 0) & 0xFF);
        _cmd_msg_stick[4] = (byte)((angle >> 8) & 0xFF);
        _cmd_msg_stick[5] = (byte)((angle >> 16) & 0xFF);
        _cmd_msg_stick[6] = (byte)((angle >> 24) & 0xFF);

        return HG_Send_CMD(_cmd_msg_stick);
    }

    public int HG_Get_Charge()
    {
        _cmd_msg_charge[0] = 0x86;
        _cmd_msg_charge[1] = (byte)(_tx_id++ & 0xFF);

        return HG_Send_CMD(_cmd_msg_charge);
    }

    public int HG_Get_ClubData()
    {
        _cmd_msg_shotclub[0] = 0x87;
        _cmd_msg_shotclub[1] = (byte)(_tx_id++ & 0xFF);

        return HG_Send_CMD(_cmd_msg_shotclub);
    }

    public int HG_Get_OSVersion()
    {
        _cmd_msg_osversion[0] = 0x92;
        _cmd_msg_osversion[1] = (byte)(_tx_id++ & 0xFF);

        return HG_Send_CMD(_cmd_msg_osversion);
    }

    private bool OnEventMessage(byte[] message)
    {
        // Starting from 0, the first packet gets 1, and after 255 the mask wraps the id to 0.
        _rx_id = (++_rx_id & 0xFF);
        Debug.Log(string.Format(" RX(EVT): {0}, rx_id: {1}", BitConverter.ToString(message).Replace("-", ""), _rx_id));

        // Dispatch is on the packet type in byte 0. Unlisted types are only logged, and the
        // handler returns true for every packet.
        if (message[0] == 0x01)
        {
            OnReadyMessage(message);
        }
        else if (message[0] == 0x02)
        {
            // Shot packets outside detect mode are dropped, so a shot is processed at most once
            // per arming.
            if (_isDetectmode)
                OnShotMessage(message);
        }
        else if (message[0] == 0x03)
        {
            OnGetStatusMessage(message);
        }
        else if ( message[0] == 0x04 )
        {
            OnStickMessage(message);
        }
        else if ( message[0] == 0x06 )
        {
            OnCapacityChargeStatusMessage(message);
        }
        else if ( message[0] == 0x07 )
        {
            OnClubDataMessage(message);
        }
        else if (message[0] == 0x10)
        {
            // Bytes 2 and 3 become a major.minor string; for example, 1 and 4 give "1.4".
            SQGConnector.CONNECTED_DEVICE_OS_VERSION = $"{(int)message[2]}.{(int)message[3]}";
        }

        return true;
    }

    /// <summary>
    /// Decodes a club data reply (0x07), which is requested right after each shot. Values are
    /// signed 16-bit hundredths at offsets 2, 4, 6 and 8, read by BitConverter in the platform's
    /// byte order. -32768 means no value and becomes 0, so raw 300 gives 3.00 and raw -32768 gives
    /// 0.
    /// </summary>
    private static void OnClubDataMessage(byte[] message)
    {
        // version 비교 --> 이전 버전인 1.6.18이하에서는 아래 코드 사용
        if (IVUtil.CompareVersions(SQGConnector.CONNECTED_DEVICE_LM_VERSION, "1.6.18") <= 0)
        {
            byte validFlag = message[1];
            IVGameData.ClubData.IsValidPath = (validFlag & (1 << 0)) != 0;
            IVGameData.ClubData.IsValidFaceAngle = (validFlag & (1 << 1)) != 0;
            IVGameData.ClubData.IsValidAttackAngle = (validFlag & (1 << 2)) != 0;
            IVGameData.ClubData.IsValidDynamicLoft = (validFlag & (1 << 3)) != 0;
        }
        else
        {
            // 이전 버전 이후에는 아래 코드 사용
            IVGameData.ClubData.IsValidPath = true;
            IVGameData.ClubData.IsValidFaceAngle = true;
            IVGameData.ClubData.IsValidAttackAngle = true;
            IVGameData.ClubData.IsValidDynamicLoft = true;
        }

        short valuePath = BitConverter.ToInt16(message, 2);
        IVGameData.ClubData.Path = (valuePath == -32768) ? 0.0f : valuePath / 100.0f;
        short valueFaceAngle = BitConverter.ToInt16(message, 4);
        IVGameData.ClubData.FaceAngle = (valueFaceAngle == -32768) ? 0.0f : valueFaceAngle / 100.0f;
        short valueAttackAngle = BitConverter.ToInt16(message, 6);
        IVGameData.ClubData.AttackAngle = (valueAttackAngle == -32768) ? 0.0f : valueAttackAngle / 100.0f;
        short valueDynamicLoft = BitConverter.ToInt16(message, 8);
        IVGameData.ClubData.DynamicLoft = (valueDynamicLoft == -32768) ? 0.0f : valueDynamicLoft / 100.0f;

        Debug.Log($"Recv Club Data : {IVGameData.ClubData.Path}({IVGameData.ClubData.IsValidPath}), {IVGameData.ClubData.FaceAngle}({IVGameData.ClubData.IsValidFaceAngle}),"
            + $" {IVGameData.ClubData.AttackAngle}({IVGameData.ClubData.IsValidAttackAngle}), {IVGameData.ClubData.DynamicLoft}({IVGameData.ClubData.IsValidDynamicLoft})");
    }

    private void OnCapacityChargeStatusMessage(byte[] message)
    {
        // Byte 2 equal to 1 ends CapacityChargeCoroutine's polling; any other value keeps it
        // going.
        IsCapacityCharge = (message[2] == 0x01);
    }

    private void OnGetStatusMessage(byte[] message)
    {
        // Byte 2 is cast straight to HG_STATUS, so values outside 0–6 are kept as unnamed enum
        // values.
        HG_Status = (HG_STATUS)message[2];
        // For LM firmware up to 1.8.23, the reply also carries club selection, club number,
        // handedness and sensor in bytes 4–7, and these are only logged.
        if (SQGConnector.CONNECTED_DEVICE_LM_VERSION != string.Empty
            && IVUtil.CompareVersions(SQGConnector.CONNECTED_DEVICE_LM_VERSION, "1.8.23") <= 0)
        {
            int clubSel = message[4];
            int clubNum = message[5];
            int handed = message[6];
            int sensor = message[7];
            Debug.Log(string.Format(" RX : GetStatus {0}, club_sel {1}, club_num {2}, handed {3}, sensor {4}", HG_Status, clubSel, clubNum, handed, sensor));
        }
        else
        {
            Debug.Log(string.Format(" RX : GetStatus {0}", HG_Status));
        }
    }

    private void OnStickMessage(byte[] message)
    {
        Debug.Log(string.Format(" RX : SendStick {0}", HG_Status));

        // Stick Aiming
        IVAimingData aimData = IVGameData.AimingData;
        // Stick reply layout: status in byte 2, then signed 32-bit hundredths for the angle at
        // offset 4 and for ball X, Y and Z at 8, 12 and 16. For example, raw 4500 gives 45.00.
        aimData.Status = message[2];
        aimData.Angle = BitConverter.ToInt32(message, 4) / 100.0f;
        float valueBallX = BitConverter.ToInt32(message, 8) / 100.0f;
        float valueBallY = BitConverter.ToInt32(message, 12) / 100.0f;
        float valueBallZ = BitConverter.ToInt32(message, 16) / 100.0f;
        aimData.Position = new Vector3(valueBallX, valueBallY, valueBallZ);
        aimData.RaiseEvent();
    }

    private void OnShotMessage(byte[] message)
    {
        // Cleared first so that any further shot packet is ignored until detection is re-armed,
        // either by a caller or by HomeGolfMain after idle polls.
        _isDetectmode = false;

        Debug.Log($" RX : ShotData");

        // version 비교 --> 이전 버전인 1.6.18이하에서는 아래 코드 사용
        if (IVUtil.CompareVersions(SQGConnector.CONNECTED_DEVICE_LM_VERSION, "1.6.18") <= 0)
        {
            // Bits 0, 1, 2, 4 and 5 of byte 1 map to speed, spin rate, spin axis, back spin and
            // side spin; bit 3 is not read.
            byte validFlag = message[1];
            IVGameData.ShotData.IsValidSpeed = (validFlag & (1 << 0)) != 0;
            IVGameData.ShotData.IsValidSpinRate = (validFlag & (1 << 1)) != 0;
            IVGameData.ShotData.IsValidSpinAxis = (validFlag & (1 << 2)) != 0;
            IVGameData.ShotData.IsValidBackSpin = (validFlag & (1 << 4)) != 0;
            IVGameData.ShotData.IsValidSideSpin = (validFlag & (1 << 5)) != 0;
        }
        else
        {
            // 이전 버전 이후에는 아래 코드 사용
            IVGameData.ShotData.IsValidSpeed = true;
            IVGameData.ShotData.IsValidSpinRate = true;
            IVGameData.ShotData.IsValidSpinAxis = true;
            IVGameData.ShotData.IsValidBackSpin = true;
            IVGameData.ShotData.IsValidSideSpin = true;
        }

        // Signed 16-bit fields start at offset 2. Speed, angle, direction and spin axis are in
        // hundredths, while spin rate, back spin and side spin are whole units. -32768 marks a
        // missing value and becomes 0.
        short valueSpeed = BitConverter.ToInt16(message, 2);
        IVGameData.ShotData.Speed = (valueSpeed == -32768) ? 0.0f : valueSpeed / 100.0f;
        short valueAngle = BitConverter.ToInt16(message, 4);
        IVGameData.ShotData.Angle = (valueAngle == -32768) ? 0.0f : valueAngle / 100.0f;
        short valueDirection = BitConverter.ToInt16(message, 6);
        IVGameData.ShotData.Direction = (valueDirection == -32768) ? 0.0f : valueDirection / 100.0f;
        short valueSpinRate = BitConverter.ToInt16(message, 8);
        IVGameData.ShotData.SpinRate = (valueSpinRate == -32768) ? 0.0f : valueSpinRate / 1.0f;
        short valueSpinAxis = BitConverter.ToInt16(message, 10);
        IVGameData.ShotData.SpinAxis = (valueSpinAxis == -32768) ? 0.0f : valueSpinAxis / 100.0f;
        short valueBackSpin = BitConverter.ToInt16(message, 12);
        IVGameData.ShotData.BackSpin = (valueBackSpin == -32768) ? 0.0f : valueBackSpin / 1.0f;
        short valueSideSpin = BitConverter.ToInt16(message, 14);
        IVGameData.ShotData.SideSpin = (valueSideSpin == -32768) ? 0.0f : valueSideSpin / 1.0f;

        Debug.Log($"Recv Shot Data : {IVGameData.ShotData.Speed}({IVGameData.ShotData.IsValidSpeed}), {IVGameData.ShotData.Angle}, {IVGameData.ShotData.Direction},"
                + $" {IVGameData.ShotData.SpinRate}({IVGameData.ShotData.IsValidSpinRate}), {IVGameData.ShotData.SpinAxis}({IVGameData.ShotData.IsValidSpinAxis}),"
                + $" {IVGameData.ShotData.BackSpin}({IVGameData.ShotData.IsValidBackSpin}), {IVGameData.ShotData.SideSpin}({IVGameData.ShotData.IsValidSideSpin}) ");

        // Needs HG_Set_Club to have run, since the current club decides whether the shot counts as
        // a putt.
        IVGameData.ShotData.IsPutt = _currentClub.type == IVClubTypeEnum.Putter;

        // Club data for this shot is only requested after this event is raised, so it arrives
        // later through a 0x07 reply.
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);

        HG_Get_ClubData();
    }

    private void OnReadyMessage(byte[] message)
    {
        // A byte 2 value of 100 makes the whole packet ignored.
        if (message[2] != 100)
        {
            IVGameData.BallReadyData.Status = (IVBallReadyStatus)message[2];
            // Byte 3 equal to 1 moves the status to the next enum value; for example, raw 2
            // becomes 3.
            if (message[3] == 1)
            {
                ++IVGameData.BallReadyData.Status;
            }

            IVGameData.BallReadyData.BallX = BitConverter.ToInt32(message, 4) / 100.0f;
            IVGameData.BallReadyData.BallY = BitConverter.ToInt32(message, 8) / 100.0f;
            IVGameData.BallReadyData.BallZ = BitConverter.ToInt32(message, 12) / 100.0f;
            
            // For firmware above 1.8.23 with a swing stick selected, a zero X and Y means Found.
            // Otherwise the status moves two values further, so raw 2 with byte 3 set ends at 5.
            if (IVUtil.CompareFirmwareVersions(SQGConnector.CONNECTED_DEVICE_LM_VERSION, "1.8.23") > 0
                && _currentClub.isSwingStick)
            {
                if (IVGameData.BallReadyData.BallX == 0 && IVGameData.BallReadyData.BallY == 0)
                {
                    IVGameData.BallReadyData.Status = IVBallReadyStatus.Found;
                }
                else
                {
                    IVGameData.BallReadyData.Status += 2;
                }
            }
            Debug.Log($" RX: ReadyStatus : {IVGameData.BallReadyData.Status}, {IVGameData.BallReadyData.BallX}, {IVGameData.BallReadyData.BallY}, {IVGameData.BallReadyData.BallZ}");
            // Listeners are told only after status and position are both final.
            IVGameData.BallReadyData.OnValueChanged();
        }
    }
}
