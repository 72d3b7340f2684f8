using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;
using static TestHost;

// The practice scenes through the Player's scene table and its Setup hook (as Program.cs sets them),
// after the start to Main as a guest; each scene loaded by IVSceneController, a shot through the Shot event
// (the sensor's club data after it), the result read from the scene's viewers.
public class PracticeTests : IClassFixture<AccountServer>
{
    static bool started;


    static object Get(object o, string field)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f.GetValue(o);
        return null;
    }

    public PracticeTests(AccountServer server)
    {
        if (started) return;
        TestHost.NewDataFolder();
        HostScenes.Table = Scenes.Roots;
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        SceneManager.sceneLoaded += Scenes.Loaded;
        SceneManager.LoadScene("Intro");
        Assert.True(Run(() => IVSceneController.CurrentScene == IVSceneEnum.MAIN_SCENE && Object.FindObjectOfType<IVLoginPopup>() != null, 60), "Main");
        ((Button)Get(Object.FindObjectOfType<IVLoginPopup>(), "_guestButton")).onClick.Invoke();
        // Main's IVPlayerSOInitializer fills the shared player's bag.
        var player = (IVPlayerInfoSO)Get(IVUserManager.Instance, "_playerInfo");
        Assert.True(Run(() => IVUserManager.Instance.IsGuest && player.myBag.clubs.Count > 0, 20), "guest with a bag");
        started = true;
    }

    static void Load(IVSceneEnum scene)
    {
        bool ready = false;
        UnityAction on = () => ready = true;
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, on);
        IVSceneController.ChangeSceneTo(scene);
        Assert.True(Run(() => ready && Object.FindObjectOfType<IVLoadingSystem>() == null, 30), scene + " initialized");
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, on);
        HostLoop.Step(1 / 60f);
    }

    // whileFlying runs after the shot, before the sensor's club data comes.
    static void Shoot(float speed, float angle, float spin, bool putt = false, Action whileFlying = null, float direction = 0)
    {
        bool done = false;
        UnityAction on = () => done = true;
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, on);
        var s = IVGameData.ShotData;
        s.Speed = speed; s.Angle = angle; s.Direction = direction; s.SpinRate = spin; s.SpinAxis = 0; s.IsPutt = putt;
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        HostLoop.Step(1 / 60f);
        whileFlying?.Invoke();
        IVGameData.ClubData.DynamicLoft = angle + 4;
        for (int i = 0; i < 3000 && !done; i++) HostLoop.Step(0.02f);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, on);
        Assert.True(done, "ShotDone");
    }

    // A viewer's value text, by the value's name (CarryDistance, TotalDistance, ...).
    static string Text(string name) => Object.FindObjectsOfType<TMP_Text>().Single(t => t.name == name).text;
    static float Value(string name) => float.Parse(Text(name).TrimStart('L', 'R'), System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void J44_RangeGraphicModeShowsTheFlightInTheChosenUnit()
    {
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        Load(IVSceneEnum.DRIVINGRANGES_SCENE);
        Assert.False(IVGameData.IsDataMode);
        Shoot(60, 12, 3000);
        var r = IVGameData.ShotResult;
        Assert.InRange(r.CarryDistance, 150, 250);
        Assert.Equal(r.CarryDistance.ToString("N1"), Text("CarryDistance"));
        Assert.Equal(r.TotalDistance.ToString("N1"), Text("TotalDistance"));
        Assert.True(Value("ApexHeight") > 10);
        Assert.Equal("1", Text("_shotsValue"));
        // Yards: the same shot's labels read longer.
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.YardYard;
        Shoot(60, 12, 3000);
        Assert.Equal(IVUtil.MeterToYard(IVGameData.ShotResult.CarryDistance).ToString("N1"), Text("CarryDistance"));
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
    }

    // A distance setting's popup as its setting button opens it; the remote's Up key moves the slider a step, then OK.
    static void SetDistance(IVGameSettingEnum setting, int steps)
    {
        var popup = IVGameSettingPopupFactory.CreatePopup(setting);
        var m = typeof(IVIRInputManager).GetMethod("OnIRMessage", BindingFlags.Instance | BindingFlags.NonPublic);
        for (int i = 0; i < steps; i++) foreach (var action in new[] { 1, 0 }) m.Invoke(IVIRInputManager.Instance, new object[] { 103u, action });
        Run(() => false, steps * 0.4 + 0.3);
        ((Button)Get(popup, "_OKButton")).onClick.Invoke();
    }

    [Fact]
    public void TheChosenDistanceMovesTheCup()
    {
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        float Cup() => IVUtil.DistanceXZ(IVGameData.BallStartPosition, IVGameData.HolecupPosition);
        // Putting: 14 steps up from 2 m go past the slider's last step, 15 m; the scene moves its cup.
        Load(IVSceneEnum.PUTTINGPRACTICE_SCENE);
        Assert.Equal(2, Cup(), 2);
        SetDistance(IVGameSettingEnum.PT_DistanceFixed, 14);
        Assert.Equal(13, IVGameSettingManager.PT_DistanceFixed);
        Assert.True(Run(() => Math.Abs(Cup() - 15) < 0.01f, 10), "cup at 15 m");
        // Near pin: three steps up from 10 m is 40 m.
        Load(IVSceneEnum.NEARPIN3D_SCENE);
        SetDistance(IVGameSettingEnum.NP_DistanceFixed, 3);
        Assert.True(Run(() => Math.Abs(Cup() - 40) < 0.01f, 10), "cup at 40 m");
        IVGameSettingManager.PT_DistanceFixed = IVGameSettingManager.NP_DistanceFixed = 0;
    }

    [Fact]
    public void DataModeSwitchTurnsTheDataCheckerOn()
    {
        Load(IVSceneEnum.DRIVINGRANGES_SCENE);
        var button = Object.FindObjectOfType<IVDataModeSwitch>().GetComponent<Button>();
        // The switch is pressed once the scene is ready for the next shot (a frame after InitializedScene).
        void Press() { Assert.True(Run(() => button.interactable, 10), "switch ready"); HostLoop.Step(1 / 60f); button.onClick.Invoke(); }
        // The scene's graphic checker runs; its data-mode checker waits, off.
        Assert.Null(Object.FindObjectOfType<IVShotCheckerDataMode>());
        Press();
        Assert.True(IVGameData.IsDataMode);
        Assert.NotNull(Object.FindObjectOfType<IVShotCheckerDataMode>());
        // The club-view toggle shows the dispersion view in place of the full one.
        var view = Object.FindObjectOfType<IVDatamodeClubViewSwitch>();
        view.GetComponent<Toggle>().isOn = true;
        Assert.True(((GameObject)Get(view, "_dispersionClubDataView")).activeSelf && !((GameObject)Get(view, "_fullClubDataView")).activeSelf);
        Shoot(40, 24, 7000);
        Assert.Equal(IVGameData.SimulationResult.CarryDistance.ToString("N1"), Text("CarryDistance"));
        Assert.Equal("40.0", Text("Speed"));
        // Off: the graphic checker follows the flight; on again: the data-mode one.
        Press();
        Shoot(60, 12, 3000);
        Assert.InRange(IVGameData.ShotResult.CarryDistance, 150, 250);
        Assert.Equal(IVGameData.ShotResult.CarryDistance.ToString("N1"), Text("CarryDistance"));
        Press();
        Shoot(40, 24, 7000);
        Assert.Equal(IVGameData.SimulationResult.CarryDistance.ToString("N1"), Text("CarryDistance"));
    }

    [Fact]
    public void RangeHistoryPlotsEachShotAndTheTrailFollowsTheFlight()
    {
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        IVGameSettingManager.CameraWork = CameraWorkOption.Fixed;
        Load(IVSceneEnum.DRIVINGRANGES_SCENE);
        var history = Object.FindObjectOfType<IVShotHistrory>();
        var trail = Object.FindObjectOfType<IVBallTrailController>();
        // A second into the flight the screen-space trail follows the ball; it is hidden once the shot is done.
        int drawn = 0;
        Shoot(60, 12, 3000, whileFlying: () => { for (int i = 0; i < 50; i++) HostLoop.Step(0.02f); drawn = ((Vectrosity.VectorLine)Get(trail, "_vectorLine")).points2.Count; });
        float first = IVGameData.ShotResult.TotalDistance;
        Assert.InRange(drawn, 10, 60);
        Assert.False(((Vectrosity.VectorLine)Get(trail, "_vectorLine")).active);
        Shoot(40, 24, 7000);
        Assert.Equal(2, ((System.Collections.Generic.List<Vector2>)Get(history, "_stopPositions")).Count);
        Assert.Equal(((first + IVGameData.ShotResult.TotalDistance) / 2).ToString("N1"), ((TMP_Text)Get(history, "_averageValueText")).text);
    }

    [Fact]
    public void Range3D()
    {
        Load(IVSceneEnum.DRIVINGRANGES3D_SCENE);
        Shoot(60, 12, 3000);
        Assert.InRange(Value("CarryDistance"), 150, 250);
        Assert.True(Value("TotalDistance") >= Value("CarryDistance"));
    }

    [Fact]
    public void J45_J46_NearPinCupOnAGreenAimAndClub()
    {
        // Putting on: a ball that stops on the green is putted from where it lies, at the same pin.
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        IVGameSettingManager.NP_Putting = OnOffOption.On;
        Load(IVSceneEnum.NEARPIN3D_SCENE);
        var cup = IVGameData.HolecupPosition;
        Assert.InRange(cup.z, 135, 165);
        Assert.InRange(cup.x, -15, 15);
        // The minimap draws the green's zoom image.
        Assert.True(Run(() => ((Image)Get(Object.FindObjectOfType<IVMinimapNearPin3D>(), "_minimapImage")).sprite != null, 10), "minimap");
        // Club up by the remote.
        var club = IVGameData.CurrentPlayer.currentClub;
        IR(104);
        var upped = IVGameData.CurrentPlayer.currentClub;
        Assert.NotEqual(club, upped);
        // The club button's popup picks the club back, closes, and leaves the remote's club keys to the scene.
        ((IVClubUIItem)Get(Object.FindObjectOfType<IVClubUI>(), "_clubItem")).onClick.Invoke();
        HostLoop.Step(1 / 60f);
        var change = Object.FindObjectOfType<IVClubChangePopup>();
        change.GetComponentsInChildren<IVClubUIItem>().Single(i => i.Club == club).onClick.Invoke();
        HostLoop.Step(1 / 60f);
        Assert.True(change == null && IVGameData.CurrentPlayer.currentClub == club, "club picked");
        var listeners = (System.Collections.Generic.List<Delegate>)typeof(UnityEventBase).GetField("calls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Get(IVIRInputManager.Instance, "_IREvents"));
        Assert.DoesNotContain(listeners, d => d.Target is IVClubChangePopup);
        IR(104);
        Assert.Equal(upped, IVGameData.CurrentPlayer.currentClub);
        // Aim right by the rotate button's remote key.
        IR(106);
        Assert.NotEqual(0, IVGameData.RotateDirection);
        // A chip from 10 m that stops on the green short of the cup.
        Shoot(4.5f, 10, 3000);
        Assert.Equal(IVGameData.ShotResult.DistanceToHole.ToString("N1"), Text("DistanceToHole"));
        Assert.Equal("1", Text("_shotsValue"));
        Assert.True(Run(() => IVGameData.CurrentPlayer.isPutt, 5), "putt");
        Assert.Equal(cup, IVGameData.HolecupPosition);
        Assert.Equal("PT", IVGameData.CurrentPlayer.currentClub.shortName);
        Assert.Equal(IVUtil.DistanceXZ(IVGameData.ShotResult.StopPosition, cup).ToString("N2"), ((TMP_Text)Get(Object.FindObjectOfType<IVHolecupMarkerUI>(), "_markerDistanceValue")).text);
        // After the shot: the aim turns again.
        IR(106);
        Assert.NotEqual(0, IVGameData.RotateDirection);
        IVGameSettingManager.NP_Putting = OnOffOption.Off;
    }

    [Fact]
    public void MulliganInNearPinPutsBackThePin()
    {
        Load(IVSceneEnum.NEARPIN3D_SCENE);
        var pin = IVGameData.HolecupPosition;
        // No mulligan before the first shot.
        var button = (Button)Get(Object.FindObjectOfType<IVMulliganUINP>(), "_button");
        Assert.False(button.gameObject.activeInHierarchy);
        // Square to the target line, from wherever the ball lies beside the green: it lands on the map and rolls out.
        Shoot(35, 28, 8000, direction: 90);
        Assert.Equal(("87.0", "88.1"), (Text("CarryDistance"), Text("TotalDistance")));
        Assert.True(Run(() => IVGameData.HolecupPosition != pin, 10), "next pin");
        Assert.True(button.gameObject.activeInHierarchy);
        button.onClick.Invoke();
        Assert.True(Run(() => IVGameData.HolecupPosition == pin, 10), "the pin again");
    }

    [Fact]
    public void PuttingCupAtTheTargetDistanceAndHoleIn()
    {
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        Load(IVSceneEnum.PUTTINGPRACTICE_SCENE);
        var cup = IVGameData.HolecupPosition;
        Assert.InRange(IVUtil.DistanceXZ(IVGameData.BallStartPosition, cup), 1, 30);
        int holeIns = 0;
        UnityAction on = () => holeIns++;
        IVGameEvent.AddListener(IVGameEventEnum.HoleIn, on);
        // A fast putt rolls over the cup.
        Shoot(3, 2, 0, putt: true);
        Assert.Equal(IVGameData.ShotResult.TotalDistance.ToString("N1"), Text("TotalDistance"));
        Assert.InRange(IVGameData.ShotResult.TotalDistance, 3, 15);
        Assert.Equal(0, holeIns);
        // A putt that reaches the cup slowly goes through the green at its mouth, drops into it and raises HoleIn at its bottom.
        Assert.True(Until(IVGameEventEnum.InitializedScene, 10), "next putt");
        HostLoop.Step(1 / 60f);
        Shoot(2, 1, 0, putt: true);
        IVGameEvent.RemoveListener(IVGameEventEnum.HoleIn, on);
        Assert.Equal(1, holeIns);
        Assert.Equal(cup, IVGameData.ShotResult.StopPosition);
        Assert.InRange(IVGameData.ShotResult.BallPostions.Last().y, cup.y - 0.1f, cup.y - 0.05f);
    }

    [Fact]
    public void InGameMenuBackToMain()
    {
        Load(IVSceneEnum.DRIVINGRANGES_SCENE);
        IR(139);
        var menu = Object.FindObjectOfType<IVInGameMenuPopup>();
        Assert.NotNull(menu);
        ((Button)Get(menu, "_quitbutton")).onClick.Invoke();
        HostLoop.Step(1 / 60f);
        ((Button)Get(Object.FindObjectOfType<IVConfirmPopup>(), "_OKButton")).onClick.Invoke();
        Assert.True(Run(() => Object.FindObjectOfType<IVMain>() != null, 10));
        Assert.Equal(IVSceneEnum.MAIN_SCENE, IVSceneController.CurrentScene);
    }
}
