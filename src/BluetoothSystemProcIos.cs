/*
 * Declares a class with no members, so it holds no state or behavior.
 */
using UnityEngine;

public class BluetoothSystemProcIos
{
    
}
