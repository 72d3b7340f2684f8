/*
 * Draws the ball's flight as a line in canvas space whenever camera work is not Tracking, in place
 * of the ball's own trail renderer. On player change it caches the ball, its trail colour and the
 * trail's original time. On Shot it zeroes that time and starts a coroutine that projects a moving
 * window of recent ball positions through the shot camera into a VectorLine each frame. On
 * ShotDone it stops the coroutine, hides the line and restores the time.
 */
using UnityEngine;
using Vectrosity;
using System.Collections;
using System.Collections.Generic;

public class IVBallTrailController : MonoBehaviour
{
    [SerializeField] private Camera _shotCam = null;
    [SerializeField] private IVMainCanvas _mainCanvas = null;

    [Header("Line")]

    [SerializeField] private float _lineWidth;
    [SerializeField] private float _minLineWidth;
    [SerializeField] private Texture2D _lineTexture;
    private Color _lineColor;

    private GameObject _ball = null;
    private TrailRenderer _ballTrailRen = null;
    private VectorLine _vectorLine = null;
    /// <summary>
    /// A value of -1 means the trail's original time has not been captured yet. It is captured from
    /// the first player's ball only.
    /// </summary>
    private float _trailTime = -1.0f;

    private Coroutine _drawTrailCor = null;

    
    private RectTransform _canvasRect;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, DrawTrail);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, HideTrail);
        _canvasRect = _mainCanvas.GetComponent<RectTransform>();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        IVGameEvent.RemoveListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, DrawTrail);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, HideTrail);
    }

    private void OnSetPlayer()
    {
        _ball = IVGameData.CurrentPlayer.ball;
        _ballTrailRen = _ball.GetComponent<TrailRenderer>();
        // The line reuses the trail's start colour.
        _lineColor = _ballTrailRen.startColor;

        if (_trailTime == -1.0f)
        {
            _trailTime = _ballTrailRen.time;
        }
    }

    private void DrawTrail()
    {
        if (IVGameSettingManager.CameraWork == CameraWorkOption.Tracking)
        {
            // Tracking mode keeps the ball's own trail and draws no line.
            _ballTrailRen.time = _trailTime;
            return;
        }

        // A zero time makes the ball's trail renderer show nothing while the line is drawn.
        _ballTrailRen.time = 0.0f;

        if (_vectorLine == null)
        {
            CreateVectorLine();
        }
        _vectorLine.active = true;
        _vectorLine.color = _lineColor;
        // StartCoroutine cannot run on an inactive object, so no line is drawn while this object
        // or its parent is inactive.
        if (gameObject.activeSelf && transform.parent.gameObject.activeSelf)
        {
            _drawTrailCor = StartCoroutine(DrawBallTrail());
        }
    }

    private void HideTrail()
    {
        if (_drawTrailCor != null)
        {
            StopCoroutine(_drawTrailCor);
            _drawTrailCor = null;
        }

        if (_vectorLine != null)
        {
            _vectorLine.active = false;
        }

        // Restores the ball trail's time in every camera mode.
        _ballTrailRen.time = _trailTime;
    }

    private void CreateVectorLine()
    {
        // Created once with no points and reused for later shots.
        _vectorLine = new VectorLine("BallTrail", new List<Vector2>(), _lineTexture, _lineWidth, LineType.Continuous, Joins.None);
        _vectorLine.SetMask(gameObject);
        _vectorLine.color = _lineColor;
        
        _vectorLine.rectTransform.Reset();
        _vectorLine.rectTransform.anchoredPosition = Vector3.zero;
    }

    private IEnumerator DrawBallTrail()
    {
        float startTime = Time.time;
        List<Vector3> ballPositions = new List<Vector3>();
        while (true)
        {

            ballPositions.Add(_ball.transform.position);
            _vectorLine.points2.Clear();

            foreach (var ballPosition in ballPositions)
            {
                // Every stored position is reprojected each frame, so the line follows camera
                // movement.
                Vector3 convertPosition = _shotCam.IVConvertCoord(ballPosition, _canvasRect.rect);

                if (convertPosition.x < 0.0f) continue;
                if (convertPosition.x > _canvasRect.sizeDelta.x) continue;
                if (convertPosition.y < 0.0f) continue;
                if (convertPosition.y > _canvasRect.sizeDelta.y) continue;
                // Points outside the canvas rect, or with a negative z, are left out of the line.
                if (convertPosition.z < 0.0f) continue;

                var linePosition = new Vector2(convertPosition.x, convertPosition.y);
                _vectorLine.points2.Add(linePosition);
                // Width goes from _lineWidth at z 0 to _minLineWidth at z 200 and beyond; z 100
                // gives the midpoint.
                _vectorLine.SetWidth(Mathf.Lerp(_lineWidth, _minLineWidth, Mathf.Clamp01(convertPosition.z / 200.0f)), _vectorLine.points2.Count - 1);
            }
            // After two seconds one position is removed each frame as one is added, so the point
            // count stays at the number reached by then.
            if (Time.time - startTime >= 2.0f && ballPositions.Count > 0)
            {
                ballPositions.RemoveAt(0);
            }

            _vectorLine.Draw();

            yield return null;
        }
    }
}
