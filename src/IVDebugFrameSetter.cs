/*
 * On start, shows the current target frame rate in the slider field and applies each later change,
 * rounded, as the new target.
 */
using UnityEngine;

public class IVDebugFrameSetter : MonoBehaviour
{
    [SerializeField]
    private SlideInputField _frameSetting;

    private void Start()
    {
        _frameSetting.SetValue(Application.targetFrameRate);
        _frameSetting.AddListener(value => Application.targetFrameRate = Mathf.RoundToInt(value));
    }
}
