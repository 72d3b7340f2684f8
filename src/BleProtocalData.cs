/*
 * Asset type, created from the Datas menu, holding the service UUID and one string per named
 * protocol entry, such as CMD, EVT, RX and HEARTBEAT.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Datas/BleProtocalData")]
public class BleProtocalData : ScriptableObject
{
    public string ServiceUUID;
    public string DeviceID;
    public string HW_VER; public string FW_VER;
    public string DeviceTime;
    public string CMD; public string EVT;
    public string RX; public string IR;
    public string HEARTBEAT;
    public string FW;
}
