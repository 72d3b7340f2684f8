/*
 * Drives one golf ball's visual and audio feedback over a shot. Game events activate the ball only
 * for the current player at shot or replay start, reset its renderers at shot or replay end, and
 * hide it after scene init. Each physics tick samples the field under the ball and decides
 * visibility by a raycast from the shot camera. That result feeds the air trail, a ground line,
 * and the green or bunker rolling trails. Each landing event from the shot component adds a trail
 * point, plays sound and particles, and can stop the ball in water, while a coroutine plays the
 * flight sound until the first landing.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class IVBallController : MonoBehaviour
{
    [Header("Component References")]
    [SerializeField]
    private TrailRenderer _trailRenderer;

    [SerializeField]
    private LineRenderer _lineRenderer;

    [SerializeField]
    private MeshRenderer _shadowRendrer;

    [SerializeField]
    private TrailRenderer _greenRollingTrailRenderer;

    [SerializeField]
    private TrailRenderer _bunkerRollingTrailRenderer;

    private Rigidbody _rb;
    private IVShot _ivShot;

    private List<Vector3> _linePoints = new List<Vector3>();

    private Camera _shotCam;
    private bool _soundEffect = true;
    /// <summary>
    /// Holds the last raycast result and keeps its previous value on ticks where the ray hits
    /// nothing.
    /// </summary>
    private bool _visible = false;

    public bool Visible
    {
        get
        {
            return _visible;
        }
    }

    /// <summary>
    /// Set from outside. While it is true the shadow stays on even when the ball is hidden.
    /// </summary>
    public bool Replay
    {
        get;
        set;
    }

    /// <summary>
    /// Covers every layer except Ignore Raycast, so the visibility ray passes through such
    /// colliders.
    /// </summary>
    int layerMask;
    /// <summary>
    /// Counts landings since the last ShotDone. The flight sound plays only while it is zero.
    /// </summary>
    private int _boundCount;

    private Coroutine _ballFlightSoundCoroutine = null;
    IVBallFieldInfo _fieldInfo;

    public IVBallFieldInfo FieldInfo
    {
        get
        {
            return _fieldInfo;
        }
    }
 
    private void Awake()
    {
        if (!_rb)
        {
            _rb = GetComponent<Rigidbody>();
        }

        if (!_ivShot)
        {
            _ivShot = GetComponent<IVShot>();
        }


        layerMask = ~IVUtil.FindLayerMask("Ignore Raycast");

        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.AddListener(IVGameEventEnum.ReplayStart, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.ReplayDone, OnShotDone);
        IVGameEvent.AddListener(IVGameEventEnum.Mulligan, OnMulligan);

        _ivShot.BallLandedOnTargetEvent.AddListener(BallHitTargetEvent);

    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.RemoveListener(IVGameEventEnum.ReplayStart, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.ReplayDone, OnShotDone);
        IVGameEvent.RemoveListener(IVGameEventEnum.Mulligan, OnMulligan);

        _ivShot.BallLandedOnTargetEvent.RemoveListener(BallHitTargetEvent);
    }

    private void FixedUpdate()
    {

        // Refreshed every tick before the camera check, so FieldInfo stays current even when no
        // shot camera is set.
        IVFieldChecker.CheckBallField(transform.position, out _fieldInfo);

        // 궤적 노출 관련
        if (_shotCam == null)
            return;

        Vector3 camPosition = _shotCam.transform.position;
        Vector3 direction = _rb.position - _shotCam.transform.position;

        RaycastHit hit;
        // The ray runs from the camera toward the ball for up to 3000 units. The ball counts as
        // visible only if the first collider hit is tagged Ball or Leaf, so terrain or objects in
        // between hide it.
        if (Physics.Raycast(camPosition, direction, out hit, 3000.0f, layerMask))
        {
            _visible = hit.transform.gameObject.tag == "Ball" || hit.transform.tag == "Leaf";

        }

        _trailRenderer.emitting = _visible;
        _shadowRendrer.enabled = _visible || Replay;

        if (_visible)
        {
            //라인렌더러 갱신, 
            if (_lineRenderer.enabled)
            {
                // Each visible tick appends the field-check contact point lifted 0.02 units, which
                // draws the ball's ground path just above the surface.
                _linePoints.Add(_fieldInfo.HitResult.point + Vector3.up * 0.02f);
                _lineRenderer.positionCount = _linePoints.Count;
                _lineRenderer.SetPosition(_linePoints.Count - 1, _linePoints[_linePoints.Count - 1]);
            }

            // The ball is treated as rolling when it is under 0.03 units above the surface or over
            // the Hole layer. The air trail then stops on green and apron, and the matching
            // rolling trail takes over.
            if (_fieldInfo.Height < 0.03f || _fieldInfo.HitResult.transform.gameObject.layer == IVUtil.FindLayerIndex("Hole"))
            {
                _greenRollingTrailRenderer.emitting = _fieldInfo.MaskType == IVFieldChecker.MaskType.MT_GREEN;
                _bunkerRollingTrailRenderer.emitting = _fieldInfo.MaskType == IVFieldChecker.MaskType.MT_BUNKER;
                _trailRenderer.emitting = (_fieldInfo.MaskType != IVFieldChecker.MaskType.MT_GREEN) && (_fieldInfo.MaskType != IVFieldChecker.MaskType.MT_APRON);
            }
            else
            {
                _greenRollingTrailRenderer.emitting = false;
                _bunkerRollingTrailRenderer.emitting = false;
            }
        }
    }

    public void SetSoundEffect(bool on)
    {
        _soundEffect = on;
    }

    public void SetCamera(Camera shotCam)
    {
        _shotCam = shotCam;
    }

    public void SetTrailRendererColor(Color color)
    {
        _trailRenderer.material.color = color;
    }

    private void BallHitTargetEvent(GameObject ball, RaycastHit otherHitResult)
    {
        // The event is shared by all balls, so only this ball's landings are handled.
        if (ball != gameObject) return;
        _boundCount++;
        if (_ballFlightSoundCoroutine != null)
        {
            IVSoundManager.StopBallFlight();
            StopCoroutine(_ballFlightSoundCoroutine);
            _ballFlightSoundCoroutine = null;
        }

        // Speed is read at the moment of contact and sizes the bounce particles.
        float speed = _rb.velocity.magnitude;
        IVFieldChecker.MaskType type = (IVFieldChecker.MaskType)IVFieldChecker.GetMaskFromRaycastHit(otherHitResult);
        if (_trailRenderer.enabled)
        {
            // Adds a point at the contact lifted by one ball radius, so the trail bends down to
            // the landing spot instead of cutting across it.
            Vector3 pos = otherHitResult.point + Vector3.up * IVGlobalConstants.IV_BALL_RADIUS;
            _trailRenderer.AddPosition(pos);
        }

        if (_soundEffect)
        {
            IVSoundManager.PlayCollisionSound((int)type, ball, _shotCam);
        }

        if (_visible)
        {
            SingletonMonoBehaviour<IVParticleSystemManager>.Instance.PlayBoundParticleEffect((IVBallPhysics.MaskType)type, otherHitResult.point, speed);
        }

        // A landing on the Onemesh layer ends the ground line for the rest of the shot.
        if (otherHitResult.transform.gameObject.layer == IVUtil.FindLayerIndex("Onemesh"))
        {
            _lineRenderer.enabled = false;
        }

        switch (type)
        {
            case IVFieldChecker.MaskType.MT_GREEN:
            case IVFieldChecker.MaskType.MT_APRON:
                _trailRenderer.enabled = false;
                break;
            // Water ends the shot at once: the ball is stopped and its object deactivated until a
            // Mulligan or the next shot activates it again.
            case IVFieldChecker.MaskType.MT_WATER:
                _ivShot.StopBall();
                _trailRenderer.enabled = false;
                gameObject.SetActive(false);
                break;
        }
    }
    private void OnInitializedScene()
    {
        // Deactivation waits one frame, while the layer change applies immediately.
        IVHelper.Instance.WaitFrameAct(1, () => gameObject.SetActive(false));
        gameObject.layer = IVUtil.FindLayerIndex("Ball");
    }

    private void OnShot()
    {
        // Also runs on ReplayStart. Every other ball is deactivated, so only the current player's
        // ball is shown.
        gameObject.SetActive((IVGameData.CurrentPlayer.ball == gameObject));

        if (IVGameData.CurrentPlayer.ball != gameObject) return;

        // Putts get no air trail or ground line, only the rolling trails.
        _trailRenderer.enabled = !IVGameData.ShotData.IsPutt;
        _lineRenderer.enabled = !IVGameData.ShotData.IsPutt;
        _greenRollingTrailRenderer.enabled = true;
        _bunkerRollingTrailRenderer.enabled = true;

        _ballFlightSoundCoroutine = StartCoroutine(PlayBallFlightSound());
    }


    /// <summary>
    /// Also runs on ReplayDone.
    /// </summary>
    private void OnShotDone()
    {
        if (IVGameData.CurrentPlayer.ball != gameObject) return;

        ResetRenderers();
        _boundCount = 0;
    }

    private void OnMulligan()
    {
        gameObject.SetActive(true);
    }

    private void ResetRenderers()
    {
        _trailRenderer.enabled = false;
        _trailRenderer.Clear();

        _lineRenderer.enabled = false;
        _linePoints.Clear();
        _lineRenderer.positionCount = 0;
        // Pushes the now empty list so that no earlier points remain in the renderer.
        _lineRenderer.SetPositions(_linePoints.ToArray());

        _greenRollingTrailRenderer.enabled = false;
        _greenRollingTrailRenderer.Clear();

        _bunkerRollingTrailRenderer.enabled = false;
        _bunkerRollingTrailRenderer.Clear();
    }

    /// <summary>
    /// Loops until stopped by the first landing. Each frame it plays the flight sound while the
    /// ball moves at 10 or more, has not landed yet, and was launched at 25 or more.
    /// </summary>
    public IEnumerator PlayBallFlightSound()
    {
        float launchSpeed = IVGameData.ShotData.Speed;
        while (true)
        {
            if (_rb.velocity.magnitude >= 10.0f && _boundCount < 1 && launchSpeed >= 25.0f)
            {
                if (_shotCam == null)
                {
                    // Waits for a camera without playing any sound.
                    yield return null;
                    continue;
                }
                Vector3 camPosition = _shotCam.transform.position;
                float distance = Vector3.Distance(transform.position, camPosition);
                // Volume is 1 minus distance/180, clamped to 0.05..0.075, so it only varies
                // between about 166.5 and 171 units. At 100 units the raw value is 0.444, clamped
                // to 0.075; at 170 units it is about 0.056.
                IVSoundManager.PlayBallFlight(Mathf.Clamp(1.0f - distance / 180.0f, 0.05f, 0.075f));
            }

            yield return null;
        }
    }
}
