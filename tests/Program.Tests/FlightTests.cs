using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using Object = UnityEngine.Object;
using Xunit;

// Flight and putt, the lie under the ball, the lie penalty and the random cup, through
// the player's ball (IVPlayerInfoSO.Init of a prefab with IVBallController, Rigidbody and IVShot)
// on a flat course mesh: rough behind the tee, fairway, a 14 x 14 green at z 500; an OB mesh
// tagged "Map" over |x| <= 40 and "Hazard" beyond x 40.
public class FlightTests : IDisposable
{
    const float Dt = 0.02f;
    static readonly Vector3 Tee = Vector3.zero, Rough = new Vector3(0, 0, -15), GreenStart = new Vector3(0, 0, 495);
    readonly List<GameObject> built = new List<GameObject>();
    readonly IVPlayerInfoSO player;
    readonly GameObject dataChecker;
    bool shotDone;

    public FlightTests()
    {
        TestHost.NewDataFolder();
        if (Object.FindObjectOfType<IVGameSettingManager>() == null)
            HostObjects.Build(typeof(IVGameSettingManager), "IVGameSettingManager", false);
        // The Intro scene's sound manager: the ball's landing stops the flight sound.
        if (Object.FindObjectOfType<IVSoundManager>() == null)
            HostObjects.Build(typeof(IVSoundManager), "IVSoundManager", false);
        var course = Mesh("Onemesh", "Untagged",
            ("Fairway", new[] { (-60f, 60f, -5f, 493f), (-60f, 60f, 507f, 700f), (-60f, -7f, 493f, 507f), (7f, 60f, 493f, 507f) }),
            ("Green", new[] { (-7f, 7f, 493f, 507f) }),
            ("Rough", new[] { (-60f, 60f, -30f, -5f) }));
        Mesh("OBmesh", "Map", ("Map", new[] { (-40f, 40f, -30f, 700f) }));
        Mesh("OBmesh", "Hazard", ("Hazard", new[] { (40f, 60f, -30f, 700f) }));
        IVFieldChecker.SetHoleOneMesh(course);

        var prefab = HostObjects.Build(typeof(IVBallController), "Ball", true);
        prefab.AddComponent<MeshRenderer>();
        // The ball body as the prefab holds it: the flight forces include gravity and the ball's mass; a golf-ball sphere rolls on the ground.
        var body = prefab.AddComponent<Rigidbody>();
        body.mass = 0.04593f;
        body.useGravity = false;
        prefab.AddComponent<SphereCollider>().radius = 0.02135f;
        prefab.AddComponent<IVShot>();
        built.Add(prefab);
        player = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        // The ball prefab that the player asset refers to.
        typeof(IVPlayerInfoSO).GetField("_ballPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(player, prefab);
        // The scene's shot camera, behind the tee: the landing sound is set by the distance to it.
        var cam = new GameObject("ShotCam").AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 2, -10);
        built.Add(cam.gameObject);
        player.Init(cam);
        built.Add(player.ball);
        // The driving range's data-mode checker: it turns the simulation into the shot result.
        built.Add(dataChecker = HostObjects.Build(typeof(IVShotCheckerDataMode), "DataModeShotChecker", false));
        IVGameData.CurrentPlayer = player;
        IVGameEvent.RaiseEvent(IVGameEventEnum.SetPlayer);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
    }

