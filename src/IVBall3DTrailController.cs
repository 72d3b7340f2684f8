/*
 * Scales a ball's trail so that it keeps roughly the same thickness on screen at any distance from
 * the main camera. Awake caches the trail's authored start width as the reference and ties the
 * component's enabled state to the camera-work setting. Each LateUpdate then recomputes both end
 * widths from the depth of the trail's first and last stored points.
 */
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class IVBall3DTrailController : MonoBehaviour
{
    [SerializeField]
    private float _basicDist = 8.0f;

    private TrailRenderer _trailRenderer;
    private Camera _mainCam;

    private float _basicWidth;


    private void Awake()
    {
        _trailRenderer = GetComponent<TrailRenderer>();

        // The authored startWidth becomes the reference for all later scaling, so it must be read
        // before LateUpdate overwrites it.
        _basicWidth = _trailRenderer.startWidth;

        IVGameSettingManager.AddListener(IVGameSettingEnum.CameraWork, SetEnable);
        // Applies the current setting at once rather than waiting for a listener call.
        SetEnable(IVGameSettingManager.CameraWork);

    }
    private void OnDestroy()
    {
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.CameraWork, SetEnable);
    }

    private void LateUpdate()
    {

        if (_trailRenderer == null ||
            _trailRenderer.enabled == false ||
            _trailRenderer.positionCount < 1)
        {
            return;
        }
        // The cached camera is fetched again when it is missing or its object has been
        // deactivated.
        if (_mainCam == null || _mainCam.gameObject.activeSelf == false)
        {
            _mainCam = Camera.main;
        }

        Vector3 startPos = _trailRenderer.GetPosition(0);
        Vector3 endPos = _trailRenderer.GetPosition(_trailRenderer.positionCount - 1);

        // The width ends are cross-mapped: startWidth comes from the last stored point and
        // endWidth from the first.
        _trailRenderer.startWidth = GetConstWidth(_mainCam, endPos);
        _trailRenderer.endWidth = GetConstWidth(_mainCam, startPos);
    }

    private void SetEnable(object value)
    {
        // The component is disabled only in the DRIVINGRANGES3D and NEARPIN3D scenes when camera
        // work is anything other than Fixed. Every other combination leaves it enabled.
        base.enabled = !((IVSceneController.CurrentScene == IVSceneEnum.DRIVINGRANGES3D_SCENE ||
            IVSceneController.CurrentScene == IVSceneEnum.NEARPIN3D_SCENE) &&
            (CameraWorkOption)value != CameraWorkOption.Fixed);
    }

    private float GetConstWidth(Camera cam, Vector3 pos)
    {
        float baseWidthHalf = _basicWidth / 2.0f;
        float width1 = GetViewWidth(cam, _basicDist);
        float width2 = GetViewWidth(cam, pos);

        if (Mathf.Approximately(width2, 0.0f))
        {
            return baseWidthHalf;
        }

        // width1/width2 equals depth divided by _basicDist, so the width grows linearly with
        // depth. With _basicWidth 0.1 and _basicDist 8, depth 16 gives 0.2, while depth 2 gives
        // 0.025, which is raised to the 0.05 floor.
        return Mathf.Max(width1 / width2 * _basicWidth, baseWidthHalf);
    }

    private float GetViewWidth(Camera cam, float depth)
    {
        float viewHeight = 2.0f * depth * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);

        if (depth <= 0.0f)
        {
            return 0.0f;
        }

        // Returns the pixel height that _basicWidth covers at this depth. A depth of zero or less
        // returns 0, which GetConstWidth answers with the half-width floor.
        return ((_basicWidth) / viewHeight) * cam.pixelHeight;
    }

    private float GetViewWidth(Camera cam, Vector3 pos)
    {
        Vector3 viewPos = cam.WorldToViewportPoint(pos);
        // Points behind the camera have a negative viewport z and are clamped to 0.
        float depth = Mathf.Max(0.0f, viewPos.z);
        
        return GetViewWidth(cam, depth);
    }
}
