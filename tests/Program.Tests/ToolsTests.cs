using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using UnityEngine.CrashReportHandler;
using TMPro;
using Xunit;
using static TestHost;
using Object = UnityEngine.Object;

// Debug and capture tools, crash-report metadata, compatibility, popups and the back button, sounds.
public class ToolsTests : IClassFixture<AccountServer>, IDisposable
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    readonly Action<GameObject[]> setup = HostObjects.Setup;
    readonly List<GameObject> built = new List<GameObject>();
    readonly (string, RuntimePlatform) was = (HostSettings.ContentPath, HostSettings.Platform);
    readonly Func<string, Type[]> table = HostScenes.Table;

    public ToolsTests(AccountServer server)
    {
        NewDataFolder();
        IVGlobalConstants.dataPath = Application.persistentDataPath;
        HostObjects.Setup = Prefabs.Setup;
        // The managers the tools run beside stay for the class, as in the program.
        foreach (var t in new[] { typeof(IVGameSettingManager), typeof(EventSystem), typeof(IVPopupManager) })
            if (Object.FindObjectOfType(t) == null) HostObjects.Build(t, t.Name, false);
        HostLoop.Step(1 / 60f);
    }

    public void Dispose()
    {
        if (HostScenes.Table != table)
        {
            // After a round: the players' balls stop listening for Shot (as when another player is current); the scene goes.
            IVGameData.CurrentPlayer = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
            foreach (var shot in Object.FindObjectsOfType<IVShot>(true)) typeof(IVShot).GetMethod("OnSetPlayer", Any).Invoke(shot, null);
            IVGameData.CurrentPlayer = null;
            SceneManager.LoadScene("Multi"); HostLoop.Step(1 / 60f); HostScenes.Table = table;
        }
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, default(IVSceneEnum));
        foreach (var g in built.Concat(Object.FindObjectsOfType<Component>().Where(c => c is IClose).Select(c => c.gameObject))) if (g != null) Object.Destroy(g);
        HostLoop.Step(1 / 60f);
        IVGameData.Reset(); IVDebugManager.TEST_MODE = false;
        (HostSettings.ContentPath, HostSettings.Platform) = was;
        HostObjects.Setup = setup;
    }

    // A scene object with its serialized fields filled; start runs a frame (its Start).
    T Build<T>(bool start = true) where T : Component
    {
        var g = HostObjects.Build(typeof(T), typeof(T).Name, false); built.Add(g);
        if (start) HostLoop.Step(1 / 60f);
        return g.GetComponent<T>();
    }

    static object Get(object o, string f) => o.GetType().GetField(f, Any).GetValue(o);

    static void Player(IVClubTypeEnum club)
    {
        IVGameData.CurrentPlayer = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        (IVGameData.CurrentPlayer.currentClub = ScriptableObject.CreateInstance<IVClubInfoSO>()).type = club;
    }

    // The generator's shot with the debugger's #9 preset: ShotData holds it, Shot is raised, club data follows 0.5 s later.
    [Fact]
    public void PresetShotRaisesShotWithGeneratedData()
    {
        Player(IVClubTypeEnum.Iron7);
        var gen = Build<IVShotGenerator>();
        int shots = 0; UnityEngine.Events.UnityAction on = () => shots++;
        IVGameEvent.AddListener(IVGameEventEnum.Shot, on);
        gen.SetShotData(50, 19, 0, 4500, 0);
        IVGameData.ClubData.Path = 99;
        gen.Shot();
        Assert.Equal((1, 50f, 19f, 4500f, true, false), (shots, IVGameData.ShotData.Speed, IVGameData.ShotData.Angle, IVGameData.ShotData.SpinRate, IVGameData.ShotData.IsValidSpeed, IVGameData.ShotData.IsPutt));
        Assert.False(gen.ShotReady);
        Assert.True(Run(() => IVGameData.ClubData.Path != 99, 5), "club data");
        Assert.InRange(IVGameData.ClubData.Path, -5f, 5f);
        Player(IVClubTypeEnum.Putter);
        IVGameData.CurrentPlayer.isPutt = true;
        gen.RandomShot();
        Assert.Equal((2, true), (shots, IVGameData.ShotData.IsPutt));
        Assert.InRange(IVGameData.ShotData.Speed, 1f, 3.6f);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, on);
    }

    // A slider sets its shot value and the field shows it; a typed value sets it; a preset
    // button moves the sliders; a shot locks the inputs.
    [Fact]
    public void DebuggerShotInputsSetAndShowTheShotData()
    {
        Player(IVClubTypeEnum.Driver);
        IVGameData.CurrentPlayer.ball = Node("Ball");
        var d = Build<IVDebugger>();
        d.speed.slider.value = 70;
        Assert.Equal((70f, "70.0"), (IVGameData.ShotData.Speed, d.speed.input.text));
        Type(d.spinRate.input, "5200");
        Assert.Equal((5200f, 5200f), (IVGameData.ShotData.SpinRate, d.spinRate.slider.value));
        Press(d, "Driver");
        Assert.Equal((38f, 25f, 10000f), (d.speed.slider.value, d.angle.slider.value, d.spinRate.slider.value));
        Assert.Equal("25.0", d.angle.input.text);
        Press(d, "Shot");
        Assert.Equal((38f, false, false), (IVGameData.ShotData.Speed, d.speed.slider.interactable, d.speed.input.interactable));
    }

    // In test mode the logger fills the loaded session with 10-29 simulated shots, stored as rows; outside it, nothing.
    [Fact]
    public void TestShotLogsFillTheCurrentSession()
    {
        foreach (var old in Object.FindObjectsOfType<IVDatabaseManager>()) Object.Destroy(old.gameObject);
        HostLoop.Step(1 / 60f);
        Build<IVDatabaseManager>();
        Player(IVClubTypeEnum.Driver);
        var logger = Build<IVShotLogger>();
        var current = (IVSessionSO)Get(logger, "_currentSession");
        IVDatabaseManager.Instance.Insert(new IVSession { Name = "Test", Mode = 0, CreatedAt = "01-01-2024", LastModified = "x" });
        current.SetSession(IVDatabaseManager.Instance.Query<IVSession>("SELECT * FROM IVSession").Single());
        logger.StartCoroutine(current.LoadShotLogsCoroutine());
        Assert.True(Run(() => current.LoadDone, 5), "session loaded");
        var id = current.Session.SessionID;
        logger.MakeTestShotLogs();
        Assert.Empty(IVDatabaseManager.Instance.Query<IVShotLog>("SELECT * FROM IVShotLog WHERE SessionID = ?", id));
        IVDebugManager.TEST_MODE = true;
        logger.MakeTestShotLogs();
        var rows = IVDatabaseManager.Instance.Query<IVShotLog>("SELECT * FROM IVShotLog WHERE SessionID = ?", id);
        Assert.InRange(rows.Count, 10, 29);
        Assert.True(rows.Count == current.ShotLogs.Count && rows.All(r => r.ClubType == IVClubTypeEnum.Driver));
        Assert.Equal(rows.Count, IVDatabaseManager.Instance.Query<IVSession>("SELECT * FROM IVSession WHERE SessionID = ?", id).Single().ShotCount);
    }

    // Basic mode writes the device header then a line of frame timings a frame to DebugLogs/time <date>.txt.
    [Fact]
    public void PerformanceLogWritesFrameTimingsToFile()
    {
        // The header names the current course: the course list is loaded, as in the program.
        if (!Directory.Exists(HostSettings.ContentPath)) HostSettings.ContentPath = Path.Combine(TestHost.Root, "src/Content");
        bool listed = false;
        IVGolfCourseManager.Instance.StartCoroutine(IVGolfCourseManager.Instance.GetCourseInfoListFromAddressable(() => listed = true));
        Assert.True(Run(() => listed, 10), "course list");
        var log = Build<IVDebugger>().debugLogger;
        log.StartLog();
        for (int i = 0; i < 10; i++) HostLoop.Step(1 / 60f);
        var file = Directory.GetFiles(Path.Combine(HostSettings.DataPath, "DebugLogs"), "time *.txt").Single();
        using var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        var lines = r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Assert.True(lines[0].Contains("CPU: [") && lines.Length >= 10 && lines.Length <= 13, lines[0]);
        Assert.Equal(11, lines.Last().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length);
    }

    // The debugger's frame setter: its slider sets the rounded target frame rate; the debugger's clear wipes the prefs.
    [Fact]
    public void FrameRateFromSliderAndPrefsCleared()
    {
        var d = Build<IVDebugger>();
        var field = (SlideInputField)Get(d.GetComponentInChildren<IVDebugFrameSetter>(), "_frameSetting");
        field.slider.value = 59.6f;
        Assert.Equal((60, 59.6f), (Application.targetFrameRate, float.Parse(field.inputField.text)));
        PlayerPrefs.SetInt("Tutorial", 1);
        Press(d, "ClearPrefs");
        Assert.Equal(0, PlayerPrefs.GetInt("Tutorial", 0));
    }

    // Off Windows the decode path is AVX2 without asking; on Windows it is what the decoder stand-in answers for this CPU
    // (with neither feature the value set before stays).
    [Fact]
    public void CompatibilityChoosesTheAstcDecodePath()
    {
        var check = Build<IVCompatibilityManager>();
        bool done = false;
        IEnumerator Chain() { yield return check.StartCoroutine(check.CheckCompatibility()); done = true; }
        check.StartCoroutine(Chain());
        Assert.True(Run(() => done, 5));
        Assert.Equal(IVCompatibilityManager.SupportASTCDecode.SupportAVX2, IVCompatibilityManager.ASTC_DEC_SUPPORT);
        Assert.Empty(Object.FindObjectsOfType<IVSimplePopup>());
        HostSettings.Platform = RuntimePlatform.WindowsPlayer;
        var expected = IVCompatibilityManager.is_supported_avx2() == 0 && IVCompatibilityManager.is_supported_sse41() == 1
            ? IVCompatibilityManager.SupportASTCDecode.SupportSSE41 : IVCompatibilityManager.SupportASTCDecode.SupportAVX2;
        check.StartCoroutine((IEnumerator)typeof(IVCompatibilityManager).GetMethod("CheckSupportASTCDecoding", Any).Invoke(check, null));
        HostLoop.Step(1 / 60f);
        Assert.Equal(expected, IVCompatibilityManager.ASTC_DEC_SUPPORT);
    }

    // Popups stack; the remote's Back key (IR code 158) closes the top one a frame later, then the next.
    [Fact]
    public void BackKeyClosesTopPopupFirst()
    {
        var sensor = SQGConnector.Instance;
        Build<IVIRInputManager>();
        IVSceneController.RaiseEvent(IVSceneEnum.MAIN_SCENE);
        var closed = new List<string>();
        int open = IVPopupManager.Instance.PopupCount;
        var first = IVPopupManager.CreatePopup<bool>("Popup/IVSimplePopup", r => closed.Add("first"));
        var second = IVPopupManager.CreatePopup<bool>(Resources.Load<GameObject>("Popup/IVSimplePopup"), r => closed.Add("second"));
        HostLoop.Step(1 / 60f);
        Assert.Equal(open + 2, IVPopupManager.Instance.PopupCount);
        sensor.OnIRMessage(new byte[] { 158, 0, 0, 0, 1 });
        Assert.True(Run(() => closed.Count == 1, 5), "back closes one");
        Assert.True(closed[0] == "second" && second == null && first != null && IVPopupManager.Instance.PopupCount == open + 1);
        sensor.OnIRMessage(new byte[] { 158, 0, 0, 0, 1 });
        Assert.True(Run(() => closed.Count == 2, 5) && IVPopupManager.Instance.PopupCount == open, "back closes the next");
    }

    // The clips are what Resources/Sound holds, by file name; a known name plays on its source, an unknown one plays nothing.
    [Fact]
    public void SoundsPlayTheClipChosenByName()
    {
        HostSettings.ContentPath = Path.Combine(HostSettings.DataPath, "Content");
        var sounds = Directory.CreateDirectory(Path.Combine(HostSettings.ContentPath, "Resources", "Sound")).FullName;
        foreach (var n in new[] { "bgm_main", "nature_bird" }) File.WriteAllBytes(Path.Combine(sounds, n + ".wav"), new byte[0]);
        foreach (var old in Object.FindObjectsOfType<IVSoundManager>()) Object.Destroy(old.gameObject);
        HostLoop.Step(1 / 60f);
        var sound = Build<IVSoundManager>();
        var (bgm, effect) = ((AudioSource)Get(sound, "_bgmSource"), (AudioSource)Get(sound, "_effectSource"));
        IVSoundManager.PlayBGM("nope"); Assert.False(bgm.isPlaying);
        IVSoundManager.PlayBGM("bgm_main", 0.5f);
        Assert.Equal(("bgm_main", 0.5f, true), (bgm.clip.name, bgm.volume, bgm.isPlaying));
        IVGameSettingManager.SoundEffect = OnOffOption.On;
        IVSoundManager.PlayNatureSound("nature_bird");
        IVSoundManager.StopBGM();
        Assert.Equal(("nature_bird", false), (effect.clip.name, bgm.isPlaying));
    }

    // The viewer under the image manager reads a local 360 file and its existing neighbours, decodes them and shows the centre.
    [Fact]
    public void LocalPanoramaIsReadDecodedAndShown()
    {
        static byte[] Deflate(byte[] d) { var ms = new MemoryStream(); using (var z = new DeflateStream(ms, CompressionMode.Compress)) z.Write(d, 0, d.Length); return ms.ToArray(); }
        var (color, depth) = (Deflate(new byte[205 * 103 * 16 + 16]), Deflate(new byte[672 * 340 * 2]));
        var image = color.Concat(depth).Concat(new[] { color.Length, 0, 0, depth.Length }.SelectMany(BitConverter.GetBytes)).ToArray();
        var dir = Directory.CreateDirectory(Path.Combine(HostSettings.DataPath, "pano")).FullName;
        foreach (var deg in new[] { 120, 130 }) File.WriteAllBytes(Path.Combine(dir, $"c_1_2_3_4_5_{deg}_m.astc"), image);
        var prefab = HostObjects.Build(typeof(IVImage25DManager), "IVImage25DManager", true);
        HostObjects.Build(typeof(IV360Viewer), "IV360Viewer", true).AddComponent<MeshRenderer>().transform.SetParent(prefab.transform, false);
        var manager = Object.Instantiate(prefab).GetComponent<IVImage25DManager>();
        built.Add(manager.gameObject);
        var viewer = manager.GetComponentInChildren<IV360Viewer>();
        viewer.LoadImage(Path.Combine(dir, "c_1_2_3_4_5_bad.astc"));
        Assert.False(manager.Loaded);
        viewer.LoadImage(Path.Combine(dir, "c_1_2_3_4_5_120_m.astc"));
        Assert.True(Run(() => manager.Loaded, 20), "loaded");
        var (c, d) = viewer.GetTextures();
        Assert.Equal((2048, 1024, 672, 340), (c.width, c.height, d.width, d.height));
        viewer.RotateDirection(true);
        Assert.True(Run(() => manager.Loaded, 5));
    }

    // A square mesh of half-side s, its +x edge raised by rise; and a scene object under parent.
    static Mesh Quad(float s, float rise = 0)
    {
        var m = new Mesh { vertices = new[] { new Vector3(-s, 0, -s), new Vector3(-s, 0, s), new Vector3(s, rise, s), new Vector3(s, rise, -s) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        m.RecalculateBounds(); return m;
    }

    GameObject Node(string name, GameObject parent = null)
    {
        var g = new GameObject(name);
        if (parent) g.transform.SetParent(parent.transform, false); else built.Add(g); return g;
    }

    // The tools' fixed Windows paths are relative off Windows: they are run from the data folder.
    static void InDataFolder(Action a)
    {
        var cwd = Environment.CurrentDirectory; Environment.CurrentDirectory = HostSettings.DataPath;
        try { a(); } finally { Environment.CurrentDirectory = cwd; }
    }

    // One hole's green is ray-cast on the Green layer, coloured, blurred and written as JPG to the fixed
    // D:\temp\... name: here a file of that name in the data folder.
    [Fact]
    public void GreenHeightMapIsWrittenAsJpg()
    {
        var root = Node("TestCourse");
        Node("Hole01Green", root).AddComponent<MeshCollider>().sharedMesh = Quad(10, 2);
        var maker = Build<IVCreateHeightMap>(false);
        foreach (var (f, v) in new (string, object)[] { ("_root", root.transform), ("_fieldColor", new[] { new Texture2D(8, 2) }), ("_start", 1), ("_end", 1) })
            typeof(IVCreateHeightMap).GetField(f, Any).SetValue(maker, v);
        HostLoop.Step(1 / 60f);
        InDataFolder(maker.StartCreate);
        var file = Path.Combine(HostSettings.DataPath, "D:\\temp\\TestCourse_h01_heightmap_0_0_100.jpg");
        InDataFolder(() => Assert.True(Run(() => File.Exists(file), 120), "jpg written"));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2));
    }

    // The near-pin tool (4096x4096 screen) shoots the course then each of the three greens to PNGs under the fixed
    // "D:/MinimapCapture", here under the data folder. The near-pin asset is not in the content: the course is laid out as it gives it.
    [Fact]
    public void NearPinMinimapsAreWrittenAsPng()
    {
        var course = Node("GroundCourse");
        var rough = Node("Spline__Hole01-path4387_Rough", course);
        rough.AddComponent<MeshFilter>().sharedMesh = Quad(150);
        rough.AddComponent<MeshRenderer>();
        for (int i = 1; i <= 3; i++)
        {
            var g = Node("green" + i, course);
            g.transform.position = new Vector3(i * 30, 0, 0);
            g.AddComponent<MeshCollider>().sharedMesh = Quad(10);
        }
        var (w, h, mode) = (Screen.width, Screen.height, Screen.fullScreenMode);
        Screen.SetResolution(4096, 4096, FullScreenMode.Windowed);
        try
        {
            var capture = Build<IVMinimapNPCapture>(false);
            capture.gameObject.AddComponent<Camera>();
            HostLoop.Step(1 / 60f);
            InDataFolder(() => { capture.Capture(); Assert.True(capture.Capturing && Run(() => !capture.Capturing, 120), "captured"); });
        }
        finally { Screen.SetResolution(w, h, mode); }
        var files = Directory.GetFiles(Path.Combine(HostSettings.DataPath, "D:", "MinimapCapture"), "Nearpin3D_*.png");
        Assert.Equal((4, 3), (files.Length, files.Count(f => f.EndsWith("_100_c.png"))));
        Assert.All(files, f => Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(f).Take(4)));
    }

    // A round: the Game scene as the Player's scene table builds it, two players on the shipped 2D course (as CourseTests);
    // then the test-mode taps' end, test mode, which puts the debugger prefab on the scene's main canvas.
    IVDebugger Round()
    {
        HostScenes.Table = Scenes.Roots;
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        bool listed = false, clubs = false;
        IVGolfCourseManager.Instance.StartCoroutine(IVGolfCourseManager.Instance.GetCourseInfoListFromAddressable(() => listed = true));
        IVClubInfoManager.Instance.GetClubInfosFromAddressable(() => clubs = true);
        Assert.True(Run(() => listed && clubs), "course and club lists");
        var players = (List<IVPlayerInfoSO>)Get(Build<IVPlayerSOInitializer>(), "_playerList");
        HostLoop.Step(1 / 60f);
        for (int i = 0; i < 4; i++) { players[i].isPlaying = i < 2; players[i].nickname = "P" + (i + 1); }
        (IVGameSettingManager.GM_Course, IVGameSettingManager.GM_Front9Hole, IVGameSettingManager.GM_Back9Hole) = (1, 0, 1);
        (IVGameSettingManager.GM_NumOfPlayer, IVGameSettingManager.GM_WindStrength) = (GM_NumOfPlayerOption._2, GM_WindStrengthOption.None);
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, IVSceneEnum.GAME_SCENE);
        SceneManager.LoadScene("Game");
        Assert.True(Until(IVGameEventEnum.InitializedScene, 20), "InitializedScene");
        (Object.FindObjectOfType<IVDebugManager>() ?? Build<IVDebugManager>()).SetTestMode();
        HostLoop.Step(1 / 60f);
        return Object.FindObjectOfType<IVMainCanvas>().GetComponentInChildren<IVDebugger>();
    }


    static string Text(IVDebugger d, string f) => ((TMP_Text)Get(d, f)).text;

    // The debugger's labels show the current player, strokes, ball position, lie and the sensor's status each frame.
    [Fact]
    public void DebuggerLabelsShowTheLiveRound()
    {
        var d = Round();
        var p = IVGameData.CurrentPlayer;
        Assert.Equal((p.nickname, "0", p.ball.transform.position.ToString()), (Text(d, "playerText"), Text(d, "playerShotCountText"), Text(d, "ballPositionText")));
        Assert.Equal(("MT_TEE", "FALSE", "FALSE"), (Text(d, "maskTypeText"), Text(d, "obText"), Text(d, "hazardText")));
        Assert.Equal(IVHomeGolfManager.Instance.HG_Status.ToString(), Text(d, "hgStautsText"));
    }

    // The user types into a field (it ends the edit) or presses one of the debugger's buttons.
    static void Type(TMP_InputField f, string text) { f.ActivateInputField(); f.text = text; f.DeactivateInputField(); }
    static void Press(IVDebugger d, string button)
    {
        ExecuteEvents.Execute(d.transform.Find(button).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        HostLoop.Step(1 / 60f);
    }

    // ScoreBoard shows the board (the debugger moves to the camera canvas while the main canvas hides) and hides it again,
    // the debugger back on the main canvas; GoTo puts the ball at the typed spot and ends the stroke (the next player's view
    // follows); Green (key G) drops the current ball on the green away from the cup; the wind fields set the wind; ShotCount
    // stays below double par; Next (key N) ends the hole for every playing player.
    [Fact]
    public void DebuggerMovesTheBallAndEndsTheHole()
    {
        var d = Round();
        var board = Object.FindObjectOfType<IVScoreBoard>(true).gameObject;
        Press(d, "ScoreBoard");
        Assert.True(board.activeInHierarchy && d.gameObject.activeInHierarchy && d.GetComponentInParent<IVCameraCanvas>() != null, "the board over the camera canvas");
        Press(d, "ScoreBoard");
        Assert.True(!board.activeInHierarchy && d.gameObject.activeInHierarchy && d.GetComponentInParent<IVMainCanvas>() != null, "the debugger back");
        var first = IVGameData.CurrentPlayer;
        Type(d.goToInputFieldX, "0"); Type(d.goToInputFieldY, "0"); Type(d.goToInputFieldZ, "100");
        Press(d, "GoTo");
        Assert.True(Until(IVGameEventEnum.ShotDone, 5), "ShotDone");
        Assert.Equal((0f, 100f, false), (first.stopBallPos.x, first.stopBallPos.z, first.isTeeShot));
        Assert.True(Run(() => IVGameData.CurrentPlayer != first, 10), "the other player's turn");
        var ball = IVGameData.CurrentPlayer.ball.transform;
        HostInput.Press(KeyCode.G); HostLoop.Step(1 / 60f);
        Assert.Contains(IVFieldChecker.GetFieldMask(ball.position), new[] { 2, 5 });
        Assert.InRange(Vector3.Distance(ball.position, IVGameData.HolecupPosition), 1.2f, 14.2f);
        Type(d.windSpeedInputField, "3.5"); Type(d.windDirectionInputField, "120");
        Assert.Equal((3.5f, 120f), (IVGameData.WindSpeed, IVGameData.WindDirection));
        for (int i = 0; i < 8; i++) Press(d, "ShotCountUp");
        Assert.Equal(5, IVGameData.CurrentPlayer.shotCount);
        HostInput.Press(KeyCode.N); HostLoop.Step(1 / 60f);
        Assert.All(Object.FindObjectOfType<IVPlayerController>().playerInfo, p => Assert.True(p.holeEnd));
    }

    // The debugger hides and shows the hole's onemesh; its object switcher lists the scene's named objects and turns the chosen one off.
    [Fact]
    public void DebuggerTogglesTheOnemeshAndSceneObjects()
    {
        var d = Round();
        var mesh = Object.FindObjectOfType<IVHoleAssetController>().Onemesh.GetComponent<Renderer>();
        Press(d, "DrawOnemesh");
        Assert.False(mesh.enabled);
        Press(d, "DrawOnemesh");
        Assert.True(mesh.enabled);
        var switcher = d.GetComponentInChildren<IVDebugObjectActivator>();
        string Label(string f) => ((TMP_Text)Get(switcher, f)).text;
        Assert.Equal(("IVTreeManager", "Off"), (Label("_objectText"), Label("_onOffText")));
        var trees = GameObject.Find("IVTreeManager");
        Press(d, "ObjectSwitcher/OnOff");
        Assert.Equal((false, "On"), (trees.activeSelf, Label("_onOffText")));
        Press(d, "ObjectSwitcher/Select");
        Assert.Equal("IVCloudShadow", Label("_objectText"));
    }

    // Crash reports carry the boot's mode, the user and test mode: a test-mode boot flag gives "Test" (and is spent), a guest
    // login the guest's name under "User ID" (underscores become spaces), the test-mode taps in Main "Debug".
    [Fact]
    public void CrashReportMetadataFollowsModeAndUser()
    {
        PlayerPrefs.SetInt("IVIsTestMode", 1);
        foreach (var old in Object.FindObjectsOfType<IVAddressableManager>()) Object.Destroy(old.gameObject);
        HostLoop.Step(1 / 60f);
        Build<IVAddressableManager>();
        Assert.Equal(("Test", 0), (CrashReportHandler.GetUserMetadata("DebugMode"), PlayerPrefs.GetInt("IVIsTestMode", 0)));
        bool clubs = false;
        IVClubInfoManager.Instance.GetClubInfosFromAddressable(() => clubs = true);
        Assert.True(Run(() => clubs), "club list");
        (Object.FindObjectOfType<IVUserManager>() ?? Build<IVUserManager>()).GuestLogin();
        Assert.Equal("Guest", CrashReportHandler.GetUserMetadata("User ID"));
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, IVSceneEnum.MAIN_SCENE);
        (Object.FindObjectOfType<IVDebugManager>() ?? Build<IVDebugManager>()).SetTestMode();
        Assert.Equal("Debug", CrashReportHandler.GetUserMetadata("DebugMode"));
    }
}
