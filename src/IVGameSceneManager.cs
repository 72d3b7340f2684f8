/*
 * Shared base for the 2D and 3D scene managers, driving the hole, player and shot flow through
 * coroutines and game events. Start sets up the course and, when loading a save, the hole number;
 * SetupNextHole sets the wind and applies any saved data. SetupNextPlayer either ends the hole
 * (spending credit, then ending the game or moving to the next hole) or picks a club, the cup and
 * a target before starting InitializeScene. ShotDone runs either the replay or the next-shot
 * preparation, and both paths continue into SetupNextPlayer. Subclasses supply the camera rotation
 * and the next-shot placement.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

using SQG;
using VELSALIO.Web;
using __DEF_HOST__ = VELSALIO.Web.NORVERIXInfo.Host;

public abstract class IVGameSceneManager : IVSceneManager
{
    [SerializeField]
    protected IVPlayerController _playerController;

    [SerializeField]
    protected IVHoleAssetController _holeAssetController;

    /// <summary>
    /// Shared rotation gate; subclasses clear it on a shot and set it again once the scene is
    /// ready.
    /// </summary>
    protected bool _isRotatable = true;

    #region Unity LifeCycleMethod
    protected override void Awake()
    {
        // Saved settings and player info are applied before base.Awake runs.
        if (IVGameSaveManager.IsLoad)
        {
            SingletonMonoBehaviour<IVGameSaveManager>.Instance.LoadGameSetting();
            SingletonMonoBehaviour<IVGameSaveManager>.Instance.LoadPlayerInfo();
        }

        base.Awake();

        IVGameEvent.AddListener(IVGameEventEnum.OB, OnOB);
        IVGameEvent.AddListener(IVGameEventEnum.Hazard, OnHazrad);
        IVGameEvent.AddListener(IVGameEventEnum.Mulligan, OnMulligan);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        IVGameEvent.RemoveListener(IVGameEventEnum.OB, OnOB);
        IVGameEvent.RemoveListener(IVGameEventEnum.Hazard, OnHazrad);
        IVGameEvent.RemoveListener(IVGameEventEnum.Mulligan, OnMulligan);

        // The null-conditional call skips the release when the addressable manager instance is
        // already gone.
        SingletonMonoBehaviour<IVAddressableManager>.Instance?.ReleaseGameAsset();
    }

    protected override IEnumerator Start()
    {
        // The course is set up from the front-nine and back-nine settings before the base Start
        // runs.
        SingletonMonoBehaviour<IVGolfCourseManager>.Instance.InitGameCourse(IVGameSettingManager.GM_Front9Hole, IVGameSettingManager.GM_Back9Hole);

        if (IVGameSaveManager.IsLoad)
        {
            SingletonMonoBehaviour<IVGameSaveManager>.Instance.LoadHoleNum();
        }

        yield return StartCoroutine(base.Start());
    }
    #endregion

    /// <summary>
    /// 홀 플레이 준비
    /// </summary>
    protected override IEnumerator SetupNextHole()
    {
        // Wind is rolled again for every hole.
        SetupWindParameter();

        if(IVGameSaveManager.IsLoad)
        {
            SingletonMonoBehaviour<IVGameSaveManager>.Instance.LoadGameData();
            SingletonMonoBehaviour<IVGameSaveManager>.Instance.LoadPlayerInfo();
            SingletonMonoBehaviour<IVGameSaveManager>.Instance.LoadDone();
        }
        
        yield return StartCoroutine(base.SetupNextHole());
    }

    /// <summary>
    /// 다음 플레이어 세팅하기
    /// </summary>
    protected override IEnumerator SetupNextPlayer()
    {
        yield return null;

        IVGameData.CurrentPlayer = _playerController.GetNextPlayer();

        //다음 플레이어가 없을 경우
        if (IVGameData.CurrentPlayer.holeEnd)
        {
            yield return StartCoroutine(SpendCredit());

            // At HoleNum 17 the game ends instead of advancing; otherwise SetupNextHole is started
            // as a new coroutine.
            if (SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum == 17)
            {
                IVGameEvent.RaiseEvent(IVGameEventEnum.GameEnd);
            }
            else
            {
                IVGameEvent.RaiseEvent(IVGameEventEnum.ChangeHole);
                StartCoroutine(SetupNextHole());
            }
            yield break;
        }

        //다음 플레이어가 있을 경우
        IVGameData.CurrentPlayer.SetClubAuto(IVGameData.CurrentPlayer.remainDistance);

        IVGameData.HolecupPosition = IVGameData.CurrentPlayer.newHolePos;
        SetupTargetPosition();

        yield return StartCoroutine(base.SetupNextPlayer());

        // InitializeScene is started, not awaited, after the base player setup finishes.
        StartCoroutine(InitializeScene());
    }

    protected override IEnumerator ShotDone()
    {
        // A replay runs first and prepares the next shot and calls SetupNextPlayer itself, so
        // this path returns without advancing.
        if (IVGameData.NeedReplay)
        {
            StartCoroutine(ReplayCoroutine());
            yield break;
        }

        if (IVGameData.CurrentPlayer.holeEnd)
        {
            IVGameData.CurrentPlayer.ball.SetActive(false);
        }
        else
        {
            SetupNextShot();
        }

        // One-second pause before the next player is set up.
        yield return IVYieldInstructionCache.WaitForSeconds(1f);

        StartCoroutine(SetupNextPlayer());
    }

    #region Replay Method
    protected virtual IEnumerator ReplayCoroutine()
    {
        IVGameEvent.RaiseEvent(IVGameEventEnum.ReplayStart);

        IVGameData.CurrentPlayer.ball.SetActive(true);
        IVGameData.CurrentPlayer.ball.transform.position = IVGameData.BallStartPosition;

        yield return IVYieldInstructionCache.WaitForSeconds(1f);

        // The index is advanced inside the body. Each fixed-update step turns the camera 16% of
        // the way toward the ball, so the view trails the ball's motion.
        for (int index = 0; index < IVGameData.ShotResult.BallPostions.Count;)
        {
            IVGameData.CurrentPlayer.ball.transform.position = IVGameData.ShotResult.BallPostions[index++];
            Vector3 direction = IVGameData.CurrentPlayer.ball.transform.position - _shotCam.transform.position;
            _shotCam.transform.rotation = Quaternion.Lerp(_shotCam.transform.rotation, Quaternion.LookRotation(direction), 0.16f);
            yield return IVYieldInstructionCache.WaitForFixedUpdate;
        }

        yield return IVYieldInstructionCache.WaitForSeconds(3f);
        // Cleared so that ShotDone, which checks this flag, does not start another replay.
        IVGameData.NeedReplay = false;
        IVGameEvent.RaiseEvent(IVGameEventEnum.ReplayDone);

        if (IVGameData.CurrentPlayer.holeEnd)
        {
            IVGameData.CurrentPlayer.ball.SetActive(false);
        }
        else
        {
            SetupNextShot();
        }

        StartCoroutine(SetupNextPlayer());
    }
    #endregion

    #region Game End Method
    protected virtual IEnumerator GameEnd()
    {
        yield return StartCoroutine(SpendCredit());
        IVGameEvent.RaiseEvent(IVGameEventEnum.GameEnd);
    }
    #endregion

    protected void SetupTargetPosition()
    {
        try
        {
            //그린일 경우
            if (IVGameData.CurrentPlayer.remainDistance <= IVGameData.CurrentPlayer.currentClub.targetDistance + 10f || IVGameData.CurrentPlayer.isPutt)
            {
                IVGameData.CurrentPlayer.targetPos = IVGameData.HolecupPosition;
            }

            //그린이 아닐 경우
            else
            {
                // A zero vector is taken as "not set", and the stop position is used instead.
                if(IVGameData.CurrentPlayer.nextImageCenterPos == Vector3.zero)
                {
                    IVGameData.CurrentPlayer.nextImageCenterPos = IVGameData.CurrentPlayer.stopBallPos;
                }
                Vector2 point = IVUtil.FindTargetPoint(IVUtil.ConvertVectorXZ(IVGameData.CurrentPlayer.stopBallPos), IVGameData.CurrentPlayer.currentClub.targetDistance, _holeAssetController.MapcenterPoints);
                // The target is a point on the course center line found from the ball's x/z
                // position and the club distance; y is left at 0.
                IVGameData.CurrentPlayer.targetPos = new Vector3(point.x, 0, point.y);
                Debug.Log($"TargetPosition({IVGameData.CurrentPlayer.targetPos})");
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed, so targetPos keeps its previous value.
            Debug.LogException(e);
        }
    }

    #region Factor Events
    protected virtual void OnHazrad()
    {
    }

    protected virtual void OnOB()
    {
    }

    protected virtual void OnMulligan()
    {
        // A mulligan restarts player selection without running SetupNextShot.
        StartCoroutine(SetupNextPlayer());
    }
    #endregion

    #region Shot Method (Need to inheritance)
    public abstract void RotateDirection(bool isRight);
    protected abstract void SetupNextShot();
    #endregion

    #region Setup Wind
    protected void SetupWindParameter()
    {
        (float, float) range = (1, 3);
        // The direction is rolled even when wind is off. The float Random.Range includes both
        // ends, so Medium gives a speed from 2 to 5. An option not listed keeps the default range
        // (1,3).
        IVGameData.WindDirection = UnityEngine.Random.Range(0f, 360f);

        switch (IVGameSettingManager.GM_WindStrength)
        {
            case GM_WindStrengthOption.None:
                {
                    IVGameData.WindSpeed = 0;
                    return;
                }
            case GM_WindStrengthOption.Light:
                {
                    range = (1, 3);
                    break;
                }
            case GM_WindStrengthOption.Medium:
                {
                    range = (2, 5);
                    break;
                }
            case GM_WindStrengthOption.Strong:
                {
                    range = (4, 8);
                    break;
                }
        }

        IVGameData.WindSpeed = UnityEngine.Random.Range(range.Item1, range.Item2);
    }
    #endregion

    #region Server Method
    protected IEnumerator SpendCredit()
    {
        // One credit is charged per player.
        int numOfPlayer = (int)IVGameSettingManager.GM_NumOfPlayer;
        int prevCredit = SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance;

        Api.UseCredit(IVConfig.IV_USE_CREDIT_REASON_GAME, IVConfig.IV_USE_CREDIT_TYPE_USER, numOfPlayer.ToString(), SingletonMonoBehaviour<IVUserManager>.Instance.UUID, SQGConnector.CONNECTED_DEVICE_SERIALNUMBER, (result) =>
        {
            if (result.IsSuccess)
            {
                // The local balance drops only on success. The WaitUntil below ends once the
                // balance is below prevCredit, so after a failure the coroutine keeps waiting
                // while the retry callback runs.
                SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance -= numOfPlayer;
                SingletonMonoBehaviour<IVUserActivityManager>.Instance.LogCreditChanged(prevCredit, SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance, $"Game - {SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentGCInfo.GolfCourseName}/h{SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum + 1}/{numOfPlayer}players");
            }
            else
            {
                SingletonMonoBehaviour<IVErrorManager>.Instance.RaiseError(new IVException(result.errorType, IVErrorWork.SpendCredit, result.request.Exception), new IVRetryCallback(() =>
                {
                    StartCoroutine(SpendCredit());
                }, IVRetryCallback.QuitType.GoToMain));
            }
        });

        yield return new WaitUntil(() => {
            return SingletonMonoBehaviour<IVUserManager>.Instance.CreditBalance < prevCredit;
        });
    }
    #endregion
}
