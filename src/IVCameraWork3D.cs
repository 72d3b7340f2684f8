using System.Collections;
using UnityEngine;

/// <summary>
/// 카메라 연출 3D 베이스 클래스 입니다.
/// </summary>
public abstract class IVCameraWork3D : IVCameraWork
{
    /// <summary>
    /// 샷 당시 카메라의 위치입니다.
    /// </summary>
    protected Vector3 _startCamPos;
    /// <summary>
    /// 샷 당시 공의 위치입니다.
    /// </summary>
    protected Vector3 _startBallPos;
    /// <summary>
    /// 이전 카메라 포지션입니다.
    /// </summary>
    protected Vector3 _prevMoveCamPos;
    /// <summary>
    /// 이전 프레임의 카메라 포지션입니다.
    /// </summary>
    protected Vector3 _prevCamPos;
    /// <summary>
    /// 현재 카메라 이동 딜레이 입니다.
    /// </summary>
    protected float _dynamicAccel;
    /// <summary>
    /// FlightMove일 때 사용하는 다이나믹 카메라 높이입니다.
    /// </summary>
    protected float _dynamicFlightHeight;
    /// <summary>
    /// FlightMove일 때 사용하는 다이나믹 카메라 거리입니다.
    /// </summary>
    protected float _dynamicFlightDist;
    /// <summary>
    /// 해저드나 OB일 때 카메라의 회전 방향을 환경 1일 때와 같이 하기 위해 쓰는 값입니다.
    /// </summary>
    protected bool _showCamDir;
    /// <summary>
    /// OB 필드에서 그린에 관련된 카메라 연출이 필요할 때를 나타냅니다.
    /// </summary>
    protected bool _greenFlag;
    /// <summary>
    /// 카메라 무버의 상태 값입니다.
    /// </summary>
    protected CameraWorkMoveState _moveState;
    /// <summary>
    /// 비행 view 타입입니다.
    /// </summary>
    protected CameraFlightMoveType _flightMoveType;
    /// <summary>
    /// 샷 방향 카메라의 연출 형태입니다.
    /// </summary>
    protected enum CameraWorkMoveState
    {
        /// <summary>
        /// 상태 없음
        /// </summary>
        NONE,
        /// <summary>
        /// OB, 해저드
        /// </summary>
        OB,
        /// <summary>
        /// 퍼팅 혹은 근거리 샷
        /// </summary>
        FLIGHT_SHORT,
        /// <summary>
        /// 비행 중
        /// </summary>
        FLIGHT_FLY,
        /// <summary>
        /// 필드에 한 번 Bound했을 때
        /// </summary>
        FLIGHT_BOUND,
        /// <summary>
        /// 그린에 착지할 때
        /// </summary>
        FLIGHT_GREEN,
        /// <summary>
        /// 바운드하며 굴러갈 때
        /// </summary>
        ROLL,
        /// <summary>
        /// 공이 멈출 때
        /// </summary>
        BALL_STOP
    }

    /// <summary>
    /// 비행 view 타입입니다. 해당 타입은 deprecated로 되있지만, 나중에 새로운 타입 추가시 다시 사용할 수 있습니다.
    /// </summary>
    public enum CameraFlightMoveType
    {
        /// <summary>
        /// Random.Range(0, 2) in SetFlightViewType only ever yields the first two members, so the
        /// enum order matters: TOP_BACK_MOVE must stay 0 and MIDDLE_BACK_MOVE 1.
        /// </summary>
        TOP_BACK_MOVE,
        MIDDLE_BACK_MOVE,
        GROUND_TELEPORT_MOVE,
        SKY_TELEPORT_MOVE,
    }

    /// <summary>
    /// 카메라와 땅 사이의 최소 높이입니다.
    /// </summary>
    protected float CameraMinHeight => 1.7f;

    /// <summary>
    /// 카메라의 최대 Near 값입니다.
    /// </summary>
    protected float CameraMaxNear => 0.3f;

    /// <summary>
    /// 카메라의 Roll 최대 거리입니다.
    /// </summary>
    protected float CameraRollDistanceXZ => 4f;

    /// <summary>
    /// 그린에 공이 있는지 여부를 반환합니다.
    /// </summary>
    protected bool IsOnGreen => IVUtil.CheckOnGreen(IVGameData.CurrentPlayer.BallFieldInfo.MaskType);

    /// <summary>
    /// 공의 필드에 닿는 y 좌표부터 공의 y 좌표 까지의 높이를 반환합니다.
    /// </summary>
    protected float BallHeight => BallPos.y - BallBottomHeight;

    /// <summary>
    /// 공의 HitResult의 Point.y 입니다. 일반 샷 에서는 필드 높이, 바운드한 공에서는 변경됩니다.
    /// </summary>
    protected float BallBottomHeight => IVGameData.CurrentPlayer.BallFieldInfo.HitResult.point.y;

    /// <summary>
    /// 카메라의 상대 좌표입니다.
    /// </summary>
    protected Vector3 ShotCamPos => _shotCam.transform.position;
    /// <summary>
    /// 공의 상대 좌표입니다.
    /// </summary>
    protected Vector3 BallPos => IVGameData.CurrentPlayer.ball.transform.position;
    /// <summary>
    /// 홀컵의 상대 좌표입니다.
    /// </summary>
    protected Vector3 HolePos => IVGameData.HolecupPosition;
    /// <summary>
    /// 카메라 거리와 공의 거리의 x, z 평면 거리입니다.
    /// </summary>
    protected float CamBallDistanceXZ => IVUtil.DistanceXZ(ShotCamPos, BallPos);

