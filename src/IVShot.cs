/*
 * Runs one golf ball's shot. When the Shot event fires, it reads the current player's lie, level
 * and remaining distance together with a copy of the shared shot data. It then applies the penalty
 * and level bonus and runs a putt or flight simulation. Outside data mode it also launches the
 * rigidbody. After launch, FixedUpdate steps the IVBallPhysics force calculation once per physics
 * frame until the ball is judged stopped. The component listens for Shot only while
 * IVGameData.CurrentPlayer.ball is this GameObject, and that listener is rewired on each SetPlayer
 * event.
 */
using UnityEngine;
using UnityEngine.Events;

public class IVShot : MonoBehaviour
{
    private IVLevelBonusCalculator _levelBonusCalculator = new IVLevelBonusCalculator();
    private IVShotPaneltyCalculator _shotPaneltyCalculator = new IVShotPaneltyCalculator();
    private IVShotSimulator _shotSimulator = new IVShotSimulator();

    private Rigidbody _rb = null;
    private IVBallPhysics _phy = null;
    private bool _start = false;
    private Vector3 _pdir = Vector3.zero;
    private Vector3 _cdir = Vector3.zero;
    /// <summary>
    /// This counts consecutive rolling frames in which the velocity turned by more than 150
    /// degrees.
    /// </summary>
    private int _pcdir_cnt = 0;

    /// <summary>
    /// This counts consecutive frames with speed below 0.2.
    /// </summary>
    private int _stop_count = 0;

    public bool useShotPanelty = false;
    public bool useLevelBonus = false;
    public UnityEvent<GameObject, RaycastHit> BallLandedOnTargetEvent = new UnityEvent<GameObject, RaycastHit>();

