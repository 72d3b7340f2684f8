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
[Collection("HostLoop")]
public class Course3DTests : IClassFixture<AccountServer>, IDisposable
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    readonly Action<GameObject[]> setup = HostObjects.Setup;
    readonly Func<string, Type[]> table = HostScenes.Table;
    readonly List<IVPlayerInfoSO> players;
    readonly HashSet<GameObject> before = Roots();

    static bool IsSingleton(Type t) => t != null && (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>) || IsSingleton(t.BaseType));

    static HashSet<GameObject> Roots() => new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null).Select(t => t.gameObject));

    public Course3DTests(AccountServer server)
    {
        TestHost.NewDataFolder();
        HostScenes.Table = Scenes.Roots;
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        SceneManager.LoadScene("Multi");
        HostLoop.Step(1 / 30f);
        Manager<IVGameSettingManager>();
        Manager<IVSoundManager>();
        // As IVIntro boots: the data folder, the course list, clubs, tree data, the 3D courses' cache state.
        IVGlobalConstants.dataPath = Application.persistentDataPath;
        bool listed = false, clubs = false, trees = false, sized = false;
        Manager<IVGolfCourseManager>().StartCoroutine(IVGolfCourseManager.Instance.GetCourseInfoListFromAddressable(() => listed = true));
        IVClubInfoManager.Instance.GetClubInfosFromAddressable(() => clubs = true);
        IVTreeDataManager.Instance.StartCoroutine(IVTreeDataManager.Instance.GetTreeDatasFromAddressable(() => trees = true));
        Assert.True(Run(() => listed && clubs && trees));
        IVAsset3DStroageManager.Instance.StartCoroutine(IVAsset3DStroageManager.Instance.CheckAsset3DSize(() => sized = true));
        Assert.True(Run(() => sized));
        var init = Manager<IVPlayerSOInitializer>();
        HostLoop.Step(1 / 30f); HostLoop.Step(1 / 30f);
        players = (List<IVPlayerInfoSO>)typeof(IVPlayerSOInitializer).GetField("_playerList", Any).GetValue(init);
        for (int i = 0; i < 4; i++) { players[i].isPlaying = i < 2; players[i].nickname = "P" + (i + 1); }
        // J56: the 3D course and its halves.
        IVGameSettingManager.GM_Course = 2;
        IVGameSettingManager.GM_Front9Hole = 0;
        IVGameSettingManager.GM_Back9Hole = 1;
        IVGameSettingManager.GM_NumOfPlayer = GM_NumOfPlayerOption._2;
        IVGameSettingManager.GM_WindStrength = GM_WindStrengthOption.Light;
    }

    public void Dispose()
    {
        IVGameData.CurrentPlayer = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        foreach (var shot in UnityEngine.Object.FindObjectsOfType<IVShot>(true)) typeof(IVShot).GetMethod("OnSetPlayer", Any).Invoke(shot, null);
        SceneManager.LoadScene("Multi");
        HostLoop.Step(1 / 30f);
        bool Kept(GameObject g) => g.GetComponents<MonoBehaviour>().Any(c => IsSingleton(c.GetType())) && !g.GetComponent<SQGConnector>() && !g.GetComponent<IVHomeGolfManager>() && !g.GetComponent<IVIRInputManager>() && !g.GetComponent<IVSoundManager>();
        foreach (var g in Roots().Except(before).Where(g => !Kept(g)))
            UnityEngine.Object.Destroy(g);
        HostLoop.Step(1 / 30f);
        IVGameData.Reset();
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, default(IVSceneEnum));
        HostObjects.Setup = setup; HostScenes.Table = table;
    }

    static T Manager<T>() where T : Component
    {
        var found = UnityEngine.Object.FindObjectOfType<T>();
        return found != null ? found : HostObjects.Build(typeof(T), typeof(T).Name, false).GetComponent<T>();
    }

    static IVGolfCourseManager Course => IVGolfCourseManager.Instance;

    // The Game3D scene up to the first player's view.
    static void LoadGame3D()
    {
        IVGameData.Reset();
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, IVSceneEnum.GAME3D_SCENE);
        SceneManager.LoadScene("Game3D");
        Assert.True(Until(IVGameEventEnum.InitializedScene, 30), "InitializedScene");
        // The view's first frames (the balls hide a frame after it), as before a player swings.
        Run(() => false, 0.2);
    }

    static bool Until(IVGameEventEnum e, double seconds)
    {
        bool raised = false;
        UnityEngine.Events.UnityAction on = () => raised = true;
        IVGameEvent.AddListener(e, on);
        bool done = Run(() => raised, seconds);
        IVGameEvent.RemoveListener(e, on);
        return done;
    }

    // J61: the first hole's background, course and hole assets load from the content; the cup is on the green, the balls on the
    // tee; a shot flies, lands on the fairway, counts, reads its lie and turns to the other player.
    [Fact]
    public void J61_HoleLoadsAndAShotCounts()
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

        var s = IVGameData.ShotData;
        s.Speed = 60; s.Angle = 12; s.Direction = 0; s.SpinRate = 3000; s.SpinAxis = 0; s.IsPutt = false;
        bool next = false;
        UnityEngine.Events.UnityAction on = () => next = true;
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, on);
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        Assert.True(Until(IVGameEventEnum.ShotDone, 60), "ShotDone");
        bool shown = Run(() => next, 30);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, on);
        Assert.True(shown, "next player's view");
        Assert.Equal(1, first.shotCount);
        Assert.True(first.remainDistance < 100);
        Assert.Equal(IVFieldChecker.MaskType.MT_FAIRWAY, first.BallFieldInfo.MaskType);
        Assert.Same(players.Take(2).Single(p => p != first), IVGameData.CurrentPlayer);
    }
}
