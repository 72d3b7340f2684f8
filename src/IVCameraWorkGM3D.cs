using UnityEngine;

/// <summary>
/// 게임 메인 3D 씬의 카메라 연출 담당 클래스 입니다.
/// </summary>
public class IVCameraWorkGM3D : IVCameraWork3D
{
    protected override void OnShotSimulated()
    {
        // Keeps the handle so OnBallStop in the base class can clear it.
        _cameraWorkCoroutine = StartCoroutine(TrackingCameraWorkCoroutine());
    }
}