    /// <summary>
    /// This is the frame index passed to calc_Force, restarted at 0 by each Shot.
    /// </summary>
    private int _shot_frame_cnt = 0;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _start = false;
        // The simulations and the real launch all use this single physics instance.
        _phy = new IVBallPhysics(_rb, BallLandedOnTargetEvent);
        IVGameEvent.AddListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
    }

    void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetPlayer, OnSetPlayer);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
    }

    private void OnSetPlayer()
    {
        // Removing before adding keeps OnShot registered at most once, even if SetPlayer fires
        // repeatedly for the same ball.
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);

        if (IVGameData.CurrentPlayer.ball == gameObject) {
            IVGameEvent.AddListener(IVGameEventEnum.Shot,    OnShot);
        }
    }

    private void OnShot()
    {
        IVFieldChecker.MaskType lie = IVGameData.CurrentPlayer.BallFieldInfo.MaskType;
        LevelOption level = IVGameData.CurrentPlayer.level;
        float remainDistance = IVGameData.CurrentPlayer.remainDistance;
        float wspd = IVGameData.WindSpeed;

        // The clone lets spin clamping and bonuses change this shot without altering
        // IVGameData.ShotData.
        IVShotData shotData = (IVShotData)IVGameData.ShotData.Clone();

        Debug.Log($"[##] Shot:: {shotData.Speed}, {shotData.Angle}, {shotData.Direction}, {shotData.SpinRate}, {shotData.SpinAxis}, {shotData.BackSpin}, {shotData.SideSpin}");

        // Invalid speed, angle or direction cancels the shot, whereas invalid spin values below
        // are only zeroed.
        if (shotData.IsValidSpeed == false || shotData.IsValidAngle == false || shotData.IsValidDirection == false)
        {
            return;
        }

        if (shotData.IsValidSpinAxis == false)
        {
            shotData.SpinAxis = 0;
        }

        if (shotData.IsValidSpinRate == false)
        {
            shotData.SpinRate = 0;
        }

        if (useShotPanelty)
        {
            _shotPaneltyCalculator.ShotPanelty(_phy, (int)lie, remainDistance, IVGameData.CurrentPlayer.isTeeShot);
        }
        else
        {
            _phy.SetShotPanelty(1.0f);
        }

        if (useLevelBonus)
        {
            // wspd is passed by ref, so the bonus can change the wind used for simulation and
            // launch while IVGameData.WindSpeed stays as it was.
            _levelBonusCalculator.LevelBonus(remainDistance, lie, shotData, ref wspd, shotData.IsPutt, (int)level);
        }

        if (shotData.IsPutt)
        {
            // Putts build a mesh only outside data mode, whereas flight simulation always passes
            // true.
            SimulatePutt(IVGameData.BallStartPosition, IVGameData.TargetPosition, shotData, wspd, IVGameData.WindDirection, IVGameData.RotateDirection, !IVGameData.IsDataMode);
        }
        else
        {
            SimulateFlight(IVGameData.BallStartPosition, IVGameData.TargetPosition, shotData, wspd, IVGameData.WindDirection, IVGameData.RotateDirection, true);
        }

        Debug.Log($"[##] After Bonus:: {shotData.Speed}, {shotData.Angle}, {shotData.Direction}, {shotData.SpinRate}, {shotData.SpinAxis}, {shotData.BackSpin}, {shotData.SideSpin}");

        // In data mode only the simulation runs and the ball is never launched.
        if (!IVGameData.IsDataMode)
        Shot(IVGameData.TargetPosition, shotData, IVGameData.RotateDirection, wspd, IVGameData.WindDirection, shotData.IsPutt);
    }

    void FixedUpdate()
    {
        if (_start == false)
            return;

        // sqrMagnitude 0.04 means a speed of 0.2. On the 31st consecutive slow frame the ball is
        // stopped.
        if (_rb.velocity.sqrMagnitude < 0.04f)
        {
            _stop_count++;
            if (_stop_count > 30)
            {
                StopBall();
                return;
            }
        }
        else
        {
            _stop_count = 0;
        }

        // The reversal check runs only while the static roll flag is 1. Six consecutive frames
        // turning past 150 degrees from the previous velocity stop a ball that is oscillating back
        // and forth.
        if (IVBallPhysics._shot_roll_start == 1)
        {
            _cdir = _rb.velocity;

            float dv = _cdir.x * _pdir.x + _cdir.y * _pdir.y + _cdir.z * _pdir.z;
            float dist = _cdir.magnitude * _pdir.magnitude;
            float angle;

            // A zero previous or current velocity would divide by zero; this happens on the first
            // check, because _pdir starts as zero.
            if (dist == 0)
                angle = 0;
            else
                angle = Mathf.Acos(dv / dist) * Mathf.Rad2Deg;

            angle = Mathf.Abs(angle);

            if (angle > 150)
                _pcdir_cnt++;
            else
                _pcdir_cnt = 0;

            if (_pcdir_cnt > 5)
            {
                StopBall();
                return;
            }

            _pdir = _cdir;
        }

        // This runs after the stop checks, so a frame that stops the ball applies no force.
        _phy.calc_Force(_shot_frame_cnt++);
    }

    #region Public Methods

    public IVShotResult SimulateFlight(Vector3 startPos, Vector3 targetPos, IVShotData shotData, float wspd, float wdir, float deg, bool ismesh)
    {
        return _shotSimulator.SimulateFlight(_phy, startPos, targetPos, shotData, wspd, wdir, deg, 0, ismesh);
    }

    public IVShotResult SimulatePutt(Vector3 startPos, Vector3 targetPos, IVShotData shotData, float wspd, float wdir, float deg, bool ismesh)
    {
        return _shotSimulator.SimulatePutt(_phy, startPos, targetPos, shotData, wspd, wdir, deg, 0, ismesh);
    }

    public bool HasBallStopped()
    {
        // This is also true before any shot, because _start starts false.
        return !_start;
    }

    public void StopBall()
    {
        _rb.Sleep();
        _start = false;
    }


    public void Shot(Vector3 targetPos, IVShotData shotData, float deg, float wspd, float wdir, bool isPutt)
    {
        // Velocities are cleared and constraints freed before new input. Drag is zeroed only for
        // full shots, so putts keep the rigidbody's existing drag.
        InitRigidBody(isPutt);

        if (!isPutt)
        {
            Vector3 dir = calc_dir(_rb.transform.position, targetPos, shotData.Direction, shotData.Angle, shotData.Speed, deg);

            _phy.set_Input(dir, shotData.SpinRate, shotData.SpinAxis, wspd, wdir, shotData.Speed, isPutt);
        }
        else
        {
            // For a putt, the 3D ball-to-target direction is turned deg degrees about the world Y
            // axis.
            Vector3 dir = (targetPos - _rb.transform.position).normalized;
            Vector3 dir2 = Quaternion.Euler(0, deg, 0) * dir;

            _phy.set_input_putt(shotData.Speed, shotData.Direction, dir2);
        }

        _stop_count = 0;
        _shot_frame_cnt = 0;
        _start = true;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Flattens ball and target to the XZ plane and turns the aim by deg, then by the shot
    /// direction. It then pitches the result by angle about a horizontal axis perpendicular to it
    /// and scales by speed. Example: target straight along +Z with deg 0, dir 0, angle 30 and speed
    /// 50 gives about (0, 25, 43.3).
    /// </summary>
    private Vector3 calc_dir(Vector3 bpos, Vector3 tpos, float dir, float angle, float speed, float deg)
    {
        Vector3 up;

        Vector3 tb1 = bpos;
        Vector3 tt1 = tpos;

        tb1.y = 0.0f;
        tt1.y = 0.0f;

        Vector3 tdir = (tt1 - tb1).normalized;
        tdir = Quaternion.AngleAxis(deg, Vector3.up) * tdir;

        Vector3 dir2 = Quaternion.AngleAxis(dir, Vector3.up) * tdir;

        up.x = -dir2.z;
        up.y =  dir2.y;
        up.z =  dir2.x;

        return Quaternion.AngleAxis(angle, up) * dir2 * speed;
    }

    private void InitRigidBody(bool isPutt)
    {
        _rb.velocity = Vector3.zero;
        _rb.angularVelocity = Vector3.zero;
        _rb.constraints = RigidbodyConstraints.None;

        if (!isPutt)
        {
            _rb.drag = 0;
        }
    }

    #endregion Private Methods
}