    protected virtual void Awake()
    {
        // Starts with no move state so DynamicCameraWork has nothing to act on until a shot
        // coroutine sets one.
        _moveState = CameraWorkMoveState.NONE;
    }

    /// <summary>
    /// 공이 멈출 때의 콜백입니다.
    /// </summary>
    protected override void OnBallStop()
    {
        base.OnBallStop();
        // After two seconds every coroutine on this component is stopped, including this wait
        // itself and any camera work still running, and the handle is cleared so a new shot starts
        // fresh.
        StartCoroutine(SingletonMonoBehaviour<IVHelper>.Instance.WaitTimeActCor(2.0f, () =>
        {
            StopAllCoroutines();
            _cameraWorkCoroutine = null;
        }));
    }

    /// <summary>
    /// 트래킹 카메라 워크 코루틴입니다.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator TrackingCameraWorkCoroutine()
    {
        if (IVGameData.CurrentPlayer.isPutt == true)
        {
            // Putts use distance as the threshold, capped at 5; for example a 6 m putt gives 3, a
            // 14 m putt gives 5.
            _shotViewThresholdTime = Mathf.Min(5, IVGameData.SimulationResult.TotalDistance * 0.5f);
            yield return StartCoroutine(PuttingCameraWorkCoroutine());
        }
        else
        {
            // Flight view holds for 65% of carry time; SetFlightViewType may overwrite this with
            // 55% or 50%.
            _shotViewThresholdTime = IVGameData.SimulationResult.CarryTime * 0.65f;
            yield return StartCoroutine(FlightCameraWorkCoroutine());
        }
    }

    /// <summary>
    /// FlightCameraWork입니다.
    /// </summary>
    /// <returns></returns>
    protected IEnumerator FlightCameraWorkCoroutine()
    {
        // Must run before any start positions are read, since it records the shot-time camera and
        // ball positions used below.
        SetupCameraWork();

        Vector3 simCarryPos = IVGameData.SimulationResult.CarryPosition;
        Vector3 simStopPos = IVGameData.SimulationResult.StopPosition;
        Vector3 simApexPos = IVGameData.SimulationResult.ApexPosition;

        // 캐리 거리 (시뮬레이션 값)
        var simCarryDist = Vector3.Distance(_startBallPos, simCarryPos);

        // 정점 높이 (시뮬레이션 값)
        float apexFieldHeight;
        IVUtil.GetFieldHeight(simApexPos, out apexFieldHeight);
        var simApexHeight = simApexPos.y - apexFieldHeight;

        float shotTime = Time.time;  // 샷을 한 시간
        float timeSinceShot = 0f;    // 샷을 하고 나서 지난 시간

        // Shot float
        float obDelta = 0.5f;

        // 해저드나 OB 등에 빠진 것이면 true
        bool isOutBall = IsOutBall(simStopPos, simCarryPos);

        // 그린 공일 경우, 해저드 / OB 제외
        var isGreenBall = IsGreenBall(simStopPos) && isOutBall == false && Vector3.Distance(simStopPos, HolePos) < 8 && IVUtil.DistanceXZ(_startBallPos, simCarryPos) > 60 && Random.Range(0, 2) == 0;

        // 뷰 전환 했는지
        bool viewFlag = false;

        // 카메라가 움직이기 시작했는지
        bool moveFlag = false;

        // FlightViewType 리셋
        SetFlightViewType(simApexHeight, simCarryDist, isGreenBall, isOutBall);

        // 아직 나오지 않은 경우 보여줄 때까지 기다림
        if (_shotCam.WorldToViewportPoint(BallPos) == Vector3.zero)
        {
            // Waits a single fixed step only; the loop does not re-check whether the ball has
            // become visible.
            yield return null;
        }

        // 그린 공이면 뷰 유지 시간 변경
        if (isGreenBall)
        {
            // Restores the 65% threshold because SetFlightViewType just lowered it for the chosen
            // view type.
            _shotViewThresholdTime = IVGameData.SimulationResult.CarryTime * 0.65f;
        }

        while (true)
        {
            // Elapsed time is measured from the coroutine start, not from the physical impact.
            timeSinceShot = Time.time - shotTime;

            // 그린 공이면 움직일 때 스톱한 지점을 구해 결정
            CheckShotMoveFlag(ref moveFlag, timeSinceShot, simApexHeight);

            if (moveFlag == true)
            {
                if (isGreenBall == true)
                {
                    // 그린 공이 그린 옆에 떨어지는 거리 예외 상황
                    if (_moveState == CameraWorkMoveState.FLIGHT_SHORT)
                    {
                        float actualCarryDist = IVUtil.DistanceXZ(_startBallPos, BallPos);

                        var realStopPos = IVUtil.DistanceXZ(_startBallPos, simStopPos);
                        // A short-shot state means the ball stayed low; if it has already covered
                        // more than 40% of the predicted stop distance, it is treated as an
                        // ordinary shot, for example beyond 40 m of a 100 m stop.
                        if (actualCarryDist > realStopPos * 0.4f)
                        {
                            // 그린 공아님!!!
                            isGreenBall = false;
                            // Re-runs the same frame through the non-green branches without
                            // yielding.
                            continue;
                        }
                    }

                    if (timeSinceShot < _shotViewThresholdTime)
                    {
                        // Before the threshold the green ball keeps the static view, because NONE
                        // makes DynamicCameraWork leave the camera where it is.
                        _moveState = CameraWorkMoveState.NONE;
                    }
                    else if (_moveState != CameraWorkMoveState.FLIGHT_GREEN)
                    {
                        // Teleports only once; FLIGHT_GREEN blocks a second jump on later frames.
                        TeleportCameraShotHole(simCarryPos);
                        viewFlag = true;
                        _moveState = CameraWorkMoveState.FLIGHT_GREEN;
                    }
                }
                // Moving Area Check
                else if (_moveState == CameraWorkMoveState.OB || ((IVGameData.CurrentPlayer.BallFieldInfo.IsOB == true || IVGameData.CurrentPlayer.BallFieldInfo.IsHazard == true) && (BallStoped || isOutBall)))
                {
                    // OB 공이면, 혹은 날아가다가 OB에 들었으면
                    _moveState = CameraWorkMoveState.OB;
                }
                else if (BallStoped)
                {
                    _moveState = CameraWorkMoveState.BALL_STOP;
                }
                else if (IsRolling())
                {
                    _moveState = CameraWorkMoveState.ROLL;
                }
                else if (GroundBoundCount > 0)
                {
                    _moveState = CameraWorkMoveState.FLIGHT_BOUND;
                }
                else if (_moveState != CameraWorkMoveState.FLIGHT_SHORT && BallPos.y > ShotCamPos.y)
                {
                    _moveState = CameraWorkMoveState.FLIGHT_FLY;
                }

                // Runs every frame after movement starts, so state changes take effect in the same
                // step.
                DynamicCameraWork(ref obDelta);
            }

            StaticCameraWork(ref viewFlag, BallPos);
            SetCameraNear();

            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }
    }

