/*
 * Follows one shot frame by frame as a coroutine, recording ball positions and distances until the
 * ball stops, 20 seconds pass, or the ball falls 100 units below its start. Once the ball has
 * stopped, it may move the stop position. A ball in a hazard, or out of bounds after passing
 * through a hazard, is walked from its first hazard point toward the nearest escape pole until it
 * reaches playable ground. A ball whose mask is at or beyond MT_OB but is not flagged OB is walked
 * toward the nearest map center point. State inherited from the base checker (result, player, apex
 * and carry flags) is reset at the start of each run, and the landing listener is removed before
 * ShotDone is raised two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class IVShotCheckerGM : IVShotChecker
{
#region SerializeField

    [SerializeField
    ] private IVHoleAssetController _holeAssetController;
#endregion
    /// <summary>
    /// Stays true when the ball leaves a hazard into OB, so an OB finish after a hazard is handled
    /// as a hazard.
    /// </summary>
    private bool _isHazard;
    /// <summary>
    /// Vector3.zero means no hazard point has been recorded yet for this shot.
    /// </summary>
    private Vector3 _hazardPos;

    public override IEnumerator CheckShotDone(IVPlayerInfoSO player, Vector3 ballStartPoisition, Vector3 targetPosition)
    {
        _shotResult.BallPostions.Clear();
        _player = player;
        _ball = player.ball;
        _ivShot = player.ivShot;
        _rigidbody = _ivShot.GetComponent<Rigidbody>();

        _shotResult.StartPosition = ballStartPoisition;
        _shotResult.TargetPosition = targetPosition;
        // Paired with the RemoveListener just before the final wait, so each run attaches the
        // handler once.
        _ivShot.BallLandedOnTargetEvent.AddListener(BallHitTargetEvent);
        // Skips one physics step before the first sample is taken.
        yield return IVYieldInstructionCache.WaitForFixedUpdate;

        float d = 0;
        float accumulatedTime = 0;

        _minBallPositionY = _ivShot.transform.position.y;
        _boundCount = 0;

        _apexTriggerOnceCheck = true;
        _carryTriggerOnceCheck = true;

        _isHazard = false;
        _hazardPos = Vector3.zero;


        while (true)
        {
            _shotResult.BallPostions.Add(_ball.transform.position);

            d = Vector3.Distance(ballStartPoisition, player.ball.transform.position);
            _shotResult.DistanceToHole = Vector3.Distance(IVGameData.HolecupPosition, player.ball.transform.position);
            _shotResult.TotalDistance = Mathf.Abs(d);

            if (player.BallFieldInfo.IsHazard)
            {
                _isHazard = true;
                // Keeps only the first hazard point, which the relocation below starts from.
                if (_hazardPos == Vector3.zero)
                {
                    _hazardPos = _ball.transform.position;
                }
            }
            else if (!player.BallFieldInfo.IsOB)
            {
                _isHazard = false;
            }

            // Putts never track apex or carry, so run distance is also left untouched for them.
            if (!IsPutt)
            {
                //비행상태 체크
                CalculateApex(ballStartPoisition, accumulatedTime);
                CalculateCarry(ballStartPoisition, accumulatedTime);
            }

            accumulatedTime += Time.fixedDeltaTime;

            // At a fixed step of 0.02 s, the 20 s limit allows about 1000 samples.
            if (_ivShot.HasBallStopped() ||
                accumulatedTime > 20f ||
                player.ball.transform.position.y - ballStartPoisition.y < -100f)
            {
                if (!IsPutt)
                {
                    // For example, a total of 230 with a carry of 200 gives a run of 30.
                    _shotResult.RunDistance = _shotResult.TotalDistance - _shotResult.CarryDistance;
                }

                _shotResult.StopPosition = player.ball.transform.position;
                _shotResult.DistanceToHole = _shotResult.GetDistanceToHole(IVGameData.HolecupPosition);
                _ivShot.StopBall();
                IVGameEvent.RaiseEvent(IVGameEventEnum.BallStop);
                break;
            }

            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }

        if (player.BallFieldInfo.IsHazard || (player.BallFieldInfo.IsOB && _isHazard))
        {
            Vector3 curPos = _hazardPos;
            var escapePosition = GetNearstEscapePosition(curPos);
            // The direction is flattened to XZ, so the search moves horizontally while height
            // comes from the field lookup.
            var direction = new Vector3(escapePosition.x - curPos.x, 0, escapePosition.z - curPos.z).normalized;
            int cmask;
            // Steps one unit at a time for up to 100 units; if no valid spot is found,
            // StopPosition keeps the actual stop point but the Hazard event is still raised.
            for (int i = 0; i < 100; i++)
            {
                escapePosition += direction;
                // The callback puts the probe on the ground plus one ball radius.
                cmask = IVFieldChecker.GetFieldMask(escapePosition, height => escapePosition.y = height + IVGlobalConstants.IV_BALL_RADIUS);
                // The position is accepted only if it is outside OB and hazard and its mask is in
                // the range 0 to 6.
                if (!IVFieldChecker.IsOB(escapePosition) && !IVFieldChecker.IsHazard(escapePosition) && cmask >= 0 && cmask <= 6)
                {
                    _shotResult.StopPosition = escapePosition;
                    break;
                }
            }

            IVGameEvent.RaiseEvent(IVGameEventEnum.Hazard);
        }
        else if (player.BallFieldInfo.IsOB)
        {
            IVGameEvent.RaiseEvent(IVGameEventEnum.OB);
        }
        else if (player.BallFieldInfo.MaskType >= IVFieldChecker.MaskType.MT_OB)
        {
            float mind = 99999;
            float d2;
            var index = 0;
            Vector2 p = IVUtil.ConvertVectorXZ(player.stopBallPos);
            var center = (IVGameData.TargetPosition + player.stopBallPos) / 2;
            var start = (IVGameData.BallStartPosition + player.stopBallPos) / 2;
            // This weights the stop point double: (target + 2·stop + start) / 4. For target
            // (0,0,200), stop (40,0,100) and start (0,0,0) the result is (20,0,100).
            var forCenter = (center + start) / 2;

            // Linear search for the map center point nearest the weighted point in XZ; on ties the
            // earlier point is kept.
            for (var i = 0; i < _holeAssetController.MapcenterPoints.Length; i++)
            {
                d2 = Vector2.Distance(_holeAssetController.MapcenterPoints[i], IVUtil.ConvertVectorXZ(forCenter));
                if (mind > d2)
                {
                    mind = d2;
                    index = i;
                }
            }

            //OB면 Ob가 끝날때까지 이동
            var dir = (_holeAssetController.MapcenterPoints[index] - p).normalized;
            Vector3 pos;
            // Steps 2 units at a time for up to 100 steps (200 units), and stops at the first
            // position whose mask is below MT_OB.
            for (int i = 0; i < 100; i++)
            {
                p.x += dir.x * 2;
                p.y += dir.y * 2;

                pos = new Vector3(p.x, IVGlobalConstants.RayHeight, p.y);
                if (IVFieldChecker.GetFieldMask(pos, height => pos.y = height + IVGlobalConstants.IV_BALL_RADIUS) < (int)IVFieldChecker.MaskType.MT_OB)
                {
                    _shotResult.StopPosition = pos;
                    IVGameEvent.RaiseEvent(IVGameEventEnum.MoveStopBall);
                    break;
                }
            }
        }

        _ivShot.BallLandedOnTargetEvent.RemoveListener(BallHitTargetEvent);

        // The 2 second pause comes after the stop position is final and before ShotDone is raised.
        yield return IVYieldInstructionCache.WaitForSeconds(2f);
        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotDone);
    }

    protected void CheckHazard(IVFieldChecker.MaskType currentMaskType)
    {
    }

    /// <summary>
    /// Returns the escape pole nearest in XZ, keeping the earlier pole on ties, or the input
    /// position unchanged when no poles are configured.
    /// </summary>
    protected Vector3 GetNearstEscapePosition(Vector3 position)
    {
        if (_holeAssetController.HazardEscape == null || _holeAssetController.HazardEscape.Length == 0)
        {
            Debug.LogError("Hazard Escape Poles are not Exist");
            return position;
        }

        var distance = IVUtil.DistanceXZ(position, _holeAssetController.HazardEscape[0].transform.position);
        var result = _holeAssetController.HazardEscape[0].transform.position;
        for (int i = 1; i < _holeAssetController.HazardEscape.Length; i++)
        {
            var newDis = IVUtil.DistanceXZ(position, _holeAssetController.HazardEscape[i].transform.position);
            if (distance > newDis)
            {
                distance = newDis;
                result = _holeAssetController.HazardEscape[i].transform.position;
            }
        }


        return result;
    }
}
