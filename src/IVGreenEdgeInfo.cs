/*
 * Marks where the player's aim line first meets the green and shows that distance as a label
 * placed with the shot camera. Set runs on scene initialization and whenever the target rotates,
 * and Hide runs on every shot. Set hides the marker when the ball already lies on green or apron,
 * when the hole is over 80 m away, or when no green is found. Otherwise it finds the edge with a 1
 * m ray march, refines it in 0.1 m steps, and calls Draw.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IVGreenEdgeInfo : MonoBehaviour
{
    #region Fields

    [SerializeField] private Camera _shotCam;
    [SerializeField] private RectTransform _canvas;
    [Space]
    [SerializeField] private RectTransform _rectTransform;
    [SerializeField] private Image _lineImage;
    [SerializeField] private Image _distanceTextBG;
    [SerializeField] private TMP_Text _distanceText;

    private Vector2 _offset = new Vector2(-32f, -32f);

    private RaycastHit _hit;
    private Vector3 _point;
    private float _distance;

    #endregion

    #region Unity Event

    private void Awake()
    {
        if (!_rectTransform)
            _rectTransform = GetComponent<RectTransform>();

        IVGameEvent.AddListener(IVGameEventEnum.Shot, Hide);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, Set);
        IVGameEvent.AddListener(IVGameEventEnum.TargetRotated, Set);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, Hide);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, Set);
        IVGameEvent.RemoveListener(IVGameEventEnum.TargetRotated, Set);
    }

    #endregion

    #region Custom Method
    
    public void Set()
    {
        if (IVFieldChecker.GetFieldMask(IVGameData.BallStartPosition) == (int)IVFieldChecker.MaskType.MT_GREEN ||
            IVFieldChecker.GetFieldMask(IVGameData.BallStartPosition) == (int)IVFieldChecker.MaskType.MT_APRON)
        {
            Hide();
            return;
        }

        Vector3 dirToHolecup = (new Vector3(IVGameData.HolecupPosition.x, 0f, IVGameData.HolecupPosition.z) -
                                new Vector3(IVGameData.BallStartPosition.x, 0f, IVGameData.BallStartPosition.z)).normalized;
        // Turns the flat ball-to-hole direction by the aim angle about the vertical axis, so
        // sampling follows where the player aims rather than the hole itself.
        Vector3 dirToTarget = Quaternion.Euler(0f, (float)IVGameData.RotateDirection, 0f) * dirToHolecup;

        var distance = IVUtil.DistanceXZ(IVGameData.BallStartPosition, IVGameData.HolecupPosition);
        if (distance > 80f)
        {
            Hide();
            return;
        }

        var rayLength = 1f;
        // Samples every metre up to 30 m past the hole distance and stops at the first green hit.
        // With the hole at 60 m and the first green sample at 52 m, rayLength ends at 52.
        for (; rayLength <= distance + 30f; rayLength++)
        {
            if (IVFieldChecker.GetFieldMask(IVGameData.BallStartPosition + dirToTarget * rayLength, out _hit) == (int)IVFieldChecker.MaskType.MT_GREEN)
            {
                _distance = rayLength;
                _point = _hit.point;
                break;
            }
        }

        // Rejects two cases: the loop finished without a hit (rayLength is then above distance +
        // 30), or green was first found beyond the hole distance.
        if (rayLength > distance)
        {
            Debug.Log("There is no Green");
            Hide();
            return;
        }

        // 1m 구간 정밀 검사
        for (var f = rayLength - 1; f <= rayLength; f += 0.1f)
        {
            if (IVFieldChecker.GetFieldMask(IVGameData.BallStartPosition + dirToTarget * f, out _hit) == (int)IVFieldChecker.MaskType.MT_GREEN)
            {
                _distance = f;
                _point = _hit.point;
                break;
            }
        }

        Draw();
    }

    private void Draw()
    {
        _lineImage.gameObject.SetActive(true);
        _distanceTextBG.gameObject.SetActive(true);

        // Scales the viewport range by canvas size plus 64, then shifts by -32, so 0 maps to -32
        // and 1 maps to size + 32. On a 1920-wide canvas, x 0.5 gives 0.5 * 1984 - 32 = 960, the
        // centre.
        var viewportPos = (Vector2)_shotCam.WorldToViewportPoint(_point);
        var canvasX = viewportPos.x * (_canvas.rect.width + 64f);
        var canvasY = viewportPos.y * (_canvas.rect.height + 64f);
        _rectTransform.anchoredPosition = new Vector2(canvasX, canvasY) + _offset;

        if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.Meter)
        {
            _distanceText.text = _distance.ToString("N1") + "m";
        }
        else
        {
            _distanceText.text = IVUtil.MeterToYard(_distance).ToString("N1") + "yd";
        }
    }

    public void Hide()
    {
        _lineImage.gameObject.SetActive(false);
        _distanceTextBG.gameObject.SetActive(false);
    }
    
    #endregion
}