    /// <summary>
    /// 퍼팅 방식 카메라 워크 코루틴입니다.
    /// </summary>
    /// <returns></returns>
    protected IEnumerator PuttingCameraWorkCoroutine()
    {
        SetupCameraWork();

        // High value used as the move delay for the smooth camera movement on putts.
        _dynamicAccel = 130f;

        float startTime = Time.time; // 샷 한 시간
        float obDelta = 0.5f;        // 카메라 딜레이

        bool moveFlag = false;   // 카메라가 움직이기 시작했는지
        bool defineFlag = false; // 홀 확인했는지

        bool holeView = false;          // 홀 근처에서 연출할건지?
        var ballRollDirs = Vector3.zero;
        var prevBallPos = BallPos;

        while (true)
        {
            float rollTime = Time.time - startTime;

            // The camera stays still until the ball is more than 8 m from it in XZ, which is the
            // roll distance plus 4.
            CheckPuttMoveFlag(ref moveFlag);

            if (moveFlag == true)
            {
                // The hole prediction is made only once, on the first frame the camera starts to
                // move, using the direction gathered before that.
                if (defineFlag == false)
                {
                    Vector3 simulateBallPos;

                    // 홀 확인
                    holeView = DefinePuttHoleMove(ballRollDirs, rollTime, out simulateBallPos);

                    if (holeView == true)
                    {
                        TeleportCameraPuttHole(simulateBallPos);
                    }

                    // 홀 확인 완료
                    defineFlag = true;
                }

                // Moving Area Check
                if (holeView == true)
                {
                    // With the hole view chosen the camera has already been teleported and is then
                    // held still.
                    _moveState = CameraWorkMoveState.NONE;
                }
                else if (IsOnGreen == false || IsBallThroughFlag(prevBallPos))
                {
                    _moveState = CameraWorkMoveState.OB;
                }
                else
                {
                    _moveState = CameraWorkMoveState.ROLL;
                }

                DynamicCameraWork(ref obDelta);
            }
            else
            {
                // Sums unit steps while the camera is still, giving a mean roll direction that is
                // normalised later; a frame with no movement adds zero.
                ballRollDirs += (BallPos - prevBallPos).normalized;
            }

            IVCameraWorkUtil.CameraBoundView(_shotCam, BallPos, ref _viewYRange);
            SetCameraNear();

            // 이전 위치 갱신
            prevBallPos = BallPos;
            // Must be updated after DynamicCameraWork so IsBallThroughFlag compares against last
            // frame's camera.
            _prevCamPos = ShotCamPos;

            // 딜레이
            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }
    }

    /// <summary>
    /// CameraWork를 세팅합니다.
    /// </summary>
    protected void SetupCameraWork()
    {
        // Reseeds from the clock so the view type and green-ball coin flips differ between shots.
        Random.InitState((int)System.DateTime.Now.Ticks);
        _moveState = CameraWorkMoveState.NONE;

        _startCamPos = ShotCamPos;
        _startBallPos = BallPos;
        _prevMoveCamPos = ShotCamPos;
        _prevCamPos = ShotCamPos;

        _showCamDir = false;
        _greenFlag = false;
    }

