using UnityEngine;

/// <summary>
/// Shared per-game state; Reset clears positions, wind, player and results, but BallReadyData,
/// ShotData, ClubData and AimingData keep their contents.
/// </summary>
public static class IVGameData
{
    #region 게임에서 사용 되는 데이터들

    // 한 타구를 조작하기 위한 공들의 정보 모음.
    public static readonly IVBallReadyData BallReadyData = new IVBallReadyData();

    // 스윙정보를 받을때 이곳에 세팅 됨.
    public static readonly IVShotData ShotData = new IVShotData();

    // 선택된 골프클럽 정보 모음
    public static readonly IVClubData ClubData = new IVClubData();

    // 볼(메쉬)이 스윙 후 최종 무빙이 완료 되었을때 이곳에 세팅이 됨.
    public static readonly IVShotResult ShotResult = new IVShotResult();

    // 타구 시 선택된 클럽을 이용해 시뮬레이션한 결과가 세팅됨.
    public static readonly IVShotResult SimulationResult = new IVShotResult();

    public static readonly IVAimingData AimingData = new IVAimingData();

    /// <summary>
    /// Plain settable values, with no checks on what is written.
    /// </summary>
    public static Vector3 BallStartPosition { get; set; }
    public static Vector3 TargetPosition { get; set; }
    public static Vector3 HolecupPosition { get; set; }
    public static int TargetDirection { get; set; }
    public static int RotateDirection { get; set; }
    public static float WindSpeed { get; set; }
    public static float WindDirection { get; set; }

    #endregion

    /// <summary>
    /// OnShot and OnSetPlayer in IVShot read this without a null check, so it must be set before
    /// those events fire.
    /// </summary>
    public static IVPlayerInfoSO CurrentPlayer { get; set; }

    public static bool IsDataMode { get; set; }
    public static bool NeedReplay { get; set; }

    /// <summary>
    /// 게임 끝난 후 후처리 호출 될 함수
    /// </summary>
    public static void Reset()
    {
        BallStartPosition = Vector3.zero;
        TargetPosition = Vector3.zero;
        HolecupPosition = Vector3.zero;
        TargetDirection = 0;
        RotateDirection = 0;
        WindSpeed = 0;
        WindDirection = 0;
        // Reset is called on the player before the reference is dropped, so its own state is
        // cleared too.
        if (CurrentPlayer != null) { CurrentPlayer.Reset(); CurrentPlayer = null; }

        IsDataMode = false;
        NeedReplay = false;
        ShotResult.Reset();
        SimulationResult.Reset();
    }

}
