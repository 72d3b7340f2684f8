/*
 * Holds only timing fields and defines no methods at all.
 */
using UnityEngine;

public class IVIRKeyboardTester : MonoBehaviour
{
    private float _time;
    private float _last;
    private readonly float _period = 0.2f;
}
