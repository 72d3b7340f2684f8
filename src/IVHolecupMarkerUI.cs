/*
 * Shows the remaining distance and height difference to the hole in a marker that bobs up and
 * down, and draws a line from the marker toward the flag's projected position. OnInitalized fills
 * the texts on scene initialization and calls Show. Start, each shot and game end hide it. Show
 * and Hide toggle the marker object and the flag body renderer together. While hidden, the
 * inactive object gets no LateUpdate, so neither the bob nor the line is computed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IVHolecupMarkerUI : MonoBehaviour
{
    #region Fields

    [SerializeField] private TMP_Text _markerDistanceValue;
    [SerializeField] private TMP_Text _markerHeightValue;
    [SerializeField] private TMP_Text _markerDistanceUnit;
    [SerializeField] private TMP_Text _markerHeightUnit;
    [SerializeField] private RectTransform _lineRect;
    [SerializeField] private Image _updownDirector;
    [Space]
    [SerializeField] private Transform _flag;
    [SerializeField] private Renderer _bodyRenderer;
    [SerializeField] private Camera _shotCam;

    private RectTransform _rectTransform;
    private RectTransform _updownRect;
    private RectTransform _parentRectTransform;
    private RectTransform _mainPanelRectTransform;

    /// <summary>
    /// Bob speed in anchored units per second; _direction is +1 while rising and -1 while falling.
    /// </summary>
    private float _speed = 20.0f;
    private float _direction = 1.0f;
    /// <summary>
    /// Anchored positions for the value texts: _ftInchPos is used for foot-inch putt readouts,
    /// which have no separate unit label.
    /// </summary>
    private Vector2 _originPos = new(-40, 0);
    private Vector2 _ftInchPos = new(-20, 0);
    private float _originY;

    #endregion

    #region Unity Event

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _updownRect = _updownDirector.GetComponent<RectTransform>();
        _parentRectTransform = transform.parent.GetComponent<RectTransform>();
        // Needs exactly one IVMainPanel in the scene; if there is none, GetComponent runs on null
        // and throws.
        _mainPanelRectTransform = Object.FindObjectOfType<IVMainPanel>().GetComponent<RectTransform>();

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitalized);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.GameEnd, Hide);

        // Bottom of the bob range; the marker moves between this value and 40 units above it.
        _originY = _rectTransform.anchoredPosition.y;
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitalized);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.GameEnd, Hide);
    }

    void Start()
    {
        Hide();
    }

    void LateUpdate()
    {
        // Move holecup sign
        {
            // At 20 units per second the 40-unit range takes about 2 seconds each way; the limit
            // checks run after the move, so a frame can overshoot slightly.
            _rectTransform.anchoredPosition += Vector2.up * Time.deltaTime * _speed * _direction;
            if (_rectTransform.anchoredPosition.y <= _originY)
                _direction = 1;
            else if (_rectTransform.anchoredPosition.y >= _originY + 40)
                _direction = -1;
        }

        // Calculate position
        Bounds bounds = _bodyRenderer.bounds;
        // Anchors the line to the top centre of the flag body's bounds.
        var pos = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z); // Anchor
        var viewportPoint = _shotCam.WorldToViewportPoint(pos);
        var canvasPoint = _shotCam.IVConvertCoord(pos, _parentRectTransform.rect);
        var canvasWidthRatio = _parentRectTransform.rect.width / Screen.width;
        var canvasHeightRatio = _parentRectTransform.rect.height / Screen.height;

        // If the flag is off-screen sideways or behind the camera, the line end is pinned 32 units
        // outside the main panel at 70% of the parent's height. The cross product's y is at least
        // 0 when the flag lies to the camera's left, so it goes to the left edge. With a 1920-wide
        // panel the ends are -992 and +992.
        if (viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.z < 0)
        {
            if (Vector3.Cross(pos - _shotCam.transform.position, _shotCam.transform.forward).y >= 0)
            {
                canvasPoint.x = -(_mainPanelRectTransform.sizeDelta.x / 2) - 32;
            }
            else
            {
                canvasPoint.x = -(_mainPanelRectTransform.sizeDelta.x / 2) + _mainPanelRectTransform.rect.width + 32;
            }
            canvasPoint.y = _parentRectTransform.rect.height * 0.7f;
        }

        // Move Line
        Vector3 lineDirection = new Vector2(_lineRect.position.x * canvasWidthRatio, _lineRect.position.y * canvasHeightRatio) - canvasPoint;
        _lineRect.sizeDelta = new Vector2(_lineRect.sizeDelta.x, lineDirection.magnitude);
        var angleDegree = Mathf.Atan2(lineDirection.y, lineDirection.x) * Mathf.Rad2Deg;
        _lineRect.localRotation = Quaternion.Euler(0, 0, angleDegree - 90);
    }

    #endregion

    #region Custom Method

    private void OnShot()
    {
        Hide();
    }

    private void OnInitalized()
    {
        // remainDistance and height are converted to the display unit; distance uses the putt
        // unit, while height is always converted as a non-putt value.
        var yardage = IVGameData.CurrentPlayer.remainDistance;
        var height = IVUtil.HolecupHeight(IVGameData.HolecupPosition, IVGameData.BallStartPosition);

        _markerDistanceUnit.text = IVUtil.CurrentDistanceUnit(IVGameData.CurrentPlayer.isPutt);
        yardage = IVUtil.MeterToCurrentUnit(yardage, IVGameData.CurrentPlayer.isPutt);
        height = IVUtil.MeterToCurrentUnit(height, false);

        // Three layouts: yard/feet putts show foot-inch strings with blank unit labels at
        // _ftInchPos; metre putts show two decimals; non-putt shots show one decimal. Height is
        // shown as an absolute value because the arrow below shows its sign.
        if (IVGameData.CurrentPlayer.isPutt)
        {
            if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.YardFeet)
            {
                _markerHeightValue.text = IVUtil.FeetToInchUnit(Mathf.Abs(height)) ?? "";
                _markerHeightUnit.text = string.Empty;

                _markerDistanceValue.text = IVUtil.FeetToInchUnit(Mathf.Abs(yardage)) ?? "";
                _markerDistanceUnit.text = string.Empty;

                _markerHeightValue.GetComponent<RectTransform>().anchoredPosition = _ftInchPos;
                _markerDistanceValue.GetComponent<RectTransform>().anchoredPosition = _ftInchPos;
            }
            else
            {
                _markerDistanceValue.text = string.Format("{0:N2}", yardage);
                _markerHeightValue.text = string.Format("{0:N2}", Mathf.Abs(height));
                _markerHeightUnit.text = IVUtil.CurrentDistanceUnit(isPutt: false);
                _markerHeightValue.GetComponent<RectTransform>().anchoredPosition = _originPos;
                _markerDistanceValue.GetComponent<RectTransform>().anchoredPosition = _originPos;
            }
        }
        else
        {
            _markerDistanceValue.text = string.Format("{0:N1}", yardage);
            _markerDistanceUnit.text = IVUtil.CurrentDistanceUnit(isPutt: false);

            _markerHeightValue.text = string.Format("{0:N1}", Mathf.Abs(height));
            _markerHeightUnit.text = IVUtil.CurrentDistanceUnit(isPutt: false);

            _markerHeightValue.GetComponent<RectTransform>().anchoredPosition = _originPos;
            _markerDistanceValue.GetComponent<RectTransform>().anchoredPosition = _originPos;
        }

        Vector3 updownAnchoredPos = _updownRect.anchoredPosition;
        // Hole level with or above the ball: the arrow is flipped vertically, nudged up 1 unit and
        // tinted red. Hole below: unflipped, nudged down and tinted blue. The y scale is set to
        // exactly ±1.
        if (height >= 0)
        {
            _updownDirector.transform.localScale = new Vector3(_updownDirector.transform.localScale.x, -1, _updownDirector.transform.localScale.z);
            _updownRect.anchoredPosition = new Vector3(updownAnchoredPos.x, 1, updownAnchoredPos.z);
            _updownDirector.color = Color.red;
        }
        else
        {
            _updownDirector.transform.localScale = new Vector3(_updownDirector.transform.localScale.x, 1, _updownDirector.transform.localScale.z);
            _updownRect.anchoredPosition = new Vector3(updownAnchoredPos.x, -1, updownAnchoredPos.z);
            _updownDirector.color = Color.blue;
        }

        Show();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        _bodyRenderer.enabled = false;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _bodyRenderer.enabled = true;
    }

    #endregion
}
