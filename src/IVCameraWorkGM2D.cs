using System.Collections;
using UnityEngine;

/// <summary>
/// 게임 메인 2D 씬의 카메라 연출 담당 클래스 입니다.
/// </summary>
public class IVCameraWorkGM2D : IVCameraWorkPractice
{
    [SerializeField]
    private IVGame2DSceneManager _sceneManager;
    [SerializeField]
    private IV360Controller _360Controller;
    private bool _showDGC;

    protected override void OnShotSimulated()
    {
        _showDGC = false;

        // The first assignment is immediately overwritten.
        _showDGC = _sceneManager.ShowDGC;

        // 샷일 때의 카메라 워크 연출

        if (IVGameData.ShotData.IsPutt)
        {
            // 퍼팅일 때는 볼 최대 이동 거리로 지정
            _shotViewThresholdTime = Mathf.Min(5, IVGameData.SimulationResult.TotalDistance * 0.5f);
        }
        else
        {
            // 샷을 한 시점부터 지정한 프레임이 지나면 바운드 뷰로 전환
            _shotViewThresholdTime = IVGameData.SimulationResult.CarryTime * 0.65f;

            // 시뮬레이션 값으로 DGC 판단이 애매한 상황일 때를 잡아냄 (벙커, 러프 방향 진입 후 정면 뷰 확인때까지 계속 쐈을 때)
            if (!_showDGC)
            {
                // A non-DGC shot can still switch to DGC if the ball later reaches the green.
                StartCoroutine(GreenCheckCoroutine());
            }
        }

        _cameraWorkCoroutine = StartCoroutine(TrackingCameraWorkCoroutine());
    }

    protected override IEnumerator TrackingCameraWorkCoroutine()
    {
        if (IVGameData.ShotData.IsPutt)
        {
            // 퍼팅 코루틴 ~ (CBD 판단 코드만 살짝 다름)
            yield return PuttingCamerawork();
        }
        else
        {
            yield return FlightCameraWorkCoroutine();
        }
    }

    private IEnumerator FlightCameraWorkCoroutine()
    {
        float shotTime = Time.time;            // 샷을 한 시간
        float timeSinceShot = 0f;              // 샷을 하고 나서 지난 시간

        bool viewFlag = false;                 // 뷰 전환 했는지

        // 일정 시간이 지날 때까지 ShotCamPos 유지
        while (timeSinceShot < _shotViewThresholdTime ||
        (_showDGC ? _cubemapController.SetDGCCubeDone : _cubemapController.SetBoundCubeDone) == false)
        {
            timeSinceShot = Time.time - shotTime;

            if (IVGameData.CurrentPlayer.nextShotUseCubemap)
            {
                StaticCameraWork(ref viewFlag, IVGameData.CurrentPlayer.ball.transform.position);
            }

            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }

        // 일정 시간이 지났다면 카메라 위치 전환, 상황에 따라 뷰 결정
        _shotCam.transform.position = _showDGC ? _cubemapController.DGCCubePosition : _cubemapController.BoundCubePosition;
        _shotCam.transform.LookAt(IVGameData.CurrentPlayer.ball.transform.position);
        _cubemapController.ToggleCubemap(_showDGC ? IVCubemapController.Cube.DGCCube : IVCubemapController.Cube.BoundCube);

        _360Controller.Hide();
        IVGameEvent.RaiseEvent(IVGameEventEnum.StartBoundView);

        // 샷 이후 연출
        yield return StartCoroutine(FixedCameraWorkCoroutine());
    }

    private IEnumerator PuttingCamerawork()
    {
        float rollDistance = IVGameData.ShotResult.TotalDistance;

        // 일정 시간이 지날 때까지, 그리고 lerp scaling이 진행될 때까지 ShotCamPos 유지
        while (rollDistance < _shotViewThresholdTime || _showDGC == false || _cubemapController.SetDGCCubeDone == false)
        {
            rollDistance = IVGameData.ShotResult.TotalDistance;
            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }

        // 일정 시간이 지났다면 카메라 위치 전환
        _shotCam.transform.position = _cubemapController.DGCCubePosition;
        _shotCam.transform.LookAt(IVGameData.CurrentPlayer.ball.transform.position);
        _cubemapController.ToggleCubemap(IVCubemapController.Cube.DGCCube);

        _360Controller.Hide();
        IVGameEvent.RaiseEvent(IVGameEventEnum.StartBoundView);
        // 샷 이후 연출
        yield return StartCoroutine(FixedBoundCameraWorkCoroutine());
    }

    private IEnumerator GreenCheckCoroutine()
    {
        while (true)
        {
            // 필드가 그린으로 바뀌었는지 판단
            if (IVUtil.CheckOnGreen(IVGameData.CurrentPlayer.BallFieldInfo.MaskType))
            {
                // 그린이 되었다면 DGC 카메라 부르기
                _showDGC = true;
                // Stops polling once green is seen; otherwise it runs until the coroutines are
                // stopped.
                break;
            }

            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }
    }
}