    public void Dispose()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
        // Another current player: the ball's IVShot stops listening for Shot.
        IVGameData.CurrentPlayer = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        IVGameEvent.RaiseEvent(IVGameEventEnum.SetPlayer);
        foreach (var g in built) Object.Destroy(g);
        HostLoop.Step(Dt);
        IVGameData.Reset();
    }

    void OnShotDone() => shotDone = true;

    GameObject Mesh(string layer, string tag, params (string material, (float x0, float x1, float z0, float z1)[] quads)[] parts)
    {
        var mesh = new Mesh();
        var verts = new List<Vector3>();
        var tris = new List<int[]>();
        foreach (var part in parts)
        {
            var t = new List<int>();
            foreach (var (x0, x1, z0, z1) in part.quads)
            {
                int i = verts.Count;
                verts.AddRange(new[] { new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, 0, z0) });
                t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            tris.Add(t.ToArray());
        }
        mesh.vertices = verts.ToArray();
        for (int s = 0; s < tris.Count; s++) mesh.SetTriangles(tris[s], s);
        var go = new GameObject(layer + "_" + tag) { layer = IVUtil.FindLayerIndex(layer), tag = tag };
        go.AddComponent<MeshCollider>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterials = Array.ConvertAll(parts, p => new Material((Shader)null) { name = p.material });
        built.Add(go);
        return go;
    }

    class Result { public float Apex, Carry, Total, Run, Side, Landing; public Vector3 Start, Stop; public int Points; }

    static Result Read(IVShotResult r) => new Result
    {
        Apex = r.ApexHeight, Carry = r.CarryDistance, Total = r.TotalDistance, Run = r.RunDistance, Side = r.SideError,
        Landing = r.LandingAngle, Start = r.StartPosition, Stop = r.StopPosition, Points = r.BallPostions.Count
    };

    // Places the ball as a scene's InitializeScene does, lets one frame read its lie, then shoots.
    // Full shots run in data mode (IVShotCheckerDataMode copies the simulation into ShotResult once
    // the club data follows); putts, as in the putting scene, in graphic mode, read from SimulationResult.
    // live: graphic mode, the ball body flies and IVShotChecker follows it.
    Result Shoot(Vector3 start, float speed, float angle, float spin, float axis = 0, float dir = 0, float wind = 0, float windDir = 0, bool putt = false, bool live = false)
    {
        IVGameData.IsDataMode = !putt && !live;
        IVGameData.BallStartPosition = IVUtil.GetFieldBallPosition(start);
        IVGameData.TargetPosition = IVGameData.HolecupPosition = start + Vector3.forward * (putt ? 5 : 200);
        IVGameData.WindSpeed = wind;
        IVGameData.WindDirection = windDir;
        player.ball.transform.position = IVGameData.BallStartPosition;
        HostLoop.Step(Dt);
        var shot = IVGameData.ShotData;
        shot.Speed = speed; shot.Angle = angle; shot.Direction = dir; shot.SpinRate = spin; shot.SpinAxis = axis; shot.IsPutt = putt;
        shotDone = false;
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        if (putt) return Read(IVGameData.SimulationResult);
        HostLoop.Step(Dt);
        IVGameData.ClubData.DynamicLoft = angle + 4;
        for (int i = 0; i < (live ? 1500 : 50) && !shotDone; i++) HostLoop.Step(Dt);
        Assert.True(shotDone, "ShotDone");
        return Read(IVGameData.ShotResult);
    }

    [Fact]
    public void LieHeightAndBoundsUnderTheBall()
    {
        IVBallFieldInfo At(Vector3 p)
        {
            player.ball.transform.position = p;
            HostLoop.Step(Dt);
            return player.BallFieldInfo;
        }
        var fairway = At(new Vector3(10, 2.5f, 100));
        Assert.Equal((IVFieldChecker.MaskType.MT_FAIRWAY, false, false), (fairway.MaskType, fairway.IsOB, fairway.IsHazard));
        Assert.Equal(2.5f, fairway.Height, 3);
        Assert.Equal(IVFieldChecker.MaskType.MT_GREEN, At(new Vector3(6, 0, 500)).MaskType);
        Assert.Equal(IVFieldChecker.MaskType.MT_FAIRWAY, At(new Vector3(8, 0, 500)).MaskType);
        Assert.Equal(IVFieldChecker.MaskType.MT_ROUGH, At(Rough).MaskType);
        var hazard = At(new Vector3(50, 0, 100));
        Assert.Equal((true, false), (hazard.IsHazard, hazard.IsOB));
        // Where no OB mesh lies the ball is out of bounds; off the course there is no lie.
        Assert.True(At(new Vector3(-50, 0, 100)).IsOB);
        Assert.Equal(IVFieldChecker.MaskType.MT_OTHER, At(new Vector3(0, 0, 800)).MaskType);
    }

    [Fact]
    public void ShotReportsApexCarryRunSideErrorAndLandingAngle()
    {
        var simulated = 0;
        UnityEngine.Events.UnityAction count = () => simulated++;
        IVGameEvent.AddListener(IVGameEventEnum.ShotSimulated, count);
        var r = Shoot(Tee, speed: 50, angle: 16, spin: 6000);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotSimulated, count);
        Assert.Equal(1, simulated);
        Assert.Equal(IVGameData.BallStartPosition, r.Start);
        Assert.InRange(r.Apex, 18, 35);
        Assert.InRange(r.Carry, 125, 165);
        Assert.InRange(r.Landing, 35, 55);
        Assert.InRange(r.Run, 1, 20);
        Assert.Equal(r.Total - r.Carry, r.Run, 3);
        Assert.Equal(r.Total, Vector3.Distance(r.Start, r.Stop), 1);
        Assert.InRange(r.Side, -0.1f, 0.1f);
        Assert.True(r.Points > 100);
    }

    // The sensor's valid flags: a shot without a valid speed is dropped; an invalid spin rate flies as no spin.
    [Fact]
    public void ShotWithoutAValidSpeedIsDroppedAndAnInvalidSpinFliesAsNone()
    {
        var simulated = 0;
        UnityEngine.Events.UnityAction count = () => simulated++;
        IVGameEvent.AddListener(IVGameEventEnum.ShotSimulated, count);
        var s = IVGameData.ShotData;
        try
        {
            s.IsValidSpeed = false;
            IVGameData.BallStartPosition = IVUtil.GetFieldBallPosition(Tee);
            s.Speed = 50; s.Angle = 16; s.SpinRate = 6000;
            IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
            for (int i = 0; i < 10; i++) HostLoop.Step(Dt);
            Assert.Equal(0, simulated);
            s.IsValidSpeed = true;
            s.IsValidSpinRate = false;
            var bad = Shoot(Tee, 50, 16, 6000);
            s.IsValidSpinRate = true;
            var none = Shoot(Tee, 50, 16, 0);
            Assert.Equal(none.Carry, bad.Carry, 2);
            Assert.Equal(2, simulated);
        }
        finally { s.IsValidSpeed = s.IsValidSpinRate = true; IVGameEvent.RemoveListener(IVGameEventEnum.ShotSimulated, count); }
    }

    [Fact]
    public void LiveShotFliesLandsRollsAndStopsWhereTheSimulationSays()
    {
        dataChecker.SetActive(false);
        built.Add(HostObjects.Build(typeof(IVShotChecker), "ShotChecker", false));
        var live = Shoot(Tee, 50, 16, 6000, axis: 5, live: true);
        var sim = Read(IVGameData.SimulationResult);
        Assert.InRange(live.Carry, sim.Carry * 0.95f, sim.Carry * 1.05f);
        Assert.InRange(live.Apex, sim.Apex * 0.95f, sim.Apex * 1.05f);
        Assert.InRange(live.Total, sim.Total - 2, sim.Total + 2);
        Assert.InRange(live.Run, 1, sim.Run * 2);
        Assert.True(live.Side < -0.5f && sim.Side < -0.5f, $"{live.Side} / {sim.Side}");
        Assert.True(player.ivShot.HasBallStopped());
        Assert.Equal(0.02135f, live.Stop.y, 2);
        Assert.Equal(IVFieldChecker.MaskType.MT_FAIRWAY, player.BallFieldInfo.MaskType);
    }

    [Fact]
    public void FasterShotCarriesFartherWindAndSpinAxisBendItTheirWay()
    {
        var soft = Shoot(Tee, 40, 14, 4000);
        var hard = Shoot(Tee, 65, 14, 4000);
        Assert.True(hard.Carry > soft.Carry + 30, $"{soft.Carry} -> {hard.Carry}");
        Assert.True(hard.Total > soft.Total);
        Assert.True(hard.Apex > soft.Apex);

        // Side error is positive to the right of the target line (+x for a shot along +z). Wind
        // toward +x carries the ball right; a positive spin axis, shown as "L", curves it left.
        var right = Shoot(Tee, 50, 14, 4000, wind: 8, windDir: 90);
        var left = Shoot(Tee, 50, 14, 4000, wind: 8, windDir: -90);
        Assert.True(right.Side > 1 && left.Side < -1, $"{right.Side} / {left.Side}");
        var axisL = Shoot(Tee, 50, 14, 4000, axis: 15);
        var axisR = Shoot(Tee, 50, 14, 4000, axis: -15);
        Assert.True(axisL.Side < -2 && axisR.Side > 2, $"{axisL.Side} / {axisR.Side}");
        // A positive direction (shown as right) starts it right.
        Assert.True(Shoot(Tee, 50, 14, 4000, dir: 3).Side > 2);
    }

    [Fact]
    public void RoughLieShortensTheCarryExceptOffTheTee()
    {
        var ivShot = player.ivShot;
        ivShot.useShotPanelty = true;
        player.isTeeShot = false;
        var fromFairway = Shoot(Tee, 50, 16, 6000);
        var fromRough = Shoot(Rough, 50, 16, 6000);
        Assert.True(fromRough.Carry < fromFairway.Carry - 5, $"{fromFairway.Carry} / {fromRough.Carry}");
        player.isTeeShot = true;
        Assert.Equal(fromFairway.Carry, Shoot(Rough, 50, 16, 6000).Carry, 1);
    }

    [Fact]
    public void PuttStopsShortOnASlowerGreen()
    {
        var was = IVGameSettingManager.GreenSpeed;
        try
        {
            IVGameSettingManager.GreenSpeed = GreenSpeedOption._8;
            var slow = Shoot(GreenStart, 2, 0, 0, putt: true);
            IVGameSettingManager.GreenSpeed = GreenSpeedOption._13;
            var fast = Shoot(GreenStart, 2, 0, 0, putt: true);
            Assert.InRange(slow.Total, 0.5f, fast.Total - 0.3f);
            Assert.InRange(fast.Stop.x, -0.05f, 0.05f);
        }
        finally { IVGameSettingManager.GreenSpeed = was; }
    }

    [Fact]
    public void RandomCupLiesOnTheGreenAwayFromItsEdge()
    {
        for (int i = 0; i < 5; i++)
        {
            var cup = Vector3.one * 99;
            Assert.True(IVHolecupRandomPlacer.Green_hole_pos(new Vector3(0, 0, 500), 20, 20, IVUtil.GetStimpValue(), ref cup));
            Assert.InRange(cup.x, -3.51f, 3.51f);
            Assert.InRange(cup.z, 496.49f, 503.51f);
            Assert.Equal(0, cup.y, 3);
        }
        // Off any green no spot passes; the placer gives up and reports it.
        var none = Vector3.zero;
        var placing = System.Threading.Tasks.Task.Run(() => IVHolecupRandomPlacer.Green_hole_pos(new Vector3(5000, 0, 5000), 20, 20, IVUtil.GetStimpValue(), ref none));
        Assert.True(placing.Wait(20000) && !placing.Result, "placer ends");
    }
}