    /// <summary>
    /// 공이 필드 밖에 안착했는지 확인합니다.
    /// </summary>
    /// <param name="simPos"></param>
    /// <param name="carryPos"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    protected bool IsOutBall(Vector3 simPos, Vector3 carryPos, float range = 1.0f)
    {
        // Reports out of bounds if any sample point around the stop position is OB, or if the
        // carry point is a hazard.
        Vector3[] rangeVec = IVUtil.GetRangeVector(simPos, range);

        // OB 안에 공이 있으면
        bool isOBFlag = false;
        for (int i = 0; i < rangeVec.Length; i++)
        {
            isOBFlag |= IVFieldChecker.IsOB(rangeVec[i]);
        }

        return isOBFlag || IVFieldChecker.IsHazard(carryPos);
    }

    /// <summary>
    /// 공이 그린에 착지했는지 확인합니다.
    /// </summary>
    /// <param name="simPos"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    protected bool IsGreenBall(Vector3 simPos, float range = 1.0f)
    {
        // 공의 착지 위치에서 Range 내에 모든 점이 그린일 때 그린 샷으로 판단
        Vector3[] rangeVec = IVUtil.GetRangeVector(simPos, range);
        // Starts true and ANDs in every sample, so a single non-green point rejects the shot; an
        // empty sample array counts as green.
        bool isGreenFlag = true;
        for (int i = 0; i < rangeVec.Length; i++)
        {
            IVFieldChecker.MaskType mask = (IVFieldChecker.MaskType)IVFieldChecker.GetFieldMask(rangeVec[i]);
            isGreenFlag &= IVUtil.CheckOnGreen(mask);
        }

        return isGreenFlag;
    }

    /// <summary>
    /// 뷰 타입을 결정합니다.
    /// </summary>
    /// <param name="simApexHeight"></param>
    /// <param name="simFlightDist"></param>
    /// <param name="isGreenBall"></param>
    /// <param name="isOutBall"></param>
    protected void SetFlightViewType(float simApexHeight, float simFlightDist, bool isGreenBall, bool isOutBall)
    {
        int newViewTypeVal = Random.Range(0, 2);
        _flightMoveType = (CameraFlightMoveType)newViewTypeVal;

        // 뷰 타입 뒤집기
        switch (_flightMoveType)
        {
            case CameraFlightMoveType.MIDDLE_BACK_MOVE:
                // Flips back to the top view for carries under 60 m.
                if (simFlightDist < 60)
                {
                    _flightMoveType = CameraFlightMoveType.TOP_BACK_MOVE;
                }
                break;
            case CameraFlightMoveType.GROUND_TELEPORT_MOVE:
                if (simFlightDist < 80 || isGreenBall)
                {
                    _flightMoveType = CameraFlightMoveType.TOP_BACK_MOVE;
                }
                break;
            case CameraFlightMoveType.SKY_TELEPORT_MOVE:
                if (simApexHeight < 20 || isGreenBall)
                {
                    _flightMoveType = CameraFlightMoveType.TOP_BACK_MOVE;
                }
                break;
            case CameraFlightMoveType.TOP_BACK_MOVE:
                break;
            default:
                Debug.LogError($"Error FlightType({_flightMoveType})");
                _flightMoveType = CameraFlightMoveType.TOP_BACK_MOVE;
                break;
        }

        // OB 던졌으면!!
        if (isOutBall)
        {
            // Out-of-bounds shots always use the middle view, overriding the random pick.
            _flightMoveType = CameraFlightMoveType.MIDDLE_BACK_MOVE;
        }

        switch (_flightMoveType)
        {
            case CameraFlightMoveType.TOP_BACK_MOVE:
                _dynamicAccel = 10f;
                // Replaces the threshold set by the tracking coroutine; the flight coroutine
                // restores 65% for green balls.
                _shotViewThresholdTime = IVGameData.SimulationResult.CarryTime * 0.55f;
                break;
            case CameraFlightMoveType.MIDDLE_BACK_MOVE:
                _dynamicAccel = 50f;
                _shotViewThresholdTime = IVGameData.SimulationResult.CarryTime * 0.5f;
                break;
            case CameraFlightMoveType.GROUND_TELEPORT_MOVE:
                _dynamicAccel = 50f;
                break;
            case CameraFlightMoveType.SKY_TELEPORT_MOVE:
                _dynamicAccel = 50f;
                break;
        }
    }

    /// <summary>
    /// 카메라 이동 필요 상태 확인
    /// </summary>
    /// <param name="moveFlag"></param>
    /// <param name="timeSinceShot"></param>
    /// <param name="simApexHeight"></param>
    protected void CheckShotMoveFlag(ref bool moveFlag, float timeSinceShot, float simApexHeight)
    {
        if (moveFlag == true)
        {
            return;
        }

        float camFieldHeight = IVUtil.GetFieldHeight(ShotCamPos);

        // 샷 시점 이후 임계값 넘으면 moveFlag 활성화
        if (timeSinceShot >= _shotViewThresholdTime)
        {
            // The short-shot test runs only before the threshold time, and both paths set the flag
            // once and never clear it.
            moveFlag = true;
        }
        // 근거리 샷 조건 충족 했을 때
        else if (BallHeight < camFieldHeight * 0.8f &&
        CamBallDistanceXZ > 12f &&
        simApexHeight < ShotCamPos.y)
        {
            moveFlag = true;
            _moveState = CameraWorkMoveState.FLIGHT_SHORT;
            _dynamicAccel = 140f;
        }
    }

