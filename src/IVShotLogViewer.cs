/*
 * Drives the session shot log screen. SetSession shows a spinner, subscribes to the session's
 * change event and starts a coroutine that loads the logs, reveals the table and picks a club.
 * SetClub sends a club to the table and the club grouping UI, or clears both when the session has
 * no logs for that club. Deleting the selected shot updates the database and the in-memory
 * session, then raises OnSessionChanged. That reruns SetClub for the current club so the table
 * rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVShotLogViewer : MonoBehaviour
{
    [SerializeField] private GameObject _viewr;
    [SerializeField] private GameObject _spinner;
    [SerializeField] private GameObject _noSession;
    [SerializeField] private GameObject _shotDataViewer;
    [SerializeField][Space] private TMP_Text _title;
    [SerializeField][Space] private IVShotLogViewTable _table;
    [SerializeField] private IVClubGroupingSessionUI _clubGrouping;

    private IVClubTypeEnum _currentClub;

    public IVSessionSO SessionSO { get; private set; }
    public IVShotLog ShotLog { get; private set; }


    public void Init(int mode)
    {
        _table.Init(mode);
        _viewr.SetActive(false);
        _shotDataViewer.SetActive(false);
        _noSession.SetActive(true);
        // In modes other than 0, the shot data viewer still gets activated later but stays
        // invisible because its alpha is 0.
        if (mode != 0 )
        {
            _shotDataViewer.GetComponent<CanvasGroup>().alpha = 0;
        }
    }
    public void Hide()
    {
        _viewr.SetActive(false);
        _shotDataViewer.SetActive(false);
        _noSession.SetActive(true);
    }

    public void SetSession(IVSessionSO session)
    {
        // Unsubscribes from the previous session so that its changes no longer rebuild this
        // viewer.
        if (SessionSO != null)
        {
            SessionSO.OnSessionChanged.RemoveListener(OnSessionChanged);
        }

        _spinner.SetActive(true);
        _shotDataViewer.SetActive(false);
        _noSession.SetActive(false);
        _viewr.SetActive(false);

        SessionSO = session;
        SessionSO.OnSessionChanged.AddListener(OnSessionChanged);
        _title.text = session.Session.CreatedAt + "  " + session.Session.Name;
        // The coroutine runs on the IVHelper singleton, so it is not stopped when this object's
        // GameObject is deactivated.
        SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(SetTableCoroutine());
    }

    private void OnDestroy()
    {
        if (SessionSO != null)
        {
            SessionSO.OnSessionChanged.RemoveListener(OnSessionChanged);
        }
    }

    IEnumerator SetTableCoroutine()
    {
        // ShotLogs and ShotLogDictionary are read only after loading has finished.
        yield return SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(SessionSO.LoadShotLogsCoroutine());
        _spinner.SetActive(false);
        _noSession.SetActive(false);
        _viewr.SetActive(true);
        _shotDataViewer.SetActive(true);
        _table.Set(SessionSO);
        _clubGrouping.Set(SessionSO);
        if (SessionSO.ShotLogs.Count > 0)
        {
            List<IVClubTypeEnum> clubTypes = SessionSO.ShotLogDictionary.Keys.ToList();
            // The current player's club is preferred. Otherwise the keys are sorted and the lowest
            // enum value is shown.
            if (clubTypes.Contains(IVGameData.CurrentPlayer.currentClub.type))
            {
                SetClub(IVGameData.CurrentPlayer.currentClub.type);
            }
            else
            {
                clubTypes.Sort();
                SetClub(clubTypes[0]);
            }
        }
        else
        {
            _table.Clear();
            _clubGrouping.Clear();
        }
    }

    public void SetClub(IVClubTypeEnum club)
    {
        if (SessionSO == null || SessionSO.Session == null)
        {
            return;
        }
        // The club is remembered even when it has no logs, so OnSessionChanged shows it again.
        _currentClub = club;
        if (SessionSO.ShotLogDictionary.ContainsKey(club))
        {
            _table.SetClub(club);
            _clubGrouping.SetClub(club);
        }
        else
        {
            _table.Clear();
            _clubGrouping.Clear();
        }
    }


    void OnSessionChanged()
    {
        SetClub(_currentClub);
    }

    public void OnDeleteShotButtonClick()
    {
        try
        {
            // Runs in order: database delete, then the shot count, the log lists, the per-club
            // count, and finally the session row saved with the recounted per-club JSON.
            IVShotLog currentShotLog = SessionSO.SelectedShotLog;
            //1. Database
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.Delete(currentShotLog);

            // Database Session
            IVSession currentSession = SessionSO.Session;
            currentSession.ShotCount -= 1;
            SessionSO.ShotLogs.Remove(currentShotLog);
            // Clearing the selection makes the rebuilt table fall back to its first row.
            SessionSO.SelectedShotLog = null;
            SessionSO.ShotLogDictionary[currentShotLog.ClubType].Remove(currentShotLog);
            SessionSO.ShotCountByClub[currentShotLog.ClubType] -= 1;
            currentSession.ShotCountByClub = Newtonsoft.Json.JsonConvert.SerializeObject(SessionSO.ShotCountByClub);
            SingletonMonoBehaviour<IVDatabaseManager>.Instance.UpdateTable(currentSession);

            // Listeners include OnSessionChanged, which calls SetClub(_currentClub) and rebuilds
            // the table without the deleted log.
            SessionSO.OnSessionChanged.Invoke();


        }
        catch (Exception)
        { }
    }
}
