/*
 * Holds one practice session and the shot logs loaded for it, with logs grouped by club type and a
 * shot count per club. SetSession stores the session and parses its per-club counts.
 * LoadShotLogsCoroutine must come after it, because the query uses the session's ID. LoadDone
 * reports whether that load succeeded. Copy shares the other instance's objects and collections
 * rather than duplicating them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "Seeion", menuName = "ScriptableObject/Session")]
public class IVSessionSO : ScriptableObject
{
    public IVSession Session { get; private set; }
    public List<IVShotLog> ShotLogs { get; private set; }
    public Dictionary<IVClubTypeEnum, List<IVShotLog>> ShotLogDictionary = new Dictionary<IVClubTypeEnum, List<IVShotLog>>();
    public Dictionary<IVClubTypeEnum, int> ShotCountByClub { get; private set; }
    public IVShotLog SelectedShotLog { get; set; }


    public UnityEvent OnSessionChanged = new UnityEvent();

    public bool LoadDone { get; private set; }
    
    public void SetSession(IVSession session)
    {
        Session = session;

        // An empty stored string gives an empty dictionary rather than null.
        if (string.IsNullOrEmpty(Session.ShotCountByClub))
            ShotCountByClub = new Dictionary<IVClubTypeEnum, int>();
        else
            ShotCountByClub = JsonConvert.DeserializeObject<Dictionary<IVClubTypeEnum, int>>(Session.ShotCountByClub);
        // A new session invalidates any earlier logs until they are loaded again.
        LoadDone = false;
    }

    public void Copy(IVSessionSO other)
    {
        Session = other.Session;
        ShotLogs = other.ShotLogs;
        ShotLogDictionary = other.ShotLogDictionary;
        ShotCountByClub = other.ShotCountByClub;
        LoadDone = other.LoadDone;
        SelectedShotLog = other.SelectedShotLog;
    }

    public void Reset()
    {
        Session = null;
        ShotLogs = null;
        ShotCountByClub = null;
        ShotLogDictionary.Clear();
        // Reset also drops every subscriber to OnSessionChanged.
        OnSessionChanged.RemoveAllListeners();
        LoadDone = false;
        SelectedShotLog = null;
    }

    public IEnumerator LoadShotLogsCoroutine()
    {
        LoadDone = false;
        ShotLogs = null;
        ShotLogDictionary.Clear();

        // The query and grouping run on a thread-pool thread. Any exception is caught and ignored,
        // so on failure LoadDone stays false and callers should check it.
        Task task = Task.Run(() =>
        {
            string query = string.Format("SELECT * FROM IVShotLog Log Where Log.SessionID == {0}", Session.SessionID);
            try
            {
                ShotLogs = IVDatabaseManager.Instance.Query<IVShotLog>(query);
                for (int i = 0; i < ShotLogs.Count; i++)
                {
                    // Each club type gets its list on first sight, so ShotLogDictionary holds only
                    // types that appear in the logs.
                    if (!ShotLogDictionary.ContainsKey(ShotLogs[i].ClubType))
                        ShotLogDictionary.Add(ShotLogs[i].ClubType, new List<IVShotLog>());

                    ShotLogDictionary[ShotLogs[i].ClubType].Add(ShotLogs[i]);
                }
                LoadDone = true;
            }
            catch { }
        });

        yield return task;

        yield return null;
    }
}