    /// <summary>
    /// 퍼팅 시 카메라 이동 필요 상태 확인
    /// </summary>
    protected void CheckPuttMoveFlag(ref bool moveFlag)
    {
        if (moveFlag == true)
        {
            return;
        }

        // 카메라 이동하기
        if (CamBallDistanceXZ > CameraRollDistanceXZ + 4f)
        {
            moveFlag = true;
        }
    }

    /// <summary>
    /// 결과 공 포지션을 예상하여 홀을 지나가는지 matching 확인합니다.
    /// </summary>
    /// <param name="rollDir"></param>
    /// <param name="rollTime"></param>
    /// <param name="simPos"></param>
    protected bool DefinePuttHoleMove(Vector3 rollDir, float rollTime, out Vector3 simPos)
    {
        bool holeView = false;

        // 공 시작 위치 기준으로 카메라 측면 정하기 
        rollDir.Normalize();

        float rollDistance = IVUtil.DistanceXZ(_startBallPos, BallPos);

        // 정의한 뷰 타임에서 남은 시간 확인
        float remainingViewTime = _shotViewThresholdTime - rollTime + 1;

        simPos = BallPos;

        if (remainingViewTime > 0)
        {
            // 공 속도 예상치
            float ballSpeedEx = rollDistance / rollTime * remainingViewTime;

            // 예상 공 위치 정의
            simPos += rollDir * ballSpeedEx;
        }

        // 이 코드의 출력 결과를 반환, 공이 홀 근처를 지나가면 됨
        var rangeVec = IVUtil.GetRangeVector(simPos, 1);

        for (int i = 0; i < rangeVec.Length; i++)
        {
            holeView |= IVUtil.DistanceXZ(rangeVec[i], HolePos) < 2f;
        }

        holeView |= IVUtil.DistanceXZ(simPos, HolePos) < 2f;

        // Predicted points within 5 m of the start are ignored so very short putts do not trigger
        // the hole view.
        return holeView && IVUtil.DistanceXZ(simPos, _startBallPos) > 5f;
    }

    /// <summary>
    /// 카메라 이동 방식에 따라 다이나믹 카메라 워크를 합니다.
    /// </summary>
    protected void DynamicCameraWork(ref float obDelta)
    {
        Vector3 moveCam = ShotCamPos;

        switch (_moveState)
        {
            case CameraWorkMoveState.FLIGHT_FLY:
                moveCam = GetCameraMoveFly();
                break;
            case CameraWorkMoveState.FLIGHT_SHORT:
            case CameraWorkMoveState.FLIGHT_BOUND:
            case CameraWorkMoveState.ROLL:
                moveCam = GetCameraMoveRoll();
                if (CamBallDistanceXZ < 9)
                {
                    // Close to the ball the delay rises toward 130, slowing the follow; farther
                    // away it falls toward 130.
                    DecelerateDynamic(130f, 0.1f);
                }
                else
                {
                    AccelerateDynamic(130f, 0.1f);
                }
                break;
            case CameraWorkMoveState.FLIGHT_GREEN:
                // The green follow is slower for longer threshold times, for example 3 s gives
                // 210.
                _dynamicAccel = 70f * _shotViewThresholdTime;
                moveCam = GetCameraMoveHole();
                break;
            case CameraWorkMoveState.BALL_STOP:
                moveCam = GetCameraMoveStop();
                if (CamBallDistanceXZ < 5)
                {
                    DecelerateDynamic(2000f, 1f);
                }
                break;
            case CameraWorkMoveState.OB:
                moveCam = GetCameraMoveOB();
                // The OB delay grows geometrically, by 5% more each frame, up to 50000, so the
                // camera gradually almost stops.
                if (_dynamicAccel < 50000f)
                {
                    _dynamicAccel += obDelta;
                    obDelta *= 1.05f;

                    if (_dynamicAccel > 50000f)
                    {
                        _dynamicAccel = 50000f;
                    }
                }
                break;
        }

        moveCam = FilterCameraMove(moveCam);

        // Moves smaller than 2 cm are skipped to avoid jitter.
        if (Vector3.Distance(ShotCamPos, moveCam) > 0.02f)
        {
            _shotCam.transform.position = IVCameraWorkUtil.GetInternalPoint(ShotCamPos, moveCam, _dynamicAccel);
        }
    }

    /// <summary>
    /// 현재 가속도를 줄입니다.
    /// </summary>
    /// <param name="min"></param>
    /// <param name="rate"></param>
    protected void AccelerateDynamic(float min, float rate)
    {
        if (_dynamicAccel > min)
        {
            // The step shrinks as the value grows, so it approaches min slowly and never goes
            // below it in one step once it is above min.
            _dynamicAccel -= (min / _dynamicAccel) * rate;
        }
    }

    /// <summary>
    /// 가속도를 증가시킵니다.
    /// </summary>
    /// <param name="max"></param>
    /// <param name="rate"></param>
    protected void DecelerateDynamic(float max, float rate)
    {
        if (_dynamicAccel < max)
        {
            _dynamicAccel += (max / _dynamicAccel) * rate;
        }
    }

