using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using Xunit;
using static TestHost;

// What the course tests share: the Intro scene's managers and assets as IVIntro boots them, the Main scene's four player
// assets (the first two playing), and a game scene loaded up to the first player's view; afterwards what the test made goes.
public abstract class CoursePlay : IDisposable
{
    protected const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    readonly Action<GameObject[]> setup = HostObjects.Setup;
    readonly Func<string, Type[]> table = HostScenes.Table;
    protected readonly List<IVPlayerInfoSO> players;
    readonly HashSet<GameObject> before = Roots();

    static bool IsSingleton(Type t) => t != null && (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>) || IsSingleton(t.BaseType));

    static HashSet<GameObject> Roots() => new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null).Select(t => t.gameObject));

    protected CoursePlay()
    {
        TestHost.NewDataFolder();
        HostScenes.Table = Scenes.Roots;
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        SceneManager.LoadScene("Multi");
        HostLoop.Step(1 / 30f);
        Manager<IVGameSettingManager>();
        Manager<IVGameSaveManager>();
        Manager<IVSoundManager>();
        // As IVIntro boots: the data folder, the course list, clubs, tree data.
        IVGlobalConstants.dataPath = Application.persistentDataPath;
        bool listed = false, clubs = false, trees = false;
        Manager<IVGolfCourseManager>().StartCoroutine(IVGolfCourseManager.Instance.GetCourseInfoListFromAddressable(() => listed = true));
        IVClubInfoManager.Instance.GetClubInfosFromAddressable(() => clubs = true);
        IVTreeDataManager.Instance.StartCoroutine(IVTreeDataManager.Instance.GetTreeDatasFromAddressable(() => trees = true));
        Assert.True(Run(() => listed && clubs && trees));
        var init = Manager<IVPlayerSOInitializer>();
        HostLoop.Step(1 / 30f); HostLoop.Step(1 / 30f);
        players = (List<IVPlayerInfoSO>)typeof(IVPlayerSOInitializer).GetField("_playerList", Any).GetValue(init);
        for (int i = 0; i < 4; i++) { players[i].isPlaying = i < 2; players[i].nickname = "P" + (i + 1); }
    }

    public void Dispose()
    {
        // The balls' IVShot stop listening for Shot, as they do when another player is current.
        IVGameData.CurrentPlayer = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        foreach (var shot in UnityEngine.Object.FindObjectsOfType<IVShot>(true)) typeof(IVShot).GetMethod("OnSetPlayer", Any).Invoke(shot, null);
        SceneManager.LoadScene("Multi");
        HostLoop.Step(1 / 30f);
        // Managers stay (other tests hold them), but not those the game scene made bare (sensor connection, input, sound).
        bool Kept(GameObject g) => g.GetComponents<MonoBehaviour>().Any(c => IsSingleton(c.GetType())) && !g.GetComponent<SQGConnector>() && !g.GetComponent<IVHomeGolfManager>() && !g.GetComponent<IVIRInputManager>() && !g.GetComponent<IVSoundManager>();
        foreach (var g in Roots().Except(before).Where(g => !Kept(g)))
            UnityEngine.Object.Destroy(g);
        HostLoop.Step(1 / 30f);
        IVGameData.Reset();
        if (IVUserManager.Instance.IsLogin) IVUserManager.Instance.LogOut();
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, default(IVSceneEnum));
        HostObjects.Setup = setup; HostScenes.Table = table;
    }

    protected static T Manager<T>() where T : Component
    {
        var found = UnityEngine.Object.FindObjectOfType<T>();
        return found != null ? found : HostObjects.Build(typeof(T), typeof(T).Name, false).GetComponent<T>();
    }

    protected static IVGolfCourseManager Course => IVGolfCourseManager.Instance;

    // The game scene up to the first player's view, as IVSceneController.ChangeSceneTo marks and loads it.
    protected static void LoadGame(string scene, IVSceneEnum mark)
    {
        IVGameData.Reset();
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, mark);
        SceneManager.LoadScene(scene);
        Assert.True(Until(IVGameEventEnum.InitializedScene, 30), "InitializedScene");
        // The view's first frames (the balls are put away a frame after it), as before a player swings.
        Run(() => false, 0.2);
    }

    // A swing with these launch values: Shot, frames until ShotDone, then until the awaited event (raised since the swing).
    protected static bool Swing(float speed, float angle, float direction, float spin, IVGameEventEnum awaited, double seconds = 30)
    {
        var s = IVGameData.ShotData;
        (s.Speed, s.Angle, s.Direction, s.SpinRate, s.SpinAxis, s.IsPutt) = (speed, angle, direction, spin, 0, false);
        bool raised = false;
        UnityEngine.Events.UnityAction on = () => raised = true;
        // Listening first: a listener added after the scene's own would not be called past the minimap's failure (no shader).
        IVGameEvent.AddListener(awaited, on);
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        bool done = Until(IVGameEventEnum.ShotDone, 60) && Run(() => raised, seconds);
        IVGameEvent.RemoveListener(awaited, on);
        return done;
    }
}
