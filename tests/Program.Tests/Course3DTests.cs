using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestHost;

// Course play on the shipped 3D course (Hillcrest: nine holes sharing a par-4 layout from src/Content, blank art), through the
// Game3D scene as the Player's scene table builds it: the download cache and its log, a hole played, the minimap, the capture tool.
public class Course3DTests : CoursePlay, IClassFixture<AccountServer>
{
    public Course3DTests(AccountServer server)
    {
        // The 3D courses' cache state, as IVIntro reads it.
        bool sized = false;
        IVAsset3DStroageManager.Instance.StartCoroutine(IVAsset3DStroageManager.Instance.CheckAsset3DSize(() => sized = true));
        Assert.True(Run(() => sized));
        // The 3D course and its halves.
        IVGameSettingManager.GM_Course = 2;
        IVGameSettingManager.GM_Front9Hole = 0;
        IVGameSettingManager.GM_Back9Hole = 1;
        IVGameSettingManager.GM_NumOfPlayer = GM_NumOfPlayerOption._2;
        IVGameSettingManager.GM_WindStrength = GM_WindStrengthOption.Light;
    }

    static void LoadGame3D() => LoadGame("Game3D", IVSceneEnum.GAME3D_SCENE);

    // The first hole's background, course and hole assets load from the content; the cup is on the green, the balls on the
    // tee; a shot flies, lands on the fairway, counts, reads its lie and turns to the other player.
    [Fact]
    public void HoleLoadsAndAShotCounts()
    {
        LoadGame3D();
        var asset = UnityEngine.Object.FindObjectOfType<IVGameAsset3DController>();
        Assert.Equal("Hillcrest_h01_Background", asset.Background.name);
        Assert.Equal("Hillcrest_h01_Course", asset.Course.name);
        Assert.True(asset.Background.SettingDone, "terrain lowered");
        var hole = UnityEngine.Object.FindObjectOfType<IVHoleAssetController>();
        Assert.Equal("Hillcrest_h01_onemesh", hole.Onemesh.name);
        Assert.Equal((int)IVFieldChecker.MaskType.MT_GREEN, IVFieldChecker.GetFieldMask(IVGameData.HolecupPosition));
        var first = IVGameData.CurrentPlayer;
        Assert.InRange(first.remainDistance, 270f, 300f);

        Assert.True(Swing(60, 12, 0, 3000, IVGameEventEnum.InitializedScene), "next player's view");
        Assert.Equal(1, first.shotCount);
        Assert.True(first.remainDistance < 100, "remain " + first.remainDistance);
        Assert.Equal(IVFieldChecker.MaskType.MT_FAIRWAY, first.BallFieldInfo.MaskType);
        Assert.Same(players.Take(2).Single(p => p != first), IVGameData.CurrentPlayer);
    }

