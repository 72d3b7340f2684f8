/*
 * Holds static flags for device connection and event listening, a static instance slot, and
 * inspector-assigned device and protocol data assets.
 */
using AOT;
using UnityEngine;

public class BleSocket : MonoBehaviour
{
    public static bool IsDeviceConnected = false;
    public static bool IsEventListening = false;

    public static BleSocket Instance;
    
    [SerializeField] private BleData bleData;
    [SerializeField] private BleProtocalData bleProtocalData;
}
