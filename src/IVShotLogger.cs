using Newtonsoft.Json;
using SimpleSQL;
using System;
using UnityEngine;

#pragma warning disable CS8618
public class IVShotLogger : MonoBehaviour
{
    [SerializeField]
    IVSessionSO _currentSession;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.ExitGame, OnExitGame);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.ExitGame, OnExitGame);
    }

    private void OnShot()
    {
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
    }

    private void OnExitGame()
    {
        _currentSession.Reset();
    }

    private void OnShotDone()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
        if (IVSceneController.CurrentScene == IVSceneEnum.NEARPIN3D_SCENE && IVGameData.ShotData.IsPutt) //Closest 3D와 퍼팅의 조합은 기록에 남기지 않기로함
        {
            return;
        }

        if (_currentSession.Session != null)
        {
            IVShotLog shotLog = new();
            shotLog.SessionID = _currentSession.Session.SessionID;
            shotLog.GreenSpeed = IVGameSettingManager.GetLocalizedGameSettingOption(IVGameSettingManager.GreenSpeed);
            shotLog.ClubType = IVGameData.CurrentPlayer.currentClub.type;
            shotLog.HandedOption = IVGameData.CurrentPlayer.handed;
            shotLog.Mode = GetModeString(IVSceneController.CurrentScene);

            shotLog.ShotData = IVGameData.ShotData.ToJson();
            shotLog.ShotResult = IVGameData.ShotResult.ToJson();
            shotLog.ClubData = IVGameData.ClubData.ToJson();

            shotLog.TargetDistance = Mathf.RoundToInt(IVUtil.MeterToCurrentUnit(IVUtil.DistanceXZ(IVGameData.BallStartPosition, IVGameData.TargetPosition), false));
            shotLog.DistanceUnitOption = IVGameSettingManager.DistanceUnit;
            shotLog.SpeedUnitOption = IVGameSettingManager.SpeedUnit;

            //세션에 기록 저장
            if (!_currentSession.ShotCountByClub.ContainsKey(shotLog.ClubType))
            {
                _currentSession.ShotCountByClub.Add(shotLog.ClubType, 0);
            }
            _currentSession.ShotCountByClub[shotLog.ClubType]++;
            _currentSession.Session.ShotCountByClub = JsonConvert.SerializeObject(_currentSession.ShotCountByClub);
            _currentSession.ShotLogs.Add(shotLog);
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.Insert<IVShotLog>(shotLog);

            _currentSession.Session.LastModified = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss");
            _currentSession.Session.ShotCount = _currentSession.ShotLogs.Count;
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.UpdateTable<IVSession>(_currentSession.Session);
        }
    }

    /// <summary>
    /// 디버그를 위해서 DB의 특정 테이블 데이터만 모두 지우기
    /// </summary>
    public void TruncateTable(string tableName)
    {
        string queryStr = "DELETE FROM \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
        SingletonMonoBehaviour<IVDatabaseManager>.Instance.Execute(queryStr);

        queryStr = "VACUUM";
        SingletonMonoBehaviour<IVDatabaseManager>.Instance.Execute(queryStr);
    }

    public void LoadSession(IVSessionSO sessionSO)
    {
    }

    private string GetModeString(IVSceneEnum currentScene)
    {
        string mode = string.Empty;
        switch (currentScene)
        {
            case IVSceneEnum.DRIVINGRANGES_SCENE:
            case IVSceneEnum.DRIVINGRANGES3D_SCENE:
                mode = "DrivingRange";
                break;
            case IVSceneEnum.NEARPIN3D_SCENE:
                mode = "Closest to pin";
                break;
            case IVSceneEnum.PUTTINGPRACTICE_SCENE:
                mode = "Putting practice";
                break;
        }
        return mode;
    }

