/*
 * Lists the saved sessions for one mode, read from the database, and lets the user create,
 * continue, delete or export them. Init must run first: it sets the mode, prepares the log viewer
 * and fills the list. Each list item wraps a session in an IVSessionSO, and the session currently
 * in play reuses the shared _currentSession so that edits made after loading stay visible. The
 * other buttons act on the session the log viewer holds, and Show and Close raise matching
 * modal-popup events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IVSessionPopup : IVBasePopup<bool>
{

    [Space]
    [SerializeField]
    IVSessionSO _currentSession;

    [Space]
    [SerializeField]
    RectTransform _sessionListContainer;
    [SerializeField]
    GameObject _sessionItemPrefab;
    [SerializeField]
    ToggleGroup _sessionItemToggleGroup;

    [Space]
    [SerializeField]
    IVShotLogViewer _logViewer;

    [Space]
    readonly Dictionary<IVSession, IVSessionItem> _sessionItemDic = new Dictionary<IVSession, IVSessionItem>();
    /// <summary>
    /// Mode index set by Init; the export button maps 0, 1 and 2 to printers.
    /// </summary>
    int _mode;
   
    private IVShotLogSaver _shotLogSaver;

    public override void Show()
    {
        base.Show();
        IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupOpend);
    }

    public override void Close()
    {
        IVGameEvent.RaiseEvent(IVGameEventEnum.ModalPopupClosed);
        base.Close();
    }

    public void Init(int mode)
    {
        _mode = mode;
        _logViewer.Init(mode);
        LoadSessionList(mode);
    }

    void LoadSessionList(int mode)
    {
        // The mode is an int, so it goes into the query as a plain number.
        string qry = $"SELECT * FROM IVSession Session WHERE Session.Mode == {mode}";
        IVDatabaseManager dbManager = SingletonMonoBehaviour<IVDatabaseManager>.Instance;
        List<IVSession> sessions = dbManager.Query<IVSession>(qry);
        // Comparing b with a reverses the order that CompareByLastModified gives.
        sessions.Sort((a, b) => b.CompareByLastModified(a));
        for (int i = 0; i < sessions.Count; i++)
        {
            InstantiateSessionItem(sessions[i]);
        }
    }

    /// <summary>
    /// 새로운 세션을 만들고 이동합니다.
    /// </summary>
    public void OnNewSessionButtonClick()
    {
        // CreatedAt keeps only the day in month-day-year form, while LastModified below holds date
        // and time in year-first form.
        string createdAt = DateTime.Now.ToString("MM-dd-yyyy");
        string name = IVGameData.CurrentPlayer.nickname;
        var popup = IVPopupManager.CreatePopup<(bool result, string name)>("Popup/IVCreateSessionPopup", (result) =>
        {
            // The session is inserted and listed only when the create popup returns true. Its name
            // comes from that popup, which was given the player's nickname.
            if (result.result == true)
            {
                IVSession session = new IVSession
                {
                    Name = result.name,
                    CreatedAt = createdAt,
                    LastModified = DateTime.Now.ToString("yyyy.MM.dd-HH:mm:ss"),
                    ShotCount = 0,
                    Mode = _mode
                };
                try
                {
                    SingletonMonoBehaviour<IVDatabaseManager>.Instance.Insert(session);
                    InstantiateSessionItem(session);
                    // Turning the new item's toggle on selects it in the list.
                    _sessionItemDic[session].GetComponent<Toggle>().isOn = true;
                }
                catch (System.Exception e)
                {
                    new IVException(IVErrorType.Unknown, IVErrorWork.NewSession, e);
                }
            }
        }).GetComponent<IVCreateSessionPopup>();

        popup.Set(name);
    }

    /// <summary>
    /// 선택한 세션을 이어서 진행합니다.
    /// 현재 세션에 아이템, 신발, 공을 업데이트 합니다.
    /// </summary>
    public void OnContinueButtonClick()
    {
        if (_logViewer.SessionSO == null || _logViewer.SessionSO.Session == null)
            return;

        // Continuing the session already in play only closes the popup.
        if (_currentSession.Session != null && _logViewer.SessionSO.Session.SessionID == _currentSession.Session.SessionID)
        {
            Close();
            return;
        }

        IVShotLogger shotLogger = FindObjectOfType<IVShotLogger>();
        IVShotHistrory[] _shotHistory = FindObjectsOfType<IVShotHistrory>(true);
        IVGameBoardMiniUI[] _gameBoardMiniUI = FindObjectsOfType<IVGameBoardMiniUI>(true);
        // The copy into _currentSession happens before the logger check. With no IVShotLogger, the
        // shared session is already replaced when the method returns, and the popup stays open.
        _currentSession.Copy(_logViewer.SessionSO);

        if (shotLogger == null)
        {
            Debug.Log("There is no ShotLogger");
            return;
        }

        // The logger loads first; then the mini boards and shot histories are told about the new
        // session. FindObjectsOfType with true also reaches inactive objects.
        shotLogger.LoadSession(_currentSession);

        if (_gameBoardMiniUI != null)
        {
            for (int i = 0; i < _gameBoardMiniUI.Length; i++)
            {
                _gameBoardMiniUI[i].OnSessionLoaded(_currentSession);
            }
        }

        if (_shotHistory != null)
        {
            for (int i = 0; i < _shotHistory.Length; i++)
            {
                _shotHistory[i].OnSessionLoaded();
            }
        }

        Close();
    }

    /// <summary>
    /// 선택한 세션을 삭제합니다.
    /// </summary>
    public void OnDeleteButtonClick()
    {
        if (_logViewer.SessionSO == null)
            return;

        IVSessionSO deleteSession = _logViewer.SessionSO;

        var confirm = IVPopupManager.CreatePopup<bool>("Popup/IVSimpleConfirmPopup", result =>
        {
            if (result)
            {
                // An exception from any step skips the remaining steps and is passed to
                // IVException with the DeleteSession work type.
                try
                {
                    // 1. Delete shot logs.
                    SingletonMonoBehaviour<IVDatabaseManager>.Instance.TryGetRecords("SessionID", deleteSession.Session.SessionID, out List<IVShotLog> shotLogs);
                    SingletonMonoBehaviour<IVDatabaseManager>.Instance.Delete(shotLogs);

                    // 2. Delete a session.
                    SingletonMonoBehaviour<IVDatabaseManager>.Instance.Delete(deleteSession.Session);

                    // 3. Refresh UI.
                    if (_sessionItemDic.TryGetValue(deleteSession.Session, out IVSessionItem item))
                    {
                        Destroy(item.gameObject);
                        // Rebuilding at once closes the gap in the list, since Destroy takes
                        // effect only at the end of the frame.
                        LayoutRebuilder.ForceRebuildLayoutImmediate(_sessionListContainer);
                    }

                    // The reset comes last because the steps above read deleteSession.Session.
                    deleteSession.Reset();
                    _logViewer.Hide();
                }
                catch (System.Exception e)
                {
                    new IVException(IVErrorType.Unknown, IVErrorWork.DeleteSession, e);
                }
            }
        });
        string title = IVLocalizationManager.Localize("Session.Delete.Title");
        string description = IVLocalizationManager.Localize("Session.Delete.Description");
        confirm.GetComponent<IVSimpleConfirmPopup>().Set(title, description);
    }

    /// <summary>
    /// 파일로 저장
    /// </summary>
    public void OnExportButtonClick()
    {
        IVSession _session = _logViewer.SessionSO.Session;
        if (_session == null)
            return;
        if (_shotLogSaver == null)
            _shotLogSaver = new IVShotLogSaver();

        IVShotLogPrinter _printer = null;
        if (_mode == 0)
            _printer = new IVShotLogPrinterDR();
        else if (_mode == 1)
            _printer = new IVShotLogPrinterNP();
        else if(_mode == 2) // modeIndex of putting practice is 2.
            _printer = new IVShotLogPrinterPT();
        // For a session named "Range" in NEARPIN3D_SCENE this gives "Range-" plus CreatedAt plus
        // "-Closest to pin.csv". Scenes not named in GetModeString leave that last part empty, so
        // the name ends in "-.csv".
        string fileName = _session.Name + "-" + _session.CreatedAt + "-" + GetModeString(IVSceneController.CurrentScene) + ".csv";
        string message = _printer.ToSCV(_logViewer.SessionSO.ShotLogs, _session.CreatedAt);
        // The message the saver returns is shown in an export popup whose result is ignored, since
        // the callback is null.
        _shotLogSaver.SaveSesion(fileName, message, (message) =>
        {
            var popup = IVPopupManager.CreatePopup<bool>("Popup/IVSessionExportPopup", null).GetComponent<IVSessionExportPopup>();
            popup.Set(message);
        });
    }

    /// <summary>
    /// For the session in play, the item gets _currentSession itself; other sessions get a new
    /// IVSessionSO. The dictionary key is the SO's session, which is what delete looks up.
    /// </summary>
    void InstantiateSessionItem(IVSession session)
    {
        var item = Instantiate(_sessionItemPrefab, _sessionListContainer).GetComponent<IVSessionItem>();
        IVSessionSO sessionSO;
        if (_currentSession.Session != null && session.SessionID == _currentSession.Session.SessionID)
        {
            // 현재 세션은 로드후 수정되기 때문에 현재 세션을 가지고 있어야 합니다.
            sessionSO = _currentSession;
        }
        else
        {
            sessionSO = CreateInstance<IVSessionSO>();
            sessionSO.SetSession(session);
        }

        item.Set(sessionSO, _logViewer, _sessionItemToggleGroup);
        // Dictionary.Add throws if that key is already listed.
        _sessionItemDic.Add(sessionSO.Session, item);

        if (_currentSession.Session != null &&
            session.SessionID == _currentSession.Session.SessionID)
        {
            // The item of the session in play starts selected.
            item.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Maps the current scene to the label used in export file names. Both driving range scenes
    /// share one label, and every other scene gets an empty string.
    /// </summary>
    string GetModeString(IVSceneEnum currentScene)
    {
        string ret = string.Empty;
        switch (currentScene)
        {
            case IVSceneEnum.DRIVINGRANGES_SCENE:
            case IVSceneEnum.DRIVINGRANGES3D_SCENE:
                ret = "DrivingRange";
                break;
            case IVSceneEnum.NEARPIN3D_SCENE:
                ret = "Closest to pin";
                break;
            case IVSceneEnum.PUTTINGPRACTICE_SCENE:
                ret = "Putting practice";
                break;
            case IVSceneEnum.INTRO_SCENE:
            case IVSceneEnum.MAIN_SCENE:
            case IVSceneEnum.GAME_SCENE:
            case IVSceneEnum.GAME3D_SCENE:
            case IVSceneEnum.MULTI_SCENE:
            default:
                break;
        }
        return ret;
    }
}
