/*
 * Keeps each player's per-hole state in its player info asset in step with game events, and picks
 * who plays next. Shot saves a copy of the shooter for mulligans and OB restores, then counts the
 * stroke. Ball stop, moved stop, OB and hazard update position, putt state and penalties, and shot
 * done applies auto-putt and the double-par limit. Hole in and concede end the hole and award
 * points, and hole out turns strokes into the hole score. OnSetHole must run before each hole to
 * reset players and place balls on their tees.
 */
using System.Collections.Generic;
using UnityEngine;

public class IVPlayerController : MonoBehaviour
{
    [SerializeField]
    private Camera _shotCam;

    [SerializeField]
    private IVHoleAssetController _holeAssetController;

    [Space]
    public List<IVPlayerInfoSO> playerInfo;

    private IVPlayerInfoSO _previousPlayer;
    public IVPlayerInfoSO PreviouPlayer => _previousPlayer;

    /// <summary>
    /// Separate instance, created in Awake, into which OnShot copies the shooter's state;
    /// UseMulligan and OnOB read from it.
    /// </summary>
    private IVPlayerInfoSO _previousPlayerData;

    /// <summary>
    /// Set once every unfinished player is putting in alternating order; from then on the current
    /// putter keeps playing until holed. OnSetHole clears it.
    /// </summary>
    private bool _isPuttingRelay = false;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.AddListener(IVGameEventEnum.HoleOut, OnHoleOUt);
        IVGameEvent.AddListener(IVGameEventEnum.BallStop, OnStopBall);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.AddListener(IVGameEventEnum.OB, OnOB);
        IVGameEvent.AddListener(IVGameEventEnum.Hazard, OnHazard);
        IVGameEvent.AddListener(IVGameEventEnum.MoveStopBall, OnMoveStopBall);
        IVGameEvent.AddListener(IVGameEventEnum.HoleIn, OnHoleIn);
        IVGameEvent.AddListener(IVGameEventEnum.Concede, OnConcede);

        _previousPlayerData = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
        IVGameEvent.RemoveListener(IVGameEventEnum.HoleOut, OnHoleOUt);
        IVGameEvent.RemoveListener(IVGameEventEnum.BallStop, OnStopBall);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.RemoveListener(IVGameEventEnum.OB, OnOB);
        IVGameEvent.RemoveListener(IVGameEventEnum.Hazard, OnHazard);
        IVGameEvent.RemoveListener(IVGameEventEnum.MoveStopBall, OnMoveStopBall);
        IVGameEvent.RemoveListener(IVGameEventEnum.HoleIn, OnHoleIn);
        IVGameEvent.RemoveListener(IVGameEventEnum.Concede, OnConcede);