    static object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);

    // The hole's minimap images are decoded (a blank grey picture) and framed from ball to cup; the wind, the distances
    // to the aim point and on to the cup, the par and the lie are shown.
    [Fact]
    public void MinimapAndLabelsShowTheHole()
    {
        LoadGame3D();
        var map = UnityEngine.Object.FindObjectOfType<IVMinimap>();
        Assert.True(Run(() => ((Image)Field(map, "_minimapImage")).sprite != null, 5), "minimap drawn");
        var tex = ((Image)Field(map, "_minimapImage")).sprite.texture;
        Assert.Equal(new Color32(128, 128, 128, 255), tex.GetPixels32()[tex.width * tex.height / 2 + tex.width / 2]);
        Assert.Equal(IVGameData.WindSpeed.ToString("N1") + "m/s", ((TMPro.TMP_Text)Field(map, "_windSpeed")).text);
        var line = UnityEngine.Object.FindObjectOfType<IVMinimapTargetLine>();
        float toIP = float.Parse(((TMPro.TMP_Text)Field(line, "_ballToIPText")).text.TrimEnd('m')), toHole = float.Parse(((TMPro.TMP_Text)Field(line, "_ipToHoleText")).text.TrimEnd('m'));
        Assert.InRange(toIP + toHole, IVGameData.CurrentPlayer.remainDistance - 1, IVGameData.CurrentPlayer.remainDistance * 1.1f);
        var board = UnityEngine.Object.FindObjectOfType<IVGameBoardUI>();
        Assert.Equal("PAR4", ((TMPro.TMP_Text)Field(board, "_parNum")).text);
        var lie = (GameObject[])Field(UnityEngine.Object.FindObjectOfType<IVFieldLayerUI>(), "_layerNames");
        Assert.Equal(new[] { (int)IVFieldChecker.MaskType.MT_TEE }, Enumerable.Range(0, lie.Length).Where(i => lie[i].activeSelf));
    }

    // The loading screen before a 3D course: the cache (the course's earlier download and other data, at the 15 GB limit)
    // is trimmed by the log's least recently used course, the course's holes are downloaded again and the log marks it used now.
    [Fact]
    public void LoadingA3DCourseTrimsTheCacheAndLogsTheDownload()
    {
        // An earlier download of the course; other cached data fills the cache to its limit.
        var cache = Caching.defaultCache.path;
        var keys = Enumerable.Range(1, 18).Select(i => $"hillcrest_h{i:00}").ToArray();
        bool done = false;
        IVAddressableManager.Instance.StartCoroutine(IVAddressableManager.Instance.DownloadAssets(keys, ok => done = ok));
        Assert.True(Run(() => done));
        File.WriteAllText(Path.Combine(cache, keys[0], "stale"), "");
        using (var other = File.Create(Path.Combine(cache, "other"))) other.SetLength(15L << 30); // sparse: takes no disk space
        // The program starts again with a log of that download, long ago.
        File.WriteAllText(Path.Combine(IVGlobalConstants.dataPath, "AssetLog.sqg"), "Hillcrest_h/2020-01-01 10:00:00");
        UnityEngine.Object.Destroy(IVAsset3DStroageManager.Instance.gameObject);
        HostLoop.Step(1 / 30f);
        bool sized = false;
        IVAsset3DStroageManager.Instance.StartCoroutine(IVAsset3DStroageManager.Instance.CheckAsset3DSize(() => sized = true));
        Assert.True(Run(() => sized));
        Assert.True(IVAsset3DStroageManager.Instance.IsAssetDownloaded(Course.CurrentGCInfo));

        IVGameData.Reset();
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, IVSceneEnum.GAME3D_SCENE);
        SceneManager.LoadScene("LoadingScene");
        Assert.True(Until(IVGameEventEnum.InitializedScene, 30), "InitializedScene");
        Assert.False(File.Exists(Path.Combine(cache, keys[0], "stale")));
        Assert.All(keys, k => Assert.True(File.Exists(Path.Combine(cache, k, k + ".json"))));
        var log = File.ReadAllText(Path.Combine(IVGlobalConstants.dataPath, "AssetLog.sqg")).Split('/');
        Assert.Equal("Hillcrest_h", log[0]);
        Assert.Equal(DateTime.Now.Date, DateTime.Parse(log[1]).Date);
        File.Delete(Path.Combine(cache, "other"));
    }

    // The capture tool (a camera, a 4096x4096 screen) lists the 3D courses and shoots a hole without and with its course
    // meshes, whole and at the green, to PNGs under the fixed "D:/MinimapCapture" (here under the data folder); each name
    // carries the camera's centre and size as the game's minimap names read them.
    [Fact]
    public void CourseMinimapsAreWrittenAsPng()
    {
        var (w, h, mode) = (Screen.width, Screen.height, Screen.fullScreenMode);
        Screen.SetResolution(4096, 4096, FullScreenMode.Windowed);
        RenderSettings.skybox = new Material((Shader)null) { name = "Skybox" };
        var cwd = Environment.CurrentDirectory; Environment.CurrentDirectory = HostSettings.DataPath;
        try
        {
            var capture = HostObjects.Build(typeof(IVMinimapCapture), "MinimapCapture", false);
            capture.AddComponent<Camera>();
            var tool = capture.GetComponent<IVMinimapCapture>();
            Assert.True(Run(() => tool.State == IVMinimapCapture.AssetState.COURSE_INFO_LOADED));
            Assert.Equal(new[] { "Hillcrest_h" }, tool.GolfCourse3DKeys);
            tool.Capture(tool.GetGCInfo(0), 2, 2);
            Assert.True(tool.Capturing && Run(() => !tool.Capturing, 120), "captured");
        }
        finally { Environment.CurrentDirectory = cwd; Screen.SetResolution(w, h, mode); }
        var files = Directory.GetFiles(Path.Combine(HostSettings.DataPath, "D:", "MinimapCapture")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        Assert.Equal(4, files.Length);
        Assert.All(files, f => Assert.StartsWith("Hillcrest_h02_minimap_", f));
        Assert.Equal(2, files.Count(f => f.Contains("_NoFBX")));
        var green = files.Single(f => f.EndsWith("_c.png")).Split('_');
        Assert.Equal((0f, 330f, 100f), (float.Parse(green[3]), float.Parse(green[4]), float.Parse(green[5])));
        Assert.All(files, f => Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(HostSettings.DataPath, "D:", "MinimapCapture", f)).Take(4)));
    }
}
