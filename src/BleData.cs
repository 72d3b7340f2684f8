/*
 * Asset type, created from the Datas menu, that stores a single device name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Datas/BleData")]
public class BleData : ScriptableObject
{
    public string DeviceName;
}