    /// <summary>
    /// 이동하는 카메라 위치를 필터링 합니다.
    /// </summary>
    /// <param name="movePos"></param>
    /// <returns></returns>
    protected Vector3 FilterCameraMove(Vector3 movePos)
    {
        // 최소 높이 체크
        float height;
        if (IVUtil.GetFieldHeight(movePos, out height) < CameraMinHeight)
        {
            // Keeps the target at least the minimum height above the field under it.
            movePos.y = CameraMinHeight + height;
        }

        _prevMoveCamPos = movePos;
        _prevCamPos = ShotCamPos;

        return movePos;
    }

    /// <summary>
    /// 비행 방식의 카메라 연출을 위한 카메라 이동 포지션을 반환합니다.
    /// </summary>
    /// <returns></returns>
    protected Vector3 GetCameraMoveFly()
    {
        switch (_flightMoveType)
        {
            case CameraFlightMoveType.TOP_BACK_MOVE:
            default:
                {
                    if (BallPos.y > ShotCamPos.y)
                    {
                        // 공이 카메라보다 높으면 공 가까이 위쪽에 위치
                        _dynamicFlightDist = 0.1f;
                        _dynamicFlightHeight = 4f;
                    }
                    else
                    {
                        // 너무 낮추지는 않도록 함
                        if (_dynamicFlightHeight > CameraMinHeight)
                        {
                            // Descends and backs off by 0.001 per fixed step, so the change is
                            // gradual over many frames.
                            _dynamicFlightHeight = Mathf.Max(_dynamicFlightHeight - 0.001f, CameraMinHeight);
                        }

                        // Roll 거리까지 천천히 물러남
                        if (_dynamicFlightDist < CameraRollDistanceXZ)
                        {
                            _dynamicFlightDist = Mathf.Min(_dynamicFlightDist + 0.001f, CameraRollDistanceXZ);
                        }

                        DecelerateDynamic(50f, 0.3f);
                    }

                    return GetBallCamPos(_dynamicFlightDist, _dynamicFlightHeight);
                }
            case CameraFlightMoveType.MIDDLE_BACK_MOVE:
                {
                    // 공 포지션의 중앙까지 따라가도록 함
                    var middleHeight = BallHeight * 0.5f;

                    // 샷 시 카메라 높이보다 낮은 타구는 뒤로 물러남
                    if (middleHeight <= CameraMinHeight || BallPos.y < ShotCamPos.y)
                    {
                        DecelerateDynamic(50f, 0.5f);

                        // 너무 낮추지는 않도록 함
                        if (_dynamicFlightHeight > CameraMinHeight)
                        {
                            _dynamicFlightHeight = Mathf.Max(_dynamicFlightHeight - 0.05f, CameraMinHeight);
                        }

                        _dynamicFlightDist = CameraRollDistanceXZ + 1;

                        return GetBallCamPos(_dynamicFlightDist, _dynamicFlightHeight);
                    }

                    AccelerateDynamic(25f, 0.01f);

                    var ratio = 0.7f;

                    _dynamicFlightDist = GetBaseLineLength(new Vector2(0.5f, ratio), middleHeight);
                    // Never moves farther back than the camera already is.
                    _dynamicFlightDist = Mathf.Min(CamBallDistanceXZ, _dynamicFlightDist);

                    var simulCamPos = GetBallCamPos(_dynamicFlightDist);
                    float simulHeight;
                    IVUtil.GetFieldHeight(simulCamPos, out simulHeight);
                    simulCamPos.y = middleHeight + simulHeight;

                    // Stored relative to the ball so the low-ball branch can lower it from there.
                    _dynamicFlightHeight = simulCamPos.y - BallPos.y;

                    return simulCamPos;
                }
        }
    }

    /// <summary>
    /// Roll(굴러가는, 바운드되는) 방식의 카메라 연출을 위한 카메라 이동 포지션을 반환합니다.
    /// </summary>
    /// <returns></returns>
    protected Vector3 GetCameraMoveRoll()
    {
        Vector3 moveCam = GetBallCamPos(CameraRollDistanceXZ);

        float height;
        IVUtil.GetFieldHeight(ShotCamPos, out height);

        // Height follows the ground under the current camera, not under the target.
        moveCam.y = height + CameraMinHeight;

        return moveCam;
    }

    /// <summary>
    /// FlightGreen 방식의 카메라 연출을 위한 카메라 이동 포지션을 반환합니다.
    /// </summary>
    /// <returns></returns>
    protected Vector3 GetCameraMoveHole()
    {
        Vector3 rightVector = IVCameraWorkUtil.GetRightVector(_startBallPos, HolePos);

        // The aim point is offset 1.5 m from the hole toward the side opposite the carry point.
        Vector3 simHolePos = HolePos - GetRightSign(IVGameData.SimulationResult.CarryPosition, _startBallPos, HolePos) * rightVector * 1.5f;

        // Roll 카메라 거리보다 살짝 가까운 거리
        float distOffset = CameraRollDistanceXZ - 1f;

        var sameLineVec = (ShotCamPos - simHolePos).normalized;
        var moveCam = simHolePos + (sameLineVec * distOffset);

        float height;
        if (IVUtil.GetFieldHeight(moveCam, out height) < CameraMinHeight)
        {
            moveCam.y = CameraMinHeight + height;
        }

        return moveCam;
    }

