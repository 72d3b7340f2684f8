/*
 * Creates the debugger prefab under IVMainCanvas after a scene load, in the editor or when test
 * mode is on, or immediately when SetTestMode is called. ExitGame drops the reference so that the
 * next eligible scene load creates a new debugger.
 */
using UnityEngine;

public class IVDebugManager : SingletonMonoBehaviour<IVDebugManager>
{
    #region Members
    [SerializeField] GameObject _debuggerPrefab;
    IVDebugger _ivDebugger;
    #endregion

    public static bool TEST_MODE;

    #region Unity Callback
    private void Start()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.AddListener(IVGameEventEnum.ExitGame, OnExitGame);
    }

    private void OnDisable()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.RemoveListener(IVGameEventEnum.ExitGame, OnExitGame);
    }

    private void OnExitGame()
    {
        _ivDebugger = null;
    }

    private void OnSceneLoaded()
    {
        if (TEST_MODE || Application.isEditor)
        {
            if (_ivDebugger == null)
            {
                InstantiateDebugger();
            }
        }
    }
    #endregion


    /// <summary>
    /// The debugger is created here only if none exists yet.
    /// </summary>
    public void SetTestMode()
    {
        // TEST_MODE is static, so once it is set every later scene load also tries to create the
        // debugger.
        TEST_MODE = true;
        if (_ivDebugger == null)
        {
            InstantiateDebugger();
        }
        IVSoundManager.PlayDatamodeResult();
        IVCrashReporter.SetMetaData(IVCrashReporter.MetaDataKey.DebugMode, "Debug");
    }

    #region Instantiate
    private void InstantiateDebugger()
    {
        // Nothing is created while the current scene is MAIN_SCENE; _ivDebugger then stays null,
        // so a later scene load tries again.
        if(IVSceneController.CurrentScene == IVSceneEnum.MAIN_SCENE)
        {
            return;
        }

        // Passing true lets the search also find an inactive canvas.
        var obj = FindObjectOfType<IVMainCanvas>(true).transform;
        var clone = Instantiate(_debuggerPrefab, obj);
        _ivDebugger = clone.GetComponent<IVDebugger>();
    }
    #endregion
}
