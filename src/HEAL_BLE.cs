/// <summary>
/// Bluetooth LE connection, charging and operation states.
/// </summary>
public enum BLEConnectionStatus
{
    DISCONNECTED = 0,
    CONNECTING = 1,
    CONNECTED = 2,
    DISCONNECTING = 3
}

public enum BLEChargingStauts
{
    NOTCHARGING = 0,
    DISCHARGING = 1,
    CHARGING = 2,
    FULL = 3,
    /// <summary>
    /// UNKNOWN stands apart at 99, outside the 0 to 3 range.
    /// </summary>
    UNKNOWN = 99
}

public enum States
{
    None,
    Init,
    Scan,
    ScanRSSI,
    ReadRSSI,
    Read,
    Connect,
    RequestMTU,
    SubscribeEvent,
    UnsubscribeEvent,
    Disconnect
}