    /// <summary>
    /// 플랙스 스탑에서 멈췄을 때 카메라 연출을 위한 카메라 이동 포지션을 반환합니다.
    /// </summary>
    /// <returns></returns>
    protected Vector3 GetCameraMoveStop()
    {
        // 멈출 땐 Min 고정
        return GetBallCamPos(CameraRollDistanceXZ, CameraMinHeight);
    }

    /// <summary>
    /// FlightOB 방식의 카메라 연출을 위한 카메라 이동 포지션을 반환합니다.
    /// </summary>
    /// <returns></returns>
    protected Vector3 GetCameraMoveOB()
    {
        if (_dynamicFlightDist < CamBallDistanceXZ)
        {
            // Backs away by 1 cm per step until it reaches the current camera-ball distance.
            _dynamicFlightDist = Mathf.Min(_dynamicFlightDist + 0.01f, CamBallDistanceXZ);
        }

        var moveCam = GetBallCamPos(_dynamicFlightDist, _dynamicFlightHeight);

        float height;
        float hitFieldHeight = IVUtil.GetFieldHeight(ShotCamPos, out height);

        // 어느 정도 떨어진 곳 까지는 최소 높이에서 이동 안함
        if (hitFieldHeight > CameraMinHeight)
        {
            // Within 20 steps of being high, the camera closes 1/20 of its excess height each step
            // toward the minimum.
            moveCam.y = hitFieldHeight - ((hitFieldHeight - CameraMinHeight) / 20f) + height;
        }

        return moveCam;
    }

    /// <summary>
    /// 샷 시점에 홀을 보도록 즉시 카메라를 이동시킵니다.
    /// </summary>
    /// <param name="simCarryPos"></param>
    protected void TeleportCameraShotHole(Vector3 simCarryPos)
    {
        Vector3 lookDir = (HolePos - BallPos).normalized;
        Vector3 rightVector = IVCameraWorkUtil.GetRightVector(_startBallPos, HolePos);
        Vector3 simHolePos = HolePos - GetRightSign(simCarryPos, _startBallPos, HolePos) * rightVector * 1.5f;

        // Distance and height grow with the shot-to-hole distance, between 50 m and 150 m mapping
        // to 5–12 m and 2–4 m.
        float distOffset = IVCameraWorkUtil.GetLerpValue(Vector3.Distance(_startBallPos, HolePos), 50, 150, 5, 12);
        float heightOffset = IVCameraWorkUtil.GetLerpValue(Vector3.Distance(_startBallPos, HolePos), 50, 150, 2, 4);

        Vector3 moveCam = simHolePos + lookDir * distOffset;
        moveCam.y = HolePos.y + heightOffset;

        float camGroundHeight;
        if (IVUtil.GetFieldHeight(moveCam, out camGroundHeight) < CameraMinHeight)
        {
            moveCam.y = CameraMinHeight + camGroundHeight;
        }

        _shotCam.transform.position = moveCam;

        IVCameraWorkUtil.CameraViewLook(_shotCam, BallPos, 0, 0.2f, 1f);

        // Both previous positions are reset so the following logic does not treat the teleport as
        // movement.
        _prevMoveCamPos = ShotCamPos;
        _prevCamPos = ShotCamPos;
    }

    /// <summary>
    /// 퍼팅 샷 시점에 홀을 보도록 즉시 카메라를 이동시킵니다.
    /// </summary>
    /// <param name="simPos"></param>
    protected void TeleportCameraPuttHole(Vector3 simPos)
    {
        Vector3 rightVector = IVCameraWorkUtil.GetRightVector(_startBallPos, HolePos);

        // 홀 베이스로 왼, 오 비교한 후 볼이 공기중으로 떠있을 정도로 높이가 다른 경우 높은 곳으로 처리
        Vector3 addedHolePos = HolePos + rightVector * 1.5f;
        Vector3 subtractedHolePos = HolePos - rightVector * 1.5f;

        float addedHeight = IVCameraWorkUtil.GetBallHeight(addedHolePos);
        float subtractedHeight = IVCameraWorkUtil.GetBallHeight(subtractedHolePos);

        // Sits on the higher side of the hole so the ball is not seen from below.
        float heightOffset = addedHeight > subtractedHeight ? 1 : -1;

        var moveOffset = rightVector * heightOffset;

        // 높이가 좌우 50cm 차이나면 순수 좌우 기준 진행
        if (Mathf.Abs(addedHeight - subtractedHeight) < 0.5f)
        {
            moveOffset = rightVector * -GetRightSign(simPos, _startBallPos, HolePos);
        }

        var camTransPos = HolePos + moveOffset * 1.5f;

        var lookDir = (camTransPos - _startBallPos).normalized;
        var nextPos = camTransPos + lookDir * 3;

        float camGroundHeight;
        IVUtil.GetFieldHeight(nextPos, out camGroundHeight);
        // Uses the higher of ground and hole so the camera is never below the hole level.
        nextPos.y = Mathf.Max(camGroundHeight, HolePos.y) + CameraMinHeight;

        _shotCam.transform.position = nextPos;

        IVCameraWorkUtil.CameraViewLook(_shotCam, BallPos, 0, -0.1f, 1);

        _prevMoveCamPos = ShotCamPos;
        _prevCamPos = ShotCamPos;
    }

