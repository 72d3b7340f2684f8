/*
 * Simulates golf shots for testing by writing values into the shared IVGameData.ShotData and
 * ClubData and then raising the Shot event. Shot uses whatever ShotData already holds, for example
 * values set through SetShotData. RandomShot first fills ShotData with random values. In both
 * cases ClubData is filled with random values half a second later, so handlers of the Shot event
 * still see the previous club data. ShotReady is cleared at each shot and set again only when the
 * InitializedScene event fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IVShotGenerator : MonoBehaviour
{
    private bool _shotReady;
    public bool ShotReady => _shotReady;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
    }

    private void OnInitializedScene()
    {
        _shotReady = true;
    }

    public void Shot()
    {
        // StartCoroutine runs the coroutine immediately up to its first yield, so MakeShot and the
        // Shot event finish before HG_Detect_Shot is called.
        StartCoroutine(ShotCoroutine());

        if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected)
        {
            IVHomeGolfManager.Instance.HG_Detect_Shot(0);
        }
    }

    public void RandomShot()
    {
        StartCoroutine(RandomShotCoroutine());

        if (SingletonMonoBehaviour<SQGConnector>.Instance.IsBLEConnected)
        {
            IVHomeGolfManager.Instance.HG_Detect_Shot(0);
        }
    }

    private IEnumerator RandomShotCoroutine()
    {
        _shotReady = false;

        float speed = Random.Range(30f, 60f);

        // The putt flag decides the speed range, 1 to 3.6 instead of 30 to 60. MakeShot later sets
        // IsPutt from the club type instead.
        if (IVGameData.CurrentPlayer.isPutt)
        {
            speed = Random.Range(1f, 3.6f);
        }

        float angle = Random.Range(8f, 22f);
        float dir = Random.Range(-3f, 3f);
        float spinRate = Random.Range(1000f, 4000f);
        float spinAxis = Random.Range(-3f, 3f);

        SetShotData(speed, angle, dir, spinRate, spinAxis);
        MakeShot();

        yield return IVYieldInstructionCache.WaitForSeconds(0.5f);

        MakeClubData();
    }

    private IEnumerator ShotCoroutine()
    {
        _shotReady = false; MakeShot();

        yield return IVYieldInstructionCache.WaitForSeconds(0.5f);

        MakeClubData();
    }

    public void SetShotData(float speed, float angle, float dir, float srate, float saxis)
    {
        IVGameData.ShotData.Speed = speed;
        IVGameData.ShotData.Angle = angle;
        IVGameData.ShotData.Direction = dir;
        IVGameData.ShotData.SpinRate = srate;
        IVGameData.ShotData.SpinAxis = saxis;
    }

    private void MakeClubData()
    {
        // Mixing an int and a float argument selects the float overload, so each value is a float
        // with both ends included, for example path in -5 to 5.
        float path = Random.Range(-5, 5f);
        float face = Random.Range(-5, 5f);
        float attack = Random.Range(-5, 15f);
        float loft = Random.Range(1, 10f);

        IVGameData.ClubData.IsValidPath = true;
        IVGameData.ClubData.IsValidFaceAngle = true;
        IVGameData.ClubData.IsValidAttackAngle = true;
        IVGameData.ClubData.IsValidDynamicLoft = true;

        IVGameData.ClubData.Path = path;
        IVGameData.ClubData.FaceAngle = face;
        IVGameData.ClubData.AttackAngle = attack;
        IVGameData.ClubData.DynamicLoft = loft;
    }

    private void MakeShot()
    {
        IVGameData.ShotData.IsValidSpeed = true;
        IVGameData.ShotData.IsValidSpinRate = true;
        IVGameData.ShotData.IsValidSpinAxis = true;
        IVGameData.ShotData.IsValidBackSpin = true;
        IVGameData.ShotData.IsValidSideSpin = true;
        IVGameData.ShotData.CalcSpins();

        // A shot counts as a putt only when the current club is a putter, whatever speed was
        // generated.
        IVGameData.ShotData.IsPutt = IVGameData.CurrentPlayer.currentClub.type == IVClubTypeEnum.Putter;

        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
    }
}
