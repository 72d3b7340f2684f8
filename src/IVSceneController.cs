/*
 * Maps scene enum values to scene names and switches scenes. The target is recorded in the static
 * CurrentScene and broadcast to subscribers through a UnityEvent. Intro and main scenes load
 * directly, while every game mode loads an intermediate LoadingScene, and LoadCurrentSceneAsnyc
 * later loads the recorded target additively. The static wrappers do nothing while the singleton
 * is quitting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public enum IVSceneEnum
{
    INTRO_SCENE,
    MAIN_SCENE,
    GAME_SCENE,
    GAME3D_SCENE,

    //드라이빙
    DRIVINGRANGES_SCENE,
    DRIVINGRANGES3D_SCENE,
    
    //니어핀
    NEARPIN3D_SCENE,
    
    //퍼팅연습
    PUTTINGPRACTICE_SCENE,
    
    //화상골프
    MULTI_SCENE
}

public class IVSceneController : SingletonMonoBehaviour<IVSceneController>
{
    /// <summary>
    /// An enum value with no entry here is never loaded by ChangeSceneTo, and it makes
    /// LoadSceneAsnyc throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<IVSceneEnum, string> _sceneDic = new Dictionary<IVSceneEnum, string>()
    {
        { IVSceneEnum.INTRO_SCENE, "Intro"},
        { IVSceneEnum.MAIN_SCENE, "Main"},
        { IVSceneEnum.DRIVINGRANGES_SCENE, "DrivingRange"},
        { IVSceneEnum.DRIVINGRANGES3D_SCENE, "DrivingRange3D"},
        { IVSceneEnum.NEARPIN3D_SCENE, "Mode_NearPin3D" },
        { IVSceneEnum.PUTTINGPRACTICE_SCENE, "Mode_Putting" },
        { IVSceneEnum.GAME_SCENE, "Game"},
        { IVSceneEnum.GAME3D_SCENE, "Game3D"},
        { IVSceneEnum.MULTI_SCENE, "Multi"}
    };

    private readonly UnityEvent<IVSceneEnum> _sceneChanged = new UnityEvent<IVSceneEnum>();

    /// <summary>
    /// Listeners added here receive the value passed to RaiseEvent, which ChangeSceneTo sets to
    /// CurrentScene.
    /// </summary>
    public static void AddListener(UnityAction<IVSceneEnum> action)
    {
        if (SingletonMonoBehaviour<IVSceneController>.Quitting) return;

        Instance._sceneChanged.AddListener(action);
    }

    public static void RemoveListener(UnityAction<IVSceneEnum> action)
    {
        if (SingletonMonoBehaviour<IVSceneController>.Quitting) return;

        Instance._sceneChanged.RemoveListener(action);
    }

    public static void RaiseEvent(IVSceneEnum sceneEnum)
    {
        if (SingletonMonoBehaviour<IVSceneController>.Quitting) return;

        Instance._sceneChanged.Invoke(sceneEnum);
    }

    public static IVSceneEnum CurrentScene { get; private set; }

    public static bool IsAnyGameScene => CurrentScene == IVSceneEnum.GAME_SCENE || CurrentScene == IVSceneEnum.GAME3D_SCENE;

    public static bool Is3DScene => CurrentScene == IVSceneEnum.GAME3D_SCENE || CurrentScene == IVSceneEnum.DRIVINGRANGES3D_SCENE || CurrentScene == IVSceneEnum.NEARPIN3D_SCENE;
    
    public static void ChangeSceneTo(IVSceneEnum scene)
    {

        // If the lookup fails, CurrentScene keeps its old value, but the event and crash metadata
        // below still fire with that old value.
        if (Instance !=null && Instance._sceneDic.TryGetValue(scene, out string sceneName))
        {
            CurrentScene = scene;
            switch (scene)
            {
                case IVSceneEnum.INTRO_SCENE:
                case IVSceneEnum.MAIN_SCENE:
                    SceneManager.LoadScene(sceneName); 
                    break;
                case IVSceneEnum.GAME_SCENE:
                case IVSceneEnum.GAME3D_SCENE:
                case IVSceneEnum.DRIVINGRANGES_SCENE:
					case IVSceneEnum.DRIVINGRANGES3D_SCENE:
                case IVSceneEnum.NEARPIN3D_SCENE:
                case IVSceneEnum.PUTTINGPRACTICE_SCENE:
                case IVSceneEnum.MULTI_SCENE:
                    // The target is not passed to the loading scene. Only CurrentScene records it,
                    // which is what LoadCurrentSceneAsnyc reads.
                    SceneManager.LoadScene("LoadingScene");
                    break;
            }
        }
        // SceneManager.LoadScene completes in the next frame, so listeners run before the new
        // scene is loaded.
        RaiseEvent(CurrentScene);
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.Scene, CurrentScene.ToString());
    }

    public static AsyncOperation LoadSceneAsnyc(IVSceneEnum scene)
    {
        // Additive mode adds the scene beside the scenes already open, such as the loading scene.
        var result = SceneManager.LoadSceneAsync(Instance._sceneDic[scene], LoadSceneMode.Additive);  

        return result;
    }

    public static AsyncOperation LoadCurrentSceneAsnyc()
    {
        return LoadSceneAsnyc(CurrentScene);
    }

    /// <summary>
    /// Only sets CurrentScene from the course's 2D or 3D mode. It loads nothing and raises no
    /// event. A null course or any other mode leaves the value unchanged.
    /// </summary>
    public static void CheckGameMode()
    {
        GolfCourseInfo gcInfo = IVGolfCourseManager.Instance.CurrentGCInfo;

        if (gcInfo == null)
            return;

        if (gcInfo.gameMode == GolfCourseInfo.GameMode.MODE_2D)
        {
            CurrentScene = IVSceneEnum.GAME_SCENE;
        }
        else if (gcInfo.gameMode == GolfCourseInfo.GameMode.MODE_3D)
        {
            CurrentScene = IVSceneEnum.GAME3D_SCENE;
        }
    }

    public void Restart()
    {
        GameObject[] objs = FindObjectsOfType<GameObject>();

        foreach (var obj in objs)
        {
            // Build index -1 marks objects outside build scenes, such as those kept with
            // DontDestroyOnLoad. Destroy takes effect at the end of the frame, so ChangeSceneTo
            // below still runs.
            if (obj.scene.buildIndex == -1)
            {
                Destroy(obj);
            }
        }

        ChangeSceneTo(IVSceneEnum.INTRO_SCENE);
    }
}