    /// <summary>
    /// 나이스 샷 시점에 연출에 사용할 카메라 Near Far 위치를 조절합니다.
    /// </summary>
    private void SetCameraNear()
    {
        // A ray aimed below the screen's lower edge checks for geometry just in front of the lens.
        Ray irradiate = _shotCam.ViewportPointToRay(new Vector3(0.5f, -0.3f, 0f));
        irradiate.origin = ShotCamPos;

        LayerMask collisionLayer = IVUtil.FindLayerMask("Onemesh") | IVUtil.FindLayerMask("Hole") | IVUtil.FindLayerMask("Collisionmesh");
        float nextMargin = 0.1f;

        Debug.DrawRay(irradiate.origin, irradiate.direction * (CameraMaxNear + nextMargin), Color.red);
        if (Physics.Raycast(irradiate, out RaycastHit hit, CameraMaxNear + nextMargin, collisionLayer))
        {
            float nearVal = hit.distance - nextMargin;
            // Keeps the near plane above zero, which Unity cameras require.
            if (nearVal <= 0.01f)
            {
                _shotCam.nearClipPlane = 0.01f;
            }
            else
            {
                _shotCam.nearClipPlane = nearVal;
            }
        }
        else
        {
            _shotCam.nearClipPlane = CameraMaxNear;
        }
    }

    #region utils
    /// <summary>
    /// 공을 기준으로 카메라가 있던 각도로 이동한 점을 반환합니다.
    /// </summary>
    /// <param name="dist"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    protected Vector3 GetBallCamPos(float dist, float height = 0f)
    {
        return GetBallCamPos(BallPos, dist, height);
    }

    /// <summary>
    /// 특정 점을 기준으로 카메라와 같은 각도로 이동한 점을 반환합니다.
    /// </summary>
    /// <param name="ballPos"></param>
    /// <param name="dist"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    protected Vector3 GetBallCamPos(Vector3 ballPos, float dist, float height = 0f)
    {
        Vector3 result = (ShotCamPos - ballPos).normalized * dist;
        // A height of exactly 0 means "use the default": the minimum height above the ball; any
        // other height is an offset added to the ball's y.
        if (height == 0)
        {
            result.y = CameraMinHeight;
        }
        else
        {
            result.y = height;
        }

        return result + ballPos;
    }

    /// <summary>
    /// 베이스 라인을 구합니다.
    /// </summary>
    /// <param name="rect"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    private float GetBaseLineLength(Vector2 rect, float height)
    {
        Vector3 fieldTargetPoint = _shotCam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, _shotCam.nearClipPlane));

        Vector3 topTargetPoint = _shotCam.ViewportToWorldPoint(new Vector3(rect.x, rect.y, _shotCam.nearClipPlane));

        Vector3 camPos = ShotCamPos;

        float angle = Vector3.Angle(fieldTargetPoint - camPos, topTargetPoint - camPos);

        return GetBaseLineLengthWithHeight(angle, height);
    }

    /// <summary>
    /// 높이를 기준으로 베이스 라인을 계산합니다.
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    private float GetBaseLineLengthWithHeight(float angle, float height)
    {
        float radAngle = angle * Mathf.Deg2Rad;

        // Gives the horizontal distance at which the given height spans the angle; an angle of 0
        // divides by zero.
        return height / Mathf.Tan(radAngle);
    }

    /// <summary>
    /// 현재 카메라 방향과 공의 위치를 기준으로 해당 타겟의 오른쪽 여부를 반환합니다. 오른쪽이면 1, 왼쪽이면 -1
    /// </summary>
    /// <param name="start"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    private float GetRightSign(Vector3 target, Vector3? start = null, Vector3? end = null)
    {
        Vector3 normalVector;
        // With no line given, the ball's own right vector is the reference and start becomes the
        // ball position.
        if (!start.HasValue || !end.HasValue)
        {
            start = BallPos;
            normalVector = IVGameData.CurrentPlayer.ball.transform.right;
        }
        else
        {
            normalVector = end.Value - start.Value;
        }

        Vector3 dirVec = (target - start.Value);

        // Zero counts as right, so a target exactly on the line returns 1.
        return Vector3.Cross(normalVector, dirVec).y >= 0 ? 1 : -1;
    }

    /// <summary>
    /// 현재 굴러가고 있는 상태인지 반환합니다.
    /// </summary>
    /// <returns></returns>
    private bool IsRolling()
    {
        // Rolling when the ball centre sits within 1 cm of one radius above its contact point.
        return Mathf.Abs(BallPos.y - BallBottomHeight - IVGlobalConstants.IV_BALL_RADIUS) < 0.01f;
    }

    /// <summary>
    /// 공이 홀 사이를 지나가도록 여부를 반환합니다.
    /// </summary>
    /// <param name="prevBallPos"></param>
    /// <returns></returns>
    private bool IsBallThroughFlag(Vector3 prevBallPos)
    {
        // 카메라가 홀보다 뒤에 있으면서 공이 홀보다 멀리 가있으면 홀 지나간 것
        return IVUtil.DistanceXZ(ShotCamPos, HolePos) <= 3f && IVUtil.DistanceXZ(HolePos, BallPos) > IVUtil.DistanceXZ(HolePos, prevBallPos) 
            // 카메라가 앞으로 왔을 때
            || IVUtil.DistanceXZ(HolePos, ShotCamPos) > IVUtil.DistanceXZ(HolePos, _prevCamPos);
    }
    #endregion
}