#if IV_DEBUG_ON
    public void MakeTestShotLogs()
    {
        if (IVDebugManager.TEST_MODE == false)
            return;

        if (_currentSession.Session == null)
        {
            Debug.Log("Seeion is not loaded.");
            return;
        }

        IVShotSimulator shotSimulator = new IVShotSimulator();
        IVBallPhysics physicsSimulator = new(null, null);
        int count = UnityEngine.Random.Range(10, 30);
        for (int i = 0; i < count; i++)
        {
            float speed = UnityEngine.Random.Range(36.0f, 40.0f);
            if (IVGameData.CurrentPlayer.isPutt)
            {
                speed = UnityEngine.Random.Range(1.0f, 3.6f);
            }
            float angle = UnityEngine.Random.Range(8.0f, 22.0f);
            float direction = UnityEngine.Random.Range(-10f, 10f);
            float spinRate = UnityEngine.Random.Range(1000f, 4000f);
            float spinAzis = UnityEngine.Random.Range(-3.0f, 3.0f);

            IVGameData.ShotData.Speed = speed;
            IVGameData.ShotData.Angle = angle;
            IVGameData.ShotData.Direction = direction;
            IVGameData.ShotData.SpinRate = spinRate;
            IVGameData.ShotData.SpinAxis = spinAzis;
            IVGameData.ShotData.IsValidSpeed = true;
            IVGameData.ShotData.IsValidSpinRate = true;
            IVGameData.ShotData.IsValidSpinAxis = true;
            IVGameData.ShotData.IsValidBackSpin = true;
            IVGameData.ShotData.IsValidSideSpin = true;
            IVGameData.ShotData.CalcSpins();
            IVGameData.ShotData.IsPutt = IVGameData.CurrentPlayer.currentClub.type == IVClubTypeEnum.Putter;

            float path = UnityEngine.Random.Range(-5f, 5f);
            float faceAngle = UnityEngine.Random.Range(-5f, 5f);
            float attackAngle = UnityEngine.Random.Range(-5f, 15f);
            float dynamicLoft = UnityEngine.Random.Range(1f, 10f);

            IVGameData.ClubData.Path = path;
            IVGameData.ClubData.FaceAngle = faceAngle;
            IVGameData.ClubData.AttackAngle = attackAngle;
            IVGameData.ClubData.DynamicLoft = dynamicLoft;

            shotSimulator.SimulateFlight(physicsSimulator, IVGameData.BallStartPosition, IVGameData.TargetPosition, IVGameData.ShotData, 0, 0, 0, 0, true);

            IVGameData.ShotResult.ApexHeight = IVGameData.SimulationResult.ApexHeight;
            IVGameData.ShotResult.CarryDistance = IVGameData.SimulationResult.CarryDistance;
            IVGameData.ShotResult.TotalDistance = IVGameData.SimulationResult.TotalDistance;
            IVGameData.ShotResult.RunDistance = IVGameData.SimulationResult.RunDistance;
            IVGameData.ShotResult.SideError = IVGameData.SimulationResult.SideError;
            IVGameData.ShotResult.LandingAngle = IVGameData.SimulationResult.LandingAngle;
            IVGameData.ShotResult.StopPosition = IVGameData.SimulationResult.StopPosition;
            IVGameData.ShotResult.StartPosition = IVGameData.SimulationResult.StartPosition;
            IVGameData.ShotResult.TargetPosition = IVGameData.SimulationResult.TargetPosition;
            IVGameData.ShotResult.DistanceToHole = IVGameData.SimulationResult.DistanceToHole;

            IVShotLog shotLog = new();
            shotLog.SessionID = _currentSession.Session.SessionID;
            shotLog.GreenSpeed = IVGameSettingManager.GetLocalizedGameSettingOption(IVGameSettingManager.GreenSpeed);
            shotLog.ClubType = IVGameData.CurrentPlayer.currentClub.type;
            shotLog.HandedOption = IVGameData.CurrentPlayer.handed;
            shotLog.Mode = GetModeString(IVSceneController.CurrentScene);

            shotLog.ShotData = IVGameData.ShotData.ToJson();
            shotLog.ShotResult = IVGameData.ShotResult.ToJson();
            shotLog.ClubData = IVGameData.ClubData.ToJson();

            shotLog.TargetDistance = Mathf.RoundToInt(IVUtil.MeterToCurrentUnit(IVUtil.DistanceXZ(IVGameData.BallStartPosition, IVGameData.TargetPosition), false));
            shotLog.DistanceUnitOption = IVGameSettingManager.DistanceUnit;
            shotLog.SpeedUnitOption = IVGameSettingManager.SpeedUnit;

            //세션에 기록 저장
            if (!_currentSession.ShotCountByClub.ContainsKey(shotLog.ClubType))
            {
                _currentSession.ShotCountByClub.Add(shotLog.ClubType, 0);
            }
            _currentSession.ShotCountByClub[shotLog.ClubType]++;
            _currentSession.Session.ShotCountByClub = JsonConvert.SerializeObject(_currentSession.ShotCountByClub);
            _currentSession.ShotLogs.Add(shotLog);
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.Insert<IVShotLog>(shotLog);

            _currentSession.Session.LastModified = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss");
            _currentSession.Session.ShotCount = _currentSession.ShotLogs.Count;
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.UpdateTable<IVSession>(_currentSession.Session);
        }
    }
#endif
}
