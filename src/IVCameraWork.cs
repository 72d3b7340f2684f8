/*
 * Base for shot camera controllers. While enabled it counts landings of the current player's ball.
 * Once a shot has been simulated it starts a per-fixed-step coroutine: the subclass's tracking
 * routine under the Tracking option, otherwise a fixed routine. The fixed routine picks an
 * on-shot, fly or bound view from ball height and ground bounces. Bounce counts reset on player
 * change and view interpolation state resets on ShotDone.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// OnEnable, OnDisable에서 이벤트 등록/삭제
/// <br/>
/// camera 제어;
/// </summary>
[DefaultExecutionOrder(10)]
public abstract class IVCameraWork : MonoBehaviour
{
    [SerializeField]
    protected Camera _shotCam;

    protected Coroutine _cameraWorkCoroutine;

    protected int HitCount { get; set; }
    /// <summary>
    /// Counts only hits whose mask value is below 8.
    /// </summary>
    protected int GroundBoundCount { get; set; }
    /// <summary>
    /// Set only for Tracking shots.
    /// </summary>
    protected float _shotViewThresholdTime;
    protected bool BallStoped { get; set; } = false;
    /// <summary>
    /// Passed by ref to the bound view so that it carries state across ticks. Cleared on ShotDone.
    /// </summary>
    protected float _viewYRange;
    float _onShotViewLerp = 0;

    protected virtual void OnEnable()
    {
        IVGameEvent.AddListener(IVGameEventEnum.ShotSimulated, OnShotSimulated);
        IVGameEvent.AddListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.AddListener(IVGameEventEnum.BallStop, OnBallStop);
    }

    protected virtual void OnDisable()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotSimulated, OnShotSimulated);
        IVGameEvent.RemoveListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.RemoveListener(IVGameEventEnum.BallStop, OnBallStop);
    }

    protected virtual void OnShotSimulated()
    {
        if (IVGameSettingManager.CameraWork == CameraWorkOption.Tracking)
        {
            // The result is apex time plus a third of the time from apex to carry, with a minimum
            // of 1. For example, apex 3 and carry 6 give 4.
            _shotViewThresholdTime = Mathf.Max(IVGameData.SimulationResult.ApexTime + (IVGameData.SimulationResult.CarryTime - IVGameData.SimulationResult.ApexTime) / 3, 1);
            _cameraWorkCoroutine = StartCoroutine(TrackingCameraWorkCoroutine());
        }
        else
        {
            _cameraWorkCoroutine = StartCoroutine(FixedCameraWorkCoroutine(false));
        }
    }

    protected virtual void OnShotDone()
    {
        BallStoped = false;
        _viewYRange = 0;
        _onShotViewLerp = 0;
    }

    protected virtual void OnBallStop()
    {
        BallStoped = true;
        // Unsubscribing here means landings after the stop no longer change the counts.
        IVGameData.CurrentPlayer.ivShot.BallLandedOnTargetEvent.RemoveListener(BallHitEvent);
    }

    protected virtual void OnSetPlayer()
    {
        HitCount = 0;
        GroundBoundCount = 0;
        // Subscribes to the current player's shot; the same handler is removed again on BallStop.
        IVGameData.CurrentPlayer.ivShot.BallLandedOnTargetEvent.AddListener(BallHitEvent);
    }

    private void BallHitEvent(GameObject ball, RaycastHit otherHitResult)
    {
        if (ball != IVGameData.CurrentPlayer.ball)
        {
            return;
        }

        HitCount++;
        // Hits with a mask value below 8 count as ground bounces; all others only raise HitCount.
        if (IVFieldChecker.GetMaskFromRaycastHit(otherHitResult) < 8)
        {
            GroundBoundCount++;
        }
    }

    /// <summary>
    /// viewFlag false starts with the on-shot view, for the fixed camera option; after a cube
    /// switch the fly or bound view follows at once.
    /// </summary>
    protected IEnumerator FixedCameraWorkCoroutine(bool viewFlag = true)
    {
        while (true)
        {
            StaticCameraWork(ref viewFlag, IVGameData.CurrentPlayer.ball.transform.position);

            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }
    }

    protected IEnumerator FixedBoundCameraWorkCoroutine()
    {
        while (true)
        {
            // Uses only the bound view, whatever the ball's height or bounce count.
            IVCameraWorkUtil.CameraBoundView(_shotCam, IVGameData.CurrentPlayer.ball.transform.position, ref _viewYRange);

            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }
    }

    protected void StaticCameraWork(ref bool viewFlag, Vector3 ballPos)
    {

        // The on-shot view holds until the ball rises above the camera. Because the flag is passed
        // by ref, the caller's loop never returns to that view once it switches.
        if (!viewFlag && ballPos.y > _shotCam.transform.position.y)
        {
            viewFlag = true;
        }

        if (!viewFlag)
        {
            IVCameraWorkUtil.CameraOnShotView(_shotCam, ballPos, ref _onShotViewLerp);
        }
        else if (GroundBoundCount > 0)
        {
            IVCameraWorkUtil.CameraBoundView(_shotCam, ballPos, ref _viewYRange);
        }
        else
        {
            IVCameraWorkUtil.CameraFlyView(_shotCam, ballPos);
        }
    }

    protected abstract IEnumerator TrackingCameraWorkCoroutine();
}
