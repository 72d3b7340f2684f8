/*
 * Drives a wind ring shader on the minimap. Ring thickness follows wind speed, and the start point
 * follows the wind direction relative to the aim. Updates happen on scene initialization and on
 * target rotations within 80 remaining distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVMinimapWindWave : MonoBehaviour
{
    [SerializeField]
    private Image _waveImage;
    [SerializeField]
    private RectTransform _windDirectionImage;

    private Material _material;

    private const string RING_THICKNESS = "_RingThickness";
    private const string START_POINT = "_StartPoint";
    void Awake()
    {
        if (_waveImage != null)
            _material = _waveImage.material;
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.AddListener(IVGameEventEnum.TargetRotated, OnTargetRotated);
    }

    void OnInitializedScene()
    {
        UpdateShaderProperty(IVGameData.TargetDirection);
    }
    void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.TargetRotated, OnTargetRotated);
    }
    private void OnTargetRotated()
    {
        if (IVGameData.CurrentPlayer.remainDistance > 80)
        {
            // Far from the hole, rotations leave the wave as it was.
            return;
        }
        UpdateShaderProperty(IVGameData.TargetDirection + IVGameData.RotateDirection);
    }

    public void UpdateShaderProperty(float targetDirection)
    {
        float speed = IVGameData.WindSpeed;
        float windDirection = IVGameData.WindDirection;
        gameObject.SetActive(false);
        // Thickness grows by 0.02 per unit of wind speed.
        _material.SetFloat(RING_THICKNESS, 0.02f * speed);
        float rad = (windDirection - targetDirection) * Mathf.Deg2Rad;
        // The start point is the negated unit vector of the relative wind angle, scaled by 1.5:
        // equal wind and target directions give (0, -1.5).
        float sin = -Mathf.Sin(rad);
        float cos = -Mathf.Cos(rad);
        _material.SetVector(START_POINT, new Vector2(sin, cos) * 1.5f);
        gameObject.SetActive(true);
    }
}