        for (int i = 0; i < playerInfo.Count; i++)
        {
            playerInfo[i].Reset();
        }
    }

    private void Start()
    {
        // Walks the list backwards so that removing a non-playing entry does not skip the next
        // one.
        for (int i = playerInfo.Count - 1; i >= 0; i--)
        {
            if(playerInfo[i].isPlaying)
            {
                playerInfo[i].Init(_shotCam);
                playerInfo[i].ivShot.useShotPanelty = true;
                playerInfo[i].ivShot.useLevelBonus = true;

                // Guarantees a slot for each of 18 holes, because scores are stored by hole
                // number.
                if (playerInfo[i].scoreArray == null || playerInfo[i].scoreArray.Length < CommonConstants.NUMBER_OF_HOLES_18)
                {
                    playerInfo[i].scoreArray = new int[CommonConstants.NUMBER_OF_HOLES_18];
                }

                playerInfo[i].ball.transform.SetParent(transform);
                playerInfo[i].ball.SetActive(false);
            }
            else
            {
                playerInfo.RemoveAt(i);
            }
        }
    }

    // NOTE: recover player data before shot
    public void UseMulligan()
    {
        // No snapshot exists before the first shot of a hole, because OnSetHole clears it.
        if(_previousPlayer == null)
        {
            return;
        }

        IVGameData.CurrentPlayer = _previousPlayer;
        // The copy back runs before the mulligan fields are set, so it cannot overwrite them;
        // stroke count and positions return to their pre-shot values.
        IVGameData.CurrentPlayer.Copy(_previousPlayerData);

        IVGameData.CurrentPlayer.useMulligan = true;
        IVGameData.CurrentPlayer.mulligan -= 1;

        IVGameData.CurrentPlayer.ball.transform.position = IVGameData.CurrentPlayer.stopBallPos;

        IVGameEvent.RaiseEvent(IVGameEventEnum.Mulligan);

        IVGameData.ShotResult.Reset();
        IVGameData.SimulationResult.Reset();
    }

    public void OnSetHole()
    {
        for (int i = 0; i < playerInfo.Count; i++)
        {
            playerInfo[i].isTeeShot = true;
            playerInfo[i].holeEnd = false;
            playerInfo[i].ball.SetActive(false);
            playerInfo[i].shotCount = 0;
            playerInfo[i].isPutt = false;
            playerInfo[i].useMulligan = false;

            playerInfo[i].newHolePos = IVGameData.HolecupPosition;

            // NOTE: after 2021. 12. 15 set target pos as holecup position for normalize the wind direction
            playerInfo[i].targetPos = IVGameData.HolecupPosition;

            Vector3 teePos = _holeAssetController.GetTeePosition(playerInfo[i].tee);

            if (IVSceneController.Is3DScene == false)
            {
                Vector3 result = Vector3.zero;
                // Outside 3D scenes, the tee snaps to a spot found for this course, and that
                // spot's URL and image center are kept for the next shot.
                string url = IVSingleton<IVSpotFinder>.Instance.FindSpot(teePos, true, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CourseNum, ref result, false);
                teePos = result;
                playerInfo[i].nextImageCenterPos = result;
                playerInfo[i].nextShotURL = url;
            }

            // Ball height is the field height plus the ball radius, so the ball rests on the
            // surface.
            IVFieldChecker.GetFieldMask(teePos, (height) =>
            {
                teePos.y = height + IVGlobalConstants.IV_BALL_RADIUS;
            });

            playerInfo[i].ball.transform.position = teePos;

            // Remaining distance ignores height and measures only in the XZ plane.
            playerInfo[i].remainDistance = IVUtil.DistanceXZ(playerInfo[i].ball.transform.position, IVGameData.HolecupPosition);
            playerInfo[i].stopBallPos = teePos;

            playerInfo[i].nextShotUseCubemap = true;
        }

        _previousPlayer = null;
        _isPuttingRelay = false;
    }

    private void OnHoleOUt()
    {
        // Score is strokes relative to par, capped at par over. With par 4, 9 strokes give 5, so
        // strokes become 8 and the score becomes 4.
        int score = IVGameData.CurrentPlayer.shotCount - SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar;

        if (score > SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar)
        {
            IVGameData.CurrentPlayer.shotCount = (SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar * 2);
            IVGameData.CurrentPlayer.score = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar;
        }
        else
        {
            IVGameData.CurrentPlayer.score = score;
        }

        // HoleNum serves as a zero-based index; indices below 9 add to subTotal9 and the rest add
        // to subTotal18.
        IVGameData.CurrentPlayer.scoreArray[SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum] = IVGameData.CurrentPlayer.score;
        IVGameData.CurrentPlayer.totalScore += IVGameData.CurrentPlayer.score;
        IVGameData.CurrentPlayer.totalShotCount += IVGameData.CurrentPlayer.shotCount;

        if(SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum < CommonConstants.NUMBER_OF_HOLES_9)
        {
            IVGameData.CurrentPlayer.subTotal9 += IVGameData.CurrentPlayer.shotCount;
        }
        else
        {
            IVGameData.CurrentPlayer.subTotal18 += IVGameData.CurrentPlayer.shotCount;
        }
    }
    
    private void OnShot()
    {
        _previousPlayer = IVGameData.CurrentPlayer;
        // The snapshot is taken before the stroke is counted, so a mulligan or an OB restore
        // starts from the pre-shot state.
        _previousPlayerData.Copy(_previousPlayer);

        IVGameData.CurrentPlayer.prevBallPos = IVGameData.BallStartPosition;
        IVGameData.CurrentPlayer.prevTargetPos = IVGameData.TargetPosition;

        IVGameData.CurrentPlayer.shotCount++;
    }

    private void OnStopBall()
    {
        IVGameData.CurrentPlayer.isTeeShot = false;
        IVGameData.CurrentPlayer.stopBallPos = IVGameData.ShotResult.StopPosition;
        IVGameData.CurrentPlayer.remainDistance = IVUtil.DistanceXZ(IVGameData.CurrentPlayer.stopBallPos, IVGameData.HolecupPosition);

        // A ball that stops on the green or apron makes the next shot a putt.
        IVGameData.CurrentPlayer.isPutt = ((IVGameData.CurrentPlayer.BallFieldInfo.MaskType == IVFieldChecker.MaskType.MT_GREEN)
            || (IVGameData.CurrentPlayer.BallFieldInfo.MaskType == IVFieldChecker.MaskType.MT_APRON));
    }

    private void OnOB()
    {   
        // An OB on the first stroke sends the player back to the tee.
        if (IVGameData.CurrentPlayer.shotCount == 1)
        {
            IVGameData.CurrentPlayer.isTeeShot = true;
        }

        // INFO : OB +2
        IVGameData.CurrentPlayer.shotCount++;

        // OnShot has already counted the stroke, so with this penalty an OB shot costs two. With
        // par 4, reaching 7 ends the hole and records 8.
        if (IsDoublePar(IVGameData.CurrentPlayer.shotCount, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar))
        {
            IVGameData.CurrentPlayer.shotCount = (SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar * 2);
            IVGameData.CurrentPlayer.holeEnd = true;
            IVGameEvent.RaiseEvent(IVGameEventEnum.HoleOut);
        }
        else
        {
            // Otherwise the ball returns to where it lay before the shot, using the snapshot taken
            // in OnShot.
            IVGameData.CurrentPlayer.stopBallPos = _previousPlayerData.stopBallPos;
            IVGameData.CurrentPlayer.remainDistance = _previousPlayerData.remainDistance;
            IVGameData.CurrentPlayer.targetPos = _previousPlayerData.targetPos;
            StartCoroutine(IVSoundManager.FieldSoundPlay(15));
        }
    }

    private void OnHazard()
    {
        IVGameData.CurrentPlayer.shotCount++;

        if (IsDoublePar(IVGameData.CurrentPlayer.shotCount, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar))
        {
            IVGameData.CurrentPlayer.shotCount = (SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar * 2);
            IVGameData.CurrentPlayer.holeEnd = true;
            IVGameEvent.RaiseEvent(IVGameEventEnum.HoleOut);
        }
        else
        {
            // Unlike OB, a hazard leaves the ball at its new stop position and only adds the
            // penalty stroke.
            OnMoveStopBall();
            StartCoroutine(IVSoundManager.FieldSoundPlay(16));
        }
    }

    private void OnMoveStopBall()
    {
        IVGameData.CurrentPlayer.stopBallPos = IVGameData.ShotResult.StopPosition;
        IVGameData.CurrentPlayer.remainDistance = IVUtil.DistanceXZ(IVGameData.CurrentPlayer.stopBallPos, IVGameData.HolecupPosition);
    }

    private void OnShotDone()
    {
        // A hole already ended by OB, hazard, hole in or concede takes no further action here.
        if (IVGameData.CurrentPlayer.holeEnd)
        {
            return;
        }

        // With auto-putt on, a ball on the green or apron is finished with two more strokes.
        if(IVGameSettingManager.GM_AutoPutt == OnOffOption.On && IVGameData.CurrentPlayer.isPutt)
        {
            IVGameData.CurrentPlayer.shotCount += 2;
            IVGameData.CurrentPlayer.holeEnd = true;
            IVGameEvent.RaiseEvent(IVGameEventEnum.HoleOut);
        }
        else if (IsDoublePar(IVGameData.CurrentPlayer.shotCount, SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar))
        {
            IVGameData.CurrentPlayer.shotCount = (SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar * 2);
            IVGameData.CurrentPlayer.holeEnd = true;
            IVGameEvent.RaiseEvent(IVGameEventEnum.HoleOut);
        }
        else
        {
            // OB and hazard play their own field sounds, so only ordinary stops play the sound for
            // the lie type.
            if(IVGameData.CurrentPlayer.BallFieldInfo.IsOB == false && IVGameData.CurrentPlayer.BallFieldInfo.IsHazard == false)
            {
                StartCoroutine(IVSoundManager.FieldSoundPlay((int)IVGameData.CurrentPlayer.BallFieldInfo.MaskType));
            }
        }
    }

    private void OnHoleIn()
    {
        IVGameData.CurrentPlayer.holeEnd = true;

        // A replay is requested only for a hole finished under par with auto-putt off; with par 4,
        // holing out in 3 requests one.
        IVGameData.NeedReplay = (IVGameData.CurrentPlayer.shotCount < SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar)
            && (IVGameSettingManager.GM_AutoPutt == OnOffOption.Off);

        IVGameEvent.RaiseEvent(IVGameEventEnum.HoleOut);

        EarnPoint();
    }

    private void OnConcede()
    {
        // The conceded putt counts as one stroke.
        IVGameData.CurrentPlayer.shotCount += 1;

        // This reads NeedReplay as it was before the concede, so a replay that was already
        // requested turns the flag off.
        IVGameData.NeedReplay = IVGameData.CurrentPlayer.shotCount < SingletonMonoBehaviour<IVGolfCourseManager>.Instance.CurrentHolePar
            && !IVGameData.NeedReplay
            && (IVGameSettingManager.GM_AutoPutt == OnOffOption.Off);

        IVGameData.CurrentPlayer.holeEnd = true;
        IVGameEvent.RaiseEvent(IVGameEventEnum.HoleOut);

        EarnPoint();
    }

    public IVPlayerInfoSO GetNextPlayer()
    {
        // In continuous order a player keeps hitting until holed, and then the farthest unfinished
        // player follows.
        if(IVGameSettingManager.GM_PlayerOrder == GM_PlayerOrderOption.Continuous)
        {
            if(IVGameData.CurrentPlayer != null && !IVGameData.CurrentPlayer.holeEnd)
            {
                return IVGameData.CurrentPlayer;
            }
            else
            {
                return GetFarthestPlayer();
            }
        }
        else
        {
            // In the other order, the farthest player plays each shot until all unfinished players
            // are putting. The check below runs on each call until it passes, and the call that
            // sets the relay still returns the farthest player.
            if(_isPuttingRelay)
            {
                if(!IVGameData.CurrentPlayer.holeEnd)
                {
                    return IVGameData.CurrentPlayer;
                }
            }
            else
            {
                _isPuttingRelay = true;

                for (int i = 0; i < playerInfo.Count; i++)
                {
                    if(!playerInfo[i].isPutt && !playerInfo[i].holeEnd)
                    {
                        _isPuttingRelay = false;
                        break;
                    }
                }
            }

            return GetFarthestPlayer();
        }
    }

    private IVPlayerInfoSO GetFarthestPlayer()
    {
        // Sorting reorders playerInfo itself.
        playerInfo.Sort(Compare);
        // Unfinished players sort first, so a finished player is returned only when every player
        // is finished; an empty list throws.
        return playerInfo[0];
    }

    /// <summary>
    /// Orders unfinished before finished, non-putters before putters, farther before nearer, and
    /// higher hole score before lower, then falls back to earlier holes.
    /// </summary>
    private int Compare(IVPlayerInfoSO x, IVPlayerInfoSO y)
    {
        if (x.holeEnd == false && y.holeEnd == true) return -1;
        if (x.holeEnd == true && y.holeEnd == false) return 1;

        if (x.isPutt == false && y.isPutt == true) return -1;
        if (x.isPutt == true && y.isPutt == false) return 1;

        if (x.remainDistance > y.remainDistance) return -1;
        if (x.remainDistance < y.remainDistance) return 1;

        if (x.score < y.score) return 1;
        if (x.score > y.score) return -1;

        if (x.score == y.score)
        {
            // A tie on score goes to whoever scored lower on the most recent earlier hole where
            // the two differ, and then to the lower ID.
            if (ComparePreviousHoleShot(x, y))
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        return 1;
    }

    private bool ComparePreviousHoleShot(IVPlayerInfoSO x, IVPlayerInfoSO y)
    {
        // Walks back from the hole before the current one; on the first hole the loop does not run
        // and ID decides.
        int holeIdx = SingletonMonoBehaviour<IVGolfCourseManager>.Instance.HoleNum - 1;
        while (holeIdx >= 0)
        {
            if (x.scoreArray[holeIdx] < y.scoreArray[holeIdx])
            {
                return true;
            }
            else if (x.scoreArray[holeIdx] > y.scoreArray[holeIdx])
            {
                return false;
            }
            else
            {
                holeIdx--;
            }
        }

        return (holeIdx == -1 && x.ID < y.ID);
    }

    protected bool IsDoublePar(int shotCount, int holePar)
    {
        // True from one stroke below double par, which is 7 strokes with par 4, and only while the
        // hole is still open; callers then set strokes to 8.
        return shotCount >= (holePar * 2 - 1) && !IVGameData.CurrentPlayer.holeEnd;
    }

    // NOTE: earn point by hole score
    private void EarnPoint()
    {
        // NOTE: earn point only logined user and only player 1
        if(!SingletonMonoBehaviour<IVUserManager>.Instance.IsGuest && (IVGameData.CurrentPlayer.ID == 0))
        {
            // Points depend on score relative to par: +1 gives 3, par gives 7, -1 gives 20 and -2
            // or better gives 50. A score of +2 or worse earns nothing and is not reported.
            int point = 0;
            string details = string.Empty;
            if (IVGameData.CurrentPlayer.score == 1)
            {
                point = 3;
                details = "Boggy";
            }
            else if (IVGameData.CurrentPlayer.score == 0)
            {
                point = 7;
                details = "Par";
            }
            else if (IVGameData.CurrentPlayer.score == -1)
            {
                point = 20;
                details = "Birdie";
            }
            else if (IVGameData.CurrentPlayer.score <= -2)
            {
                point = 50;
                details = "Eagle";
            }

            if (point != 0)
            {
                SingletonMonoBehaviour<IVUserManager>.Instance.EarnPoint(details, point);
                IVGameData.CurrentPlayer.earnPoints += point;
            }
        }
    }
}
