/*
 * Letterboxes this camera to the configured aspect ratio on Awake and again on each screen-manager
 * notification. The early execution order runs this Awake before default-order scripts.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[DefaultExecutionOrder(-10)]
public class IVLetterBox : MonoBehaviour
{
    protected Camera _cam;

    protected virtual void Awake()
    {
        _cam = GetComponent<Camera>();

        IVScreenManager.AddListener(SetLetterBox);
        SetLetterBox();
    }

    protected virtual void OnDestroy()
    {
        IVScreenManager.RemoveListener(SetLetterBox);
    }

    public virtual void SetLetterBox()
    {
        IVUtil.SetCameraLetterBox(_cam, IVGameSettingManager.AspectRatio, 0, 0);
    }
}
