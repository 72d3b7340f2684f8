/*
 * Runs the 2D variant of the golf scene, where each shot is shown from a cubemap or a 360 image
 * looked up by a spot finder instead of a 3D course. On each new hole it loads the hole assets,
 * places a DGC camera point past the cup and prepares its cubemap, then hands over to the base
 * hole setup. After a shot, SetupNextShot searches a small grid around the stop position for an
 * image and snaps the ball to it, and InitializeScene later shows that image facing the target.
 * When a shot is simulated, OnShotSimulated chooses between the DGC cubemap and a bound cubemap
 * placed beside the course center line. The shared _isRotatable flag blocks rotation input during
 * a shot and while a 360 rotation is still running.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SQG;
using VELSALIO.Web;
using __DEF_HOST__ = VELSALIO.Web.NORVERIXInfo.Host;

public class IVGame2DSceneManager : IVGameSceneManager
{
    /// <summary>
    /// Written only by OnShotSimulated, once per simulated shot; true means the landing is to be
    /// shown from the DGC camera point.
    /// </summary>
    public bool ShowDGC { get; private set; }

    [Space, SerializeField]
    protected IVCubemapController _cubemapController;
    [SerializeField]
    protected IV360Controller _360Controller;

    /// <summary>
    /// Set once per hole by ReadyDGC, then read by OnShotSimulated for its distance test and by
    /// ReplayCoroutine to place the camera.
    /// </summary>
    protected Vector3 _DGCPosition;

    #region Unity LifeCycle Method
    protected override void Awake()
    {
        base.Awake();
        // Registered here and removed in OnDestroy, so a destroyed manager is not left subscribed
        // to the event.
        IVGameEvent.AddListener(IVGameEventEnum.ShotSimulated, OnShotSimulated);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotSimulated, OnShotSimulated);
    }
    #endregion

    protected override IEnumerator SetupNextHole()
    {
        // The hole counter is advanced before any loading, and the base SetupNextHole runs last,
        // after the hole assets and the DGC cubemap are ready.
        SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum++;

        yield return StartCoroutine(IVSingleton<IVSpotFinder>.Instance.GetHoleJson(SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CourseNum));
        yield return StartCoroutine(SingletonMonoBehaviour<IVAddressableManager>.Instance.LoadHoleAssets(_holeAssetController.HoleAssetParent, () =>
        {
            _holeAssetController.OnSetHole();
            _playerController.OnSetHole();
        }));

        IVGameData.CurrentPlayer = null;

        // ReadyDGC reads _holeAssetController.FrontTee, so it runs only after the hole assets have
        // been loaded above.
        yield return StartCoroutine(ReadyDGC());
        yield return StartCoroutine(base.SetupNextHole());
    }

    /// <summary>
    /// 현재 플레이어에 대한 데이터를 기반으로, 게임씬 초기화하기
    /// </summary>
    protected override IEnumerator InitializeScene()
    {
        IVGameData.BallStartPosition = IVGameData.CurrentPlayer.stopBallPos;
        IVGameData.TargetPosition = IVGameData.CurrentPlayer.targetPos;
        IVGameData.CurrentPlayer.ball.SetActive(true);

        // Yaw from ball to target, rounded to whole degrees in 0..360; a target lying along +x
        // from the ball gives 90. RotateDirection is reset so each shot starts facing the target.
        IVGameData.TargetDirection = Mathf.RoundToInt(Quaternion.LookRotation(IVGameData.TargetPosition - IVGameData.BallStartPosition, Vector3.up).eulerAngles.y);
        IVGameData.RotateDirection = 0;

        if (IVGameData.CurrentPlayer.nextShotUseCubemap)
        {
            yield return StartCoroutine(_cubemapController.SetupShotCubemap(IVGameData.CurrentPlayer.nextShotURL, IVGameData.CurrentPlayer.nextImageCenterPos, false));
            _shotCam.transform.position = IVGameData.CurrentPlayer.nextImageCenterPos;
            _shotCam.transform.LookAt(IVGameData.CurrentPlayer.targetPos);
            // LookAt may pitch the camera toward a target at a different height; zeroing x and z
            // keeps only the yaw, so the view stays level.
            _shotCam.transform.localEulerAngles = new Vector3(0, _shotCam.transform.localEulerAngles.y, 0);
            _360Controller.Hide();
        }

        else
        {
            // The 360 image is opened already turned to TargetDirection, and the unused cubemap is
            // hidden.
            yield return StartCoroutine(_360Controller.SetupImage(IVGameData.CurrentPlayer.nextShotURL, IVGameData.CurrentPlayer.nextImageCenterPos, IVGameData.TargetDirection));
            _cubemapController.Hide();
        }

        IVGameData.CurrentPlayer.ball.transform.position = IVGameData.CurrentPlayer.stopBallPos;

        // Rotation is allowed only once the image is in place; OnShot clears the flag again.
        _isRotatable = true;

        yield return null;

        IVGameEvent.RaiseEvent(IVGameEventEnum.InitializedScene);
    }

    protected override void OnShot()
    {
        _isRotatable = false;
    }

    protected override void SetupNextShot()
    {
        int count = 0;
        // Together with z, these give cell offsets (0,0) first and then the eight neighbouring
        // cells in turn around it, (1,0), (1,1), (0,1) and so on to (1,-1).
        int[] x = { 0, 1, 1, 0, -1, -1, -1, 0, 1 };
        int[] z = { 0, 0, 1, 1, 1, 0, -1, -1, -1 };

        Vector3 cellOffset = Vector3.zero;
        Vector3 spotFinderFoundPos = Vector3.zero;

        bool useCubemap = false;
        Vector3 prevPosition = IVGameData.CurrentPlayer.stopBallPos;

        // Stops at the first cell for which FindSpot returns a URL. If no cell matches,
        // nextShotURL stays null and the values from the last tried cell are kept.
        while(count < x.Length)
        {
            cellOffset = new Vector3(x[count], 0, z[count]);

            //cellOffset와 다음 이미지 위치가 같은 필드인 경우 사용
            useCubemap = IVSingleton<IVSpotFinder>.Instance.GetImageType(IVGameData.CurrentPlayer.stopBallPos + cellOffset, IVGameData.CurrentPlayer.newHolePos);
            IVGameData.CurrentPlayer.nextShotURL = IVSingleton<IVSpotFinder>.Instance.FindSpot(IVGameData.CurrentPlayer.stopBallPos + cellOffset, useCubemap, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CourseNum, ref spotFinderFoundPos, false);
            if (IVGameData.CurrentPlayer.nextShotURL != null) break;
            
            ++count;
        }
        IVGameData.CurrentPlayer.nextShotUseCubemap = useCubemap;
        IVGameData.CurrentPlayer.nextImageCenterPos = spotFinderFoundPos;

        // The lambda writes into this local copy, setting y to the ground height plus the ball
        // radius, and the copy becomes stopBallPos on the next line.
        Vector3 fieldMaskpoint = spotFinderFoundPos;
        IVFieldChecker.GetFieldMask(fieldMaskpoint, (height) =>
        {
            fieldMaskpoint.y = height + IVGlobalConstants.IV_BALL_RADIUS;
        });

        IVGameData.CurrentPlayer.stopBallPos = fieldMaskpoint;

        // On a putt the hole position is moved by the same horizontal step the ball was snapped
        // by, keeping ball and hole in the same relation; a ball moved from (10,0,5) to (11,0,6)
        // shifts the hole by (1,0,1).
        if (IVGameData.CurrentPlayer.isPutt)
        {
            Vector3 difference = new Vector3(IVGameData.CurrentPlayer.stopBallPos.x - prevPosition.x, 0f, IVGameData.CurrentPlayer.stopBallPos.z - prevPosition.z);
            IVGameData.CurrentPlayer.newHolePos = IVGameData.CurrentPlayer.newHolePos + difference;
        }
    }

    #region Replay
    /// <summary>
    /// 리플레이할 시, 2D의 경우 DGC 큐브로 넘어갔다가 샷 시뮬레이션 결과 위치로 이동할 필요가 있다.
    /// </summary>
    protected override IEnumerator ReplayCoroutine()
    {
        yield return null;

        // The replay begins from the DGC cube with the camera at _DGCPosition looking back at the
        // shot start; the base replay then moves the ball along its path.
        _cubemapController.ToggleCubemap(IVCubemapController.Cube.DGCCube);
        _shotCam.transform.position = _DGCPosition;
        _shotCam.transform.LookAt(IVGameData.BallStartPosition);

        yield return StartCoroutine(base.ReplayCoroutine());
    }
    #endregion

    #region GameScene Rotate
    public override void RotateDirection(bool isRight)
    {
        // The flag is cleared while a rotation is in progress. The cubemap branch sets it again at
        // once, and the 360 branch sets it only after its rotation coroutine ends.
        if (!_isRotatable) return;
        _isRotatable = false;

        int angle = isRight ? 1 : -1;

        // Accumulates one degree per call and snaps back to 0 on reaching +360 or -360, so 359
        // plus 1 becomes 0.
        IVGameData.RotateDirection += angle;
        if (IVGameData.RotateDirection <= -360)
            IVGameData.RotateDirection = 0;
        if (IVGameData.RotateDirection >= 360)
            IVGameData.RotateDirection = 0;

        if (IVGameData.CurrentPlayer.nextShotUseCubemap)
        {
            _shotCam.transform.eulerAngles = new Vector3(_shotCam.transform.eulerAngles.x, _shotCam.transform.eulerAngles.y + angle, _shotCam.transform.eulerAngles.z);
            _isRotatable = true;
            IVGameEvent.RaiseEvent(IVGameEventEnum.TargetRotated);
        }
        else
            StartCoroutine(Roate360DirectionCoroutine());
    }

    IEnumerator Roate360DirectionCoroutine()
    {
        // The 360 controller gets an absolute heading: TargetDirection 90 with RotateDirection -3
        // turns the view to 87.
        yield return _360Controller.Rotate(IVGameData.TargetDirection + IVGameData.RotateDirection);
        _isRotatable = true;
        IVGameEvent.RaiseEvent(IVGameEventEnum.TargetRotated);
    }
    #endregion

    #region Observing Listener
    private void OnShotSimulated()
    {
        IVShotResult result = IVGameData.SimulationResult;

        // Putts always use the DGC view, with no distance test.
        if(IVGameData.ShotData.IsPutt)
        {
            ShowDGC = true;
            return;
        }

        // Compares the distance from landing to the DGC point with the distance from the shot
        // start to the landing.
        float playerToDGCMag = (result.CarryPosition - _DGCPosition).magnitude;
        float startToPlayerMag = (IVGameData.BallStartPosition - result.CarryPosition).magnitude;

        // For flights carrying under 3 seconds, the DGC view is used only when the landing lies
        // nearer the DGC point than the start.
        if (result.CarryTime < 3f)
        {
            if (playerToDGCMag < startToPlayerMag)
            {
                Debug.Log("볼 비행시간 < 3초 // L2D(" + (Mathf.RoundToInt(playerToDGCMag) + "m) < S2L(") + Mathf.RoundToInt(startToPlayerMag) + "m) // DGC 랜딩 카메라워크");
                ShowDGC = true;
            }
            else
            {
                Debug.Log("볼 비행시간 < 3초 // L2D(" + (Mathf.RoundToInt(playerToDGCMag) + "m) > S2L(") + Mathf.RoundToInt(startToPlayerMag) + "m) // 랜딩 카메라워크 X");
                ShowDGC = false;
            }
            return;
        }

        if (playerToDGCMag < startToPlayerMag)
        {
            // For longer flights, the DGC view also requires the landing to be on the green, or
            // within 20 units of the DGC point and not in a bunker.
            if (IVFieldChecker.GetFieldMask(result.CarryPosition) == IVFieldChecker.IVBallFieldMask.Green || (playerToDGCMag < 20 && IVFieldChecker.GetFieldMask(result.CarryPosition) != IVFieldChecker.IVBallFieldMask.Bunker))
            {
                ShowDGC = true;
                return;
            }
        }

        ShowDGC = false;

        // Otherwise a bound camera point is derived beside the center line, and its cubemap setup
        // is started without waiting for it to finish.
        Vector2 point = FindBoundCameraPosition(_holeAssetController.MapcenterPoints, new Vector2(result.CarryPosition.x, result.CarryPosition.z), IVFieldChecker.IsOB(result.CarryPosition));
        Vector3 point_V3 = new Vector3(point.x, 0, point.y);

        Vector3 spotFinderFoundPos = Vector3.zero;
        string ret = IVSingleton<IVSpotFinder>.Instance.FindSpot(point_V3, true, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CourseNum, ref spotFinderFoundPos, true);
        if (ret != null)
            StartCoroutine(_cubemapController.SetupBoundCubemap(ret, spotFinderFoundPos, false));
        else
            Debug.LogError("Bound Position URL is null");
    }
    #endregion

    #region DGC 준비
    private IEnumerator ReadyDGC()
    {
        Vector3 direction = (IVGameData.HolecupPosition - _holeAssetController.FrontTee.position).normalized;
        // Places the DGC point 3 units past the cup along the front-tee-to-cup direction; a tee at
        // (0,0,0) and a cup at (0,0,100) give (0,0,103). When a spot is found, the point is
        // snapped to that image position. SetupDGCCubemap is called even when ret is null or
        // empty.
        _DGCPosition = IVGameData.HolecupPosition + (direction * 3);

        Vector3 spotFinderFoundPos = Vector3.zero;
        string ret = IVSingleton<IVSpotFinder>.Instance.FindSpot(_DGCPosition, true, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CourseNum, ref spotFinderFoundPos, false);
        if (!string.IsNullOrEmpty(ret))
            _DGCPosition = spotFinderFoundPos;

        yield return StartCoroutine(_cubemapController.SetupDGCCubemap(ret, _DGCPosition, false));
    }
    #endregion

    #region Find Bound Postion
    /// <summary>
    /// For OB the nearest center point is returned as is. Otherwise the carry point is projected
    /// onto the line through the two nearest center points, and the result is 7.5 units from the
    /// carry toward that projection. With nearest points (0,0) and (0,10) and a carry at (5,5), the
    /// projection is (0,5) and the result is (-2.5,5).
    /// </summary>
    Vector2 FindBoundCameraPosition(Vector2[] curveLine, Vector2 carryPosition, bool isOb)
    {
        float distanceInterval = 7.5f;

        Tuple<Vector2, Vector2> closestPoints = GetClosestPoints(curveLine, carryPosition);

        if (isOb) return closestPoints.Item1;

        Vector2 startPoint = closestPoints.Item1;
        Vector2 direction = closestPoints.Item2 - startPoint;
        Vector2 toTarget = carryPosition - startPoint;
        Vector2 projectionPoint = FindProjectionPointVector(startPoint, toTarget, direction);

        Vector2 boundPositionDirection = (projectionPoint - carryPosition).normalized;

        return carryPosition + (boundPositionDirection * distanceInterval);
    }

    /// <summary>
    /// Tracks the nearest and second-nearest points in a single pass and returns the nearest as
    /// Item1. A one-point array returns that point twice, and a two-point array returns both in
    /// array order without comparing distances.
    /// </summary>
    Tuple<Vector2, Vector2> GetClosestPoints(Vector2[] points, Vector2 point)
    {
        List<Vector2> closestPoints = new List<Vector2>();

        if (points.Length < 2)
            return Tuple.Create(points[0], points[0]);

        if (points.Length < 3)
            return Tuple.Create(points[0], points[1]);

        Vector2 firstPoint = points[0];
        Vector2 secondPoint = points[1];

        float distTF = Vector2.Distance(point, firstPoint);
        float distTS = Vector2.Distance(point, secondPoint);

        if (distTS < distTF)
        {
            (firstPoint, secondPoint) = (secondPoint, firstPoint);
            (distTF, distTS) = (distTS, distTF);
        }


        for (int i = 2; i < points.Length; i++)
        {
            float currDist = Vector2.Distance(point, points[i]);

            if (currDist < distTF)
            {
                distTS = distTF;
                secondPoint = firstPoint;
                distTF = currDist;
                firstPoint = points[i];
            }
            else if (currDist < distTS)
            {
                distTS = currDist;
                secondPoint = points[i];
            }
        }

        closestPoints.Add(firstPoint);
        closestPoints.Add(secondPoint);

        return Tuple.Create(closestPoints[0], closestPoints[1]);
    }

    Vector2 FindProjectionPointVector(Vector2 startPoint, Vector2 from, Vector2 onTo)
    {
        // Scales onTo by dot(from,onTo)/|onTo|². With from (5,5) and onTo (0,10), that is 50/100 =
        // 0.5, so the result is startPoint plus (0,5).
        float scaler = Vector2.Dot(from, onTo) / onTo.sqrMagnitude;
        return startPoint + (onTo * scaler);
    }
    #endregion
}
