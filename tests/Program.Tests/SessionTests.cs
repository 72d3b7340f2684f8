/*
 * Runs the practice-session features end to end in the hosted Unity loop. The constructor builds
 * the managers the scene needs, restarts the database manager on a new data folder, and creates a
 * player with a bag. It then gives the session popup prefab the shot logger's session asset, so
 * both read and write the same one. Helpers simulate a shot by filling IVGameData and raising Shot
 * then ShotDone, open the session popup through its scene button, and wait for the log viewer's
 * query. Tests check database rows, popup texts read by reflection, CSV output and bag presets.
 * Dispose restores the scene, unit, host setup and game data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.UI;
using Xunit;
using static TestHost;
using Object = UnityEngine.Object;

// Practice sessions, shot logs, CSV export, the mini board and the golf bag, through the
// session popup, IVShotLogger, IVSessionSO, the printers and the bag popup, against the SQLite file
// that SimpleSQL's stand-in keeps in a fresh data folder.
public class SessionTests : IDisposable
{
    /// <summary>
    /// Used for every reflection lookup, because the tests read and set private serialized members
    /// such as _currentSession, _logViewer and _columns.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// The new data folder; the database file and the Exports copy of a CSV are looked for under
    /// it.
    /// </summary>
    readonly string data;
    /// <summary>
    /// The session asset taken from the driving range's shot logger; tests compare popup selections
    /// with it and read its in-memory counts.
    /// </summary>
    readonly IVSessionSO current;
    /// <summary>
    /// Captured at field initialization, before the constructor switches the scene to the driving
    /// range, so Dispose can put the earlier scene back.
    /// </summary>
    readonly IVSceneEnum sceneWas = IVSceneController.CurrentScene;
    readonly DistanceUnitOption unitWas;
    /// <summary>
    /// Objects this test created, destroyed in Dispose; Scene&lt;T&gt; and the constructor's
    /// database manager add to it.
    /// </summary>
    readonly List<Object> built = new List<Object>();
    /// <summary>
    /// The host's setup hook is saved here because the constructor replaces it and Dispose must
    /// restore it for other test classes.
    /// </summary>
    readonly Action<GameObject[]> setup = HostObjects.Setup;
    static IVDatabaseManager Db => IVDatabaseManager.Instance;
    static IVAllClubInfoSO Clubs => IVClubInfoManager.Instance.AllClubInfoSO;

    public SessionTests()
    {
        data = TestHost.NewDataFolder();
        // Each object built from here on gets the prefab setup and then the practice scene's
        // setup.
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        HostSettings.Platform = RuntimePlatform.Android;
        // A manager is built only when none exists, so singletons left by an earlier test are
        // reused instead of duplicated.
        foreach (var t in new[] { typeof(IVGameSettingManager), typeof(EventSystem), typeof(IVPopupManager), typeof(IVLocalizationManager), typeof(IVUserManager), typeof(IVHelper), typeof(IVClubInfoManager) })
            if (Object.FindObjectOfType(t) == null) HostObjects.Build(t, t.Name, false);
        Assert.True(Run(() => IVLocalizationManager.Instance.Localized), "localization");
        unitWas = IVGameSettingManager.DistanceUnit;
        // Meters and meters per second make shots log with DistanceUnitOption.Meter and make the
        // CSV headers read (m) and (m/s).
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.Meter;
        IVGameSettingManager.SpeedUnit = SpeedUnitOption.MeterPerSecond;
        // Club infos load asynchronously from Addressables; the callback sets done, and the
        // assertion also requires the loaded asset to be non-null.
        if (Clubs == null) { bool done = false; IVClubInfoManager.Instance.GetClubInfosFromAddressable(() => done = true); Assert.True(Run(() => done) && Clubs != null, "clubs"); }
        // The database manager of the Intro scene, started on this data folder: its migration runs.
        foreach (var old in Object.FindObjectsOfType<IVDatabaseManager>()) Object.Destroy(old.gameObject);
        // Unity's Destroy takes effect at the end of a frame, so a step runs first; without it the
        // old and new database managers would exist together.
        HostLoop.Step(1 / 60f);
        built.Add(HostObjects.Build(typeof(IVDatabaseManager), "IVDatabaseManager", false));
        // This step lets the new manager start and run its migration before any test queries the
        // database.
        HostLoop.Step(1 / 60f);

        var player = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        (player.nickname, player.myBag) = ("Kim", ScriptableObject.CreateInstance<IVMyBagSO>());
        // The bag is filled from all club infos, so its club list has one entry per club type.
        player.myBag.Init(Clubs);
        player.currentClub = Clubs.FindClubInfo(IVClubTypeEnum.Iron7);
        // Hit, the logger and the bag popup all read the player from IVGameData.CurrentPlayer.
        IVGameData.CurrentPlayer = player;
        // The driving range's shot logger and the session popup share the scene's session asset.
        var logger = Scene<IVShotLogger>();
        // The logger's private session asset is read here, so the tests see the session the logger
        // writes to.
        current = (IVSessionSO)typeof(IVShotLogger).GetField("_currentSession", Any).GetValue(logger);
        // Set on the Resources prefab itself, so every popup instantiated from it carries the
        // logger's session asset.
        typeof(IVSessionPopup).GetField("_currentSession", Any).SetValue(Resources.Load<GameObject>("Popup/IVSessionPopup").GetComponent<IVSessionPopup>(), current);
        // Set by reflection; the logged Mode "DrivingRange" and the CSV place "Driving Ranges" are
        // checked against this scene.
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, IVSceneEnum.DRIVINGRANGES_SCENE);
    }

    public void Dispose()
    {
        typeof(IVSceneController).GetProperty("CurrentScene").SetValue(null, sceneWas);
        IVGameSettingManager.DistanceUnit = unitWas;
        // Raised while the test's objects still exist, before they are destroyed below.
        IVGameEvent.RaiseEvent(IVGameEventEnum.ExitGame);
        // Entries may be GameObjects or Components; a Component's whole GameObject goes. The null
        // check uses Unity's equality, so objects already destroyed are skipped.
        foreach (var o in built) if (o != null) Object.Destroy(o is Component c ? c.gameObject : o);
        // Popups are instantiated by the UI and are not in built, so they are found and destroyed
        // separately.
        foreach (var p in Object.FindObjectsOfType<IVSessionPopup>()) Object.Destroy(p.gameObject);
        // One frame lets the deferred destroys finish before IVGameData is reset.
        HostLoop.Step(1 / 60f);
        IVGameData.Reset();
        HostObjects.Setup = setup;
    }

    /// <summary>
    /// Builds the component on its own GameObject, records it for Dispose and steps one frame so
    /// Awake and Start run. If the component removes itself, as the session UI does for a guest,
    /// the returned value compares equal to null.
    /// </summary>
    T Scene<T>() where T : Component { var go = HostObjects.Build(typeof(T), typeof(T).Name, false); built.Add(go); HostLoop.Step(1 / 60f); return go.GetComponent<T>(); }


    // One shot through the game's events, as a sensor shot ends in the driving range.
    static void Hit(IVClubTypeEnum club, float speed, float carry, float side)
    {
        // The logger records the player's current club, so it is set before the events.
        IVGameData.CurrentPlayer.currentClub = Clubs.FindClubInfo(club);
        // The target is 150 ahead, which every log stores as TargetDistance 150.
        IVGameData.BallStartPosition = Vector3.zero; IVGameData.TargetPosition = new Vector3(0, 0, 150);
        IVGameData.ShotData.Speed = speed; IVGameData.ShotData.Angle = 14; IVGameData.ShotData.IsValidSpeed = true;
        var r = IVGameData.ShotResult;
        // Total is carry plus 6; for example, carry 100 with side -2 gives total 106 and a stop
        // position of (-2, 0, 106).
        r.CarryDistance = carry; r.TotalDistance = carry + 6; r.ApexHeight = 20; r.SideError = side; r.LandingAngle = 40;
        r.StartPosition = Vector3.zero; r.TargetPosition = new Vector3(0, 0, 150); r.StopPosition = new Vector3(side, 0, carry + 6);
        IVGameData.ClubData.Path = 1.5f; IVGameData.ClubData.DynamicLoft = 20;
        // Shot and then ShotDone is the order a sensor shot ends in; the tests check the log rows
        // only after both are raised.
        IVGameEvent.RaiseEvent(IVGameEventEnum.Shot);
        IVGameEvent.RaiseEvent(IVGameEventEnum.ShotDone);
    }

    // The session popup as the session button of a mode's scene opens it (0 range, 2 putting); "name" makes a new session through its create popup.
    IVSessionPopup OpenPopup(string name = null, int mode = 0)
    {
        var ui = Scene<IVSessionUI>();
        // _mode is private and picks which mode's sessions the popup lists.
        typeof(IVSessionUI).GetField("_mode", Any).SetValue(ui, mode);
        // Includes inactive children, so the button is found even when it is hidden.
        ui.GetComponentInChildren<Button>(true).onClick.Invoke();
        HostLoop.Step(1 / 60f);
        var popup = Object.FindObjectsOfType<IVSessionPopup>().Last();
        if (name == null) return popup;
        popup.OnNewSessionButtonClick();
        var create = Object.FindObjectOfType<IVCreateSessionPopup>();
        var field = ((IVInputfieldTemplate)typeof(IVCreateSessionPopup).GetField("_inputField", Any).GetValue(create))._inputField;
        var ok = (Button)typeof(IVCreateSessionPopup).GetField("_OKButton", Any).GetValue(create);
        // An empty name is tried first; create != null uses Unity's equality, so a popup destroyed
        // by the empty OK would fail the assertion.
        field.text = "";
        ok.onClick.Invoke();
        HostLoop.Step(1 / 60f);
        Assert.True(create != null, "an empty name keeps the create popup open");
        field.text = name;
        ok.onClick.Invoke();
        // The new session is created and then loaded by the viewer, so the popup is returned only
        // after the load finishes.
        Loaded(popup);
        return popup;
    }

    // The viewer's query runs on a worker thread for about a frame's time; its coroutine reads the result a frame later.
    static IVShotLogViewer Loaded(IVSessionPopup p)
    {
        // SpinUntil blocks the real thread for up to 5000 ms because the query runs on a worker
        // thread, not in the host loop. SessionSO may still be null, hence ?. and == true.
        Assert.True(SpinWait.SpinUntil(() => Viewer(p).SessionSO?.LoadDone == true, 5000), "session loaded");
        HostLoop.Step(1 / 60f); HostLoop.Step(1 / 60f);
        return Viewer(p);
    }

    static IVShotLogViewer Viewer(IVSessionPopup p) => (IVShotLogViewer)typeof(IVSessionPopup).GetField("_logViewer", Any).GetValue(p);

    /// <summary>
    /// The session id is bound to the ? parameter instead of being spliced into the SQL text.
    /// </summary>
    List<IVShotLog> Logs(int session) => Db.Query<IVShotLog>("SELECT * FROM IVShotLog WHERE SessionID = ?", session);

    // A started session with shots of two clubs: 7-iron 100 and 110 (side -2, 2), driver 200.
    IVSessionPopup Practice()
    {
        var popup = OpenPopup("Range1");
        // Continuing makes the new session current before the shots, so each log carries its
        // SessionID.
        popup.OnContinueButtonClick();
        Hit(IVClubTypeEnum.Iron7, 40, 100, -2);
        Hit(IVClubTypeEnum.Iron7, 42, 110, 2);
        Hit(IVClubTypeEnum.Driver, 65, 200, 5);
        return popup;
    }

    [Fact]
    public void TheMigrationRunsOnTheShippedTablesAndQueriesTakeParameters()
    {
        // Version 2 is what the migration leaves in PlayerPrefs after the database manager starts
        // on the new folder.
        Assert.Equal(2, PlayerPrefs.GetInt("IVDatabaseVersion", 0));
        Assert.True(Db.ExistTable<IVSession>() && Db.ExistTable<IVShotLog>() && Db.ExistTable<IVMyBagPreset>() && Db.ExistTable<IVMyBagPresetClub>());
        // The name holds quotes and SQL text; a parameter-bound insert and lookup keep it as plain
        // data, so the table survives and the exact name is found.
        var s = new IVSession { Name = "O'Neil\"; DROP TABLE IVSession; --", Mode = 2, LastModified = "x" };
        Db.Insert(s);
        // The folder is new, so the first row gets SessionID 1.
        Assert.Equal(1, s.SessionID);
        Assert.True(Db.TryGetRecords("Name", s.Name, out List<IVSession> found));
        Assert.Equal((1, 2), (found.Single().SessionID, found.Single().Mode));
        // A batch goes in one transaction and each row gets its id back.
        var clubs = Enumerable.Range(0, 3).Select(i => new IVMyBagPresetClub { MyBagID = 7, ClubType = (IVClubTypeEnum)i, IsSwingStick = i == 1 }).ToList();
        Db.Insert(clubs);
        Assert.Equal(new[] { 1, 2, 3 }, clubs.Select(c => c.ClubID));
        Assert.True(Db.TryGetRecords("MyBagID", 7, out List<IVMyBagPresetClub> back));
        Assert.Equal(new[] { false, true, false }, back.Select(c => c.IsSwingStick));
        // Club type value 2 is Wood3 in the enum.
        Assert.Equal(IVClubTypeEnum.Wood3, back[2].ClubType);
        Db.Delete(back);
        // TryGetRecords returns false on an empty table but still hands back a non-null list.
        Assert.False(Db.TryGetRecords<IVMyBagPresetClub>(out var none));
        Assert.NotNull(none);
        // A preset name is unique in the table.
        Db.Insert(new IVMyBagPreset { Name = "A" });
        Assert.ThrowsAny<Exception>(() => Db.Insert(new IVMyBagPreset { Name = "A" }));
        Assert.True(File.Exists(Path.Combine(data, "SimpleSQL.db")));
    }

    [Fact]
    public void NewSessionIsStoredPerModeAndContinued()
    {
        // Inserted directly with Mode 2, so the driving range list, which shows mode 0, must leave
        // it out.
        Db.Insert(new IVSession { Name = "Putts", Mode = 2, CreatedAt = "01-01-2024", LastModified = "2024.01.01-10:00:00" });
        var popup = OpenPopup("Range1");
        var stored = Db.Query<IVSession>("SELECT * FROM IVSession WHERE Mode = ?", 0).Single();
        // A new session starts with ShotCount 0 and CreatedAt set to today's date in MM-dd-yyyy
        // format.
        Assert.Equal(("Range1", 0, DateTime.Now.ToString("MM-dd-yyyy")), (stored.Name, stored.ShotCount, stored.CreatedAt));
        Assert.Single(popup.GetComponentsInChildren<IVSessionItem>(true));
        popup.OnContinueButtonClick();
        Assert.Equal(stored.SessionID, current.Session.SessionID);
        // Run waits until the popup's GameObject is destroyed, which Unity's equality reports as
        // null.
        Assert.True(Run(() => popup == null), "continue closes the popup");
        // A second opening lists it with the current session selected; the putting session is not listed.
        var again = OpenPopup();
        // First throws if no text equals "Range1", so the item must show the session's name.
        Assert.Equal("Range1", again.GetComponentsInChildren<IVSessionItem>(true).Single().GetComponentsInChildren<TMP_Text>(true).Select(t => t.text).First(t => t == "Range1"));
        // The putting scene's button lists the putting session only.
        again.Close();
        Assert.Contains("Putts", OpenPopup(null, 2).GetComponentsInChildren<IVSessionItem>(true).Single().GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
        // A guest has no session button.
        var users = IVUserManager.Instance;
        // IsGuest is set by reflection; the finally block clears it so later tests do not run as a
        // guest.
        typeof(IVUserManager).GetProperty("IsGuest").SetValue(users, true);
        try { var ui = Scene<IVSessionUI>(); HostLoop.Step(1 / 60f); Assert.True(ui == null); }
        finally { typeof(IVUserManager).GetProperty("IsGuest").SetValue(users, false); }
    }

    [Fact]
    public void EveryShotIsLoggedWithItsDataAndCounts()
    {
        Practice();
        var id = current.Session.SessionID;
        var logs = Logs(id);
        Assert.Equal(new[] { IVClubTypeEnum.Iron7, IVClubTypeEnum.Iron7, IVClubTypeEnum.Driver }, logs.Select(l => l.ClubType).ToArray());
        // Mode, unit and target are the same for all three shots because the scene, the settings
        // and Hit's target do not change.
        Assert.All(logs, l => Assert.Equal(("DrivingRange", DistanceUnitOption.Meter, 150), (l.Mode, l.DistanceUnitOption, l.TargetDistance)));
        // The columns hold JSON; the values are parsed back and compared to 3 decimal places.
        Assert.Equal(110, IVShotResult.FromJson(logs[1].ShotResult).CarryDistance, 3);
        Assert.Equal(42, IVShotData.FromJson(logs[1].ShotData).Speed, 3);
        Assert.Equal(20, IVClubData.FromJson(logs[2].ClubData).DynamicLoft, 3);
        var session = Db.Query<IVSession>("SELECT * FROM IVSession WHERE SessionID = ?", id).Single();
        Assert.Equal(3, session.ShotCount);
        // Only the length is compared, so the order of the two keys in the stored JSON does not
        // matter.
        Assert.Equal("{\"Driver\":1,\"Iron7\":2}".Length, session.ShotCountByClub.Length);
        // The in-memory counts on the session asset are updated along with the stored row.
        Assert.Equal(2, current.ShotCountByClub[IVClubTypeEnum.Iron7]);
    }

    [Fact]
    public void ReviewShowsTheClubsTableAveragesAndEllipse()
    {
        Practice();
        var popup = OpenPopup();
        var viewer = Loaded(popup);
        var item = popup.GetComponentsInChildren<IVSessionItem>(true).Single();
        var clubItems = item.GetComponentsInChildren<IVSessionClubItem>(true);
        // Club items are listed in club order, so Driver comes before the 7-iron even though it
        // was hit last.
        Assert.Equal(new[] { IVClubTypeEnum.Driver, IVClubTypeEnum.Iron7 }, clubItems.Select(c => c.Club).ToArray());
        viewer.SetClub(IVClubTypeEnum.Iron7);
        var table = typeof(IVShotLogViewer).GetField("_table", Any).GetValue(viewer);
        TMP_Text[] Row(string field) => (TMP_Text[])typeof(IVShotLogRowDR).GetField("_columns", Any).GetValue(table.GetType().GetField(field, Any).GetValue(table));
        // Column 9 is carry: the average of 100 and 110 is 105.0.
        Assert.Equal("105.0", Row("_average")[9].text);
        // The deviation is the population standard deviation: carries 100 and 110 are each 5 from
        // the mean, so it is 5.0.
        Assert.Equal("5.0", ((TMP_Text[])typeof(IVShotLogRowDeviationDR).GetField("_columns", Any)
            .GetValue(table.GetType().GetField("_deviation", Any).GetValue(table)))[9].text);
        // The spread ellipse needs three shots of a club.
        Hit(IVClubTypeEnum.Iron7, 41, 104, 0);
        // The popup is reopened so the viewer reloads the session with the third 7-iron shot.
        popup.Close();
        viewer = Loaded(OpenPopup());
        viewer.SetClub(IVClubTypeEnum.Iron7);
        var grouping = (IVClubGroupingSessionUI)typeof(IVShotLogViewer).GetField("_clubGrouping", Any).GetValue(viewer);
        // Three stored stop positions for the club are what the grouping needs to draw the
        // ellipse.
        Assert.Equal(3, ((List<Vector2>)typeof(IVClubGrouping).GetField("_stopPositions", Any).GetValue(grouping)).Count);
    }

    [Fact]
    public void DeletingAShotUpdatesCountsAndDeletingASessionItsLogs()
    {
        Practice();
        var id = current.Session.SessionID;
        var viewer = Loaded(OpenPopup());
        var so = viewer.SessionSO;
        // Deletion acts on the selected log, here the first 7-iron shot.
        so.SelectedShotLog = so.ShotLogDictionary[IVClubTypeEnum.Iron7][0];
        viewer.OnDeleteShotButtonClick();
        // The two remaining logs keep their insertion order.
        Assert.Equal(new[] { IVClubTypeEnum.Iron7, IVClubTypeEnum.Driver }, Logs(id).Select(l => l.ClubType).ToArray());
        var stored = Db.Query<IVSession>("SELECT * FROM IVSession WHERE SessionID = ?", id).Single();
        Assert.Equal(2, stored.ShotCount);
        Assert.Contains("\"Iron7\":1", stored.ShotCountByClub);
        // The last shot of a club: its count drops to zero and its club item goes.
        so.SelectedShotLog = so.ShotLogDictionary[IVClubTypeEnum.Driver][0];
        viewer.OnDeleteShotButtonClick();
        HostLoop.Step(1 / 60f);
        // The club's count stays in the dictionary at zero instead of being removed.
        Assert.Equal(0, so.ShotCountByClub[IVClubTypeEnum.Driver]);
        // Only the 7-iron item is left after the frame step.
        Assert.Single(Object.FindObjectsOfType<IVSessionClubItem>());
        // Delete again: the deleted shot is no longer selected, nothing more goes.
        viewer.OnDeleteShotButtonClick();
        Assert.Equal((0, 1), (so.ShotCountByClub[IVClubTypeEnum.Driver], so.Session.ShotCount));
        // The whole session, after its confirm popup.
        var popup = Object.FindObjectsOfType<IVSessionPopup>().Last();
        // Deleting a session first shows a confirm popup; Close(true) confirms it.
        popup.OnDeleteButtonClick();
        Object.FindObjectOfType<IVSimpleConfirmPopup>().Close(true);
        Assert.Empty(Logs(id));
        Assert.Empty(Db.Query<IVSession>("SELECT * FROM IVSession WHERE SessionID = ?", id));
    }

    [Fact]
    public void ExportWritesTheCsvHandsItOnAndShowsThePath()
    {
        Practice();
        var popup = OpenPopup();
        Loaded(popup);
        popup.OnExportButtonClick();
        // The file name is the session name, the creation date and the mode, joined by hyphens.
        var name = $"Range1-{DateTime.Now:MM-dd-yyyy}-DrivingRange.csv";
        var file = Path.Combine(Application.temporaryCachePath, name);
        Assert.True(File.Exists(file));
        // A second copy is written to the Exports folder under the data folder.
        Assert.True(File.Exists(Path.Combine(data, "Exports", name)));
        var message = Object.FindObjectOfType<IVSessionExportPopup>();
        // The message text ends with a blank line followed by the temporary path.
        Assert.EndsWith("\n\n" + file, ((TMP_Text)typeof(IVSessionExportPopup).GetField("_contentText", Any).GetValue(message)).text);
        Assert.StartsWith("Dates," + DateTime.Now.ToString("MM-dd-yyyy") + ",Place,Driving Ranges", File.ReadAllText(file));
    }

    [Fact]
    public void TheMiniBoardCountsTheSessionsShots()
    {
        var board = Scene<IVGameBoardMiniUI>();
        var shots = (TMP_Text)typeof(IVGameBoardMiniUI).GetField("_shotsValue", Any).GetValue(board);
        // With no session continued yet, the board still counts the shot.
        Hit(IVClubTypeEnum.Iron7, 40, 100, 0);
        Assert.Equal("1", shots.text);
        // Continuing a session shows its stored count; each shot adds one.
        OpenPopup("Range1").OnContinueButtonClick();
        // A new session's stored count is 0, and continuing it resets the board.
        Assert.Equal("0", shots.text);
        Hit(IVClubTypeEnum.Iron7, 40, 100, 0);
        Hit(IVClubTypeEnum.Driver, 65, 200, 0);
        Assert.Equal("2", shots.text);
    }

    /// <summary>
    /// Builds a log row directly, without the game, for printer tests; only speed and carry vary,
    /// and total is carry plus 6.
    /// </summary>
    static IVShotLog Log(IVClubTypeEnum club, float carry, float speed, int target = 150)
    {
        var d = new IVShotData { Speed = speed, IsValidSpeed = true };
        var r = new IVShotResult { CarryDistance = carry, TotalDistance = carry + 6 };
        return new IVShotLog { SessionID = 1, ClubType = club, TargetDistance = target, GreenSpeed = "10", ShotData = d.ToJson(), ShotResult = r.ToJson(), ClubData = new IVClubData().ToJson() };
    }

    [Fact]
    public void CsvHasHeaderUnitsClubRowsAverageAndDeviation()
    {
        var logs = new List<IVShotLog> { Log(IVClubTypeEnum.Iron7, 100, 40), Log(IVClubTypeEnum.Driver, 200, 65), Log(IVClubTypeEnum.Iron7, 110, 42) };
        // Splitting on both line endings keeps the test independent of the printer's newline
        // style.
        var lines = new IVShotLogPrinterDR().ToSCV(logs, "03-15-2024").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        Assert.Equal("Dates,03-15-2024,Place,Driving Ranges", lines[0]);
        Assert.Equal("", lines[1]);
        Assert.StartsWith("Club,Index,Ball Speed(m/s),Launch Direction,Launch Angle,Spin Rate,Spin Axis,Back Spin,Side Spin,Apex(m),Carry(m),Total(m),Offline(m)", lines[2]);
        // Clubs in club order, each with its shots, then Average and Deviation (the deviation in meters).
        var cells = lines.Skip(3).Where(l => l != "").Select(l => l.Split(',')).ToArray();
        // Seven rows: the Driver shot with its Average and Deviation, then the two 7-iron shots
        // with theirs.
        Assert.Equal(new[] { "Driver", "", "", "Iron 7", "Iron 7", "", "" }.Length, cells.Length);
        // Column 1 is the index within the club, starting at 0, and column 10 is carry.
        Assert.Equal(("0", "200.0"), (cells[0][1], cells[0][10]));
        Assert.Equal(new[] { "Average", "Deviation" }, new[] { cells[1][1], cells[2][1] });
        Assert.Equal(("1", "110.0"), (cells[4][1], cells[4][10]));
        // Speeds 40 and 42 average to 41.0; carries 100 and 110 average to 105.0.
        Assert.Equal(("Average", "41.0", "105.0"), (cells[5][1], cells[5][2], cells[5][10]));
        // Population deviations: speeds 40 and 42 give 1.0, and carries 100 and 110 give 5.0.
        Assert.Equal(("Deviation", "1.0", "5.0"), (cells[6][1], cells[6][2], cells[6][10]));
        // Each shot row repeats the club name in column 0.
        Assert.Equal(cells[3][0], cells[4][0]);
        // Switching to yards changes the carry header; Dispose restores the earlier unit.
        IVGameSettingManager.DistanceUnit = DistanceUnitOption.YardYard;
        Assert.Contains("Carry(yd)", new IVShotLogPrinterDR().ToSCV(logs, "d"));
        // An empty list yields an empty string, with no header at all.
        Assert.Equal(string.Empty, new IVShotLogPrinterDR().ToSCV(new List<IVShotLog>(), "d"));
        // Closest to pin groups by target distance; putting has its own place.
        var np = new IVShotLogPrinterNP().ToSCV(new List<IVShotLog> { Log(IVClubTypeEnum.Iron9, 120, 40, 130), Log(IVClubTypeEnum.Iron9, 90, 35, 100) }, "d").Split('\n');
        Assert.StartsWith("Dates,d,Place,Closest to Pin", np[0]);
        Assert.StartsWith("Target Distance,Index,Green Speed", np[2]);
        // Rows are grouped by target, so target 100 comes first although it was logged second; it
        // is index 0 with green speed 10.
        Assert.StartsWith("100,0,10,", np[3]);
        // Its Average row takes only the values flagged valid: a spin not measured and club data left unflagged stay out.
        var spun = new IVShotLog { TargetDistance = 50, GreenSpeed = "10", ShotData = new IVShotData { Speed = 30, SpinRate = 4000 }.ToJson(), ShotResult = new IVShotResult().ToJson(), ClubData = new IVClubData { IsValidPath = true, Path = 4 }.ToJson() };
        var unspun = new IVShotLog { TargetDistance = 50, GreenSpeed = "10", ShotData = new IVShotData { Speed = 34, IsValidSpinRate = false, IsValidBackSpin = false }.ToJson(), ShotResult = new IVShotResult().ToJson(), ClubData = new IVClubData().ToJson() };
        var average = new IVShotLogPrinterNP().ToSCV(new List<IVShotLog> { spun, unspun }, "d").Split('\n')[5].Split(',');
        // Speed averages both logs, (30 + 34) / 2 = 32.0; spin 4000 and path 4.0 come from spun
        // alone.
        Assert.Equal(("Average", "32.0", "4000", "4000", "4.0"), (average[1], average[3], average[6], average[8], average[14]));
        // The range's Average and Deviation rows too (spin rate column).
        var range = new IVShotLogPrinterDR().ToSCV(new List<IVShotLog> { spun, unspun }, "d").Split('\n').Select(l => l.Split(',')).Where(c => c.Length > 5 && (c[1] == "Average" || c[1] == "Deviation"));
        // Column 5 is spin rate: an average of 4000 and a deviation of 0 from the single valid
        // value.
        Assert.Equal(new[] { "4000", "0" }, range.Select(c => c[5]));
        Assert.Contains("Putt", new IVShotLogPrinterPT().ToSCV(new List<IVShotLog> { Log(IVClubTypeEnum.Putter, 3, 2) }, "d").Split('\n')[0]);
    }

    // The bag popup of the settings, for an account.
    IVMyBagSettingPopup BagPopup()
    {
        // The popup is created through the popup manager from its Resources prefab and filled from
        // the current player's bag.
        var popup = IVPopupManager.CreatePopup<bool>(Resources.Load<GameObject>("Popup/IVMyBagSettingPopup")).GetComponent<IVMyBagSettingPopup>();
        popup.Set(IVGameData.CurrentPlayer);
        return popup;
    }

    [Fact]
    public void J71_BagIsSavedAsAPresetLoadedAndDeleted()
    {
        var bag = IVGameData.CurrentPlayer.myBag;
        // The club list is in club order; a 5-iron at 175 and a swing stick on the 7-iron.
        Assert.Equal(Enumerable.Range(0, bag.clubs.Count), bag.clubs.Select(c => (int)c.type));
        var popup = BagPopup();
        bag.clubs[(int)IVClubTypeEnum.Iron5].isIncludedInBag = true;
        bag.clubs[(int)IVClubTypeEnum.Iron5].targetDistance = 175;
        bag.clubs[(int)IVClubTypeEnum.Iron7].isSwingStick = true;
        var included = bag.clubs.Where(c => c.isIncludedInBag).Select(c => c.type).ToList();
        bag.myBagName = "Summer";
        // Close(true) is OK: the bag is saved as a preset under myBagName, with one club row for
        // each included club.
        popup.Close(true);
        Assert.True(Db.TryGetRecords("Name", "Summer", out List<IVMyBagPreset> presets));
        Assert.True(Db.TryGetRecords("MyBagID", presets.Single().MyBagID, out List<IVMyBagPresetClub> rows));
        // The club rows follow the bag's club order.
        Assert.Equal(included, rows.Select(r => r.ClubType));
        Assert.Equal(175, rows.Single(r => r.ClubType == IVClubTypeEnum.Iron5).TargetDistance);
        Assert.True(rows.Single(r => r.ClubType == IVClubTypeEnum.Iron7).IsSwingStick);
        Assert.Contains("Summer", PlayerPrefs.GetString("MyBag1"));
        // Loading the preset after changes restores it; deleting it removes its clubs.
        bag.clubs[(int)IVClubTypeEnum.Iron5].isIncludedInBag = false;
        popup = BagPopup();
        // The load and delete methods are private, so they are invoked by reflection with the
        // stored preset.
        typeof(IVMyBagSettingPopup).GetMethod("LoadMyBagPreset", Any).Invoke(popup, new object[] { presets[0] });
        Assert.True(bag.clubs[(int)IVClubTypeEnum.Iron5].isIncludedInBag);
        typeof(IVMyBagSettingPopup).GetMethod("DeleteMyBagPreset", Any).Invoke(popup, new object[] { presets[0] });
        Assert.False(Db.TryGetRecords<IVMyBagPreset>(out _));
        Assert.False(Db.TryGetRecords<IVMyBagPresetClub>(out _));
        // Deleting the loaded preset also clears the bag's name.
        Assert.Equal("", bag.myBagName);
        popup.Close(false);
        // A guest's bag opens with its preset buttons off and OK keeps it under the guest's key.
        typeof(IVUserManager).GetProperty("IsGuest").SetValue(IVUserManager.Instance, true);
        try { BagPopup().Close(true); }
        finally { typeof(IVUserManager).GetProperty("IsGuest").SetValue(IVUserManager.Instance, false); }
        // The guest's bag is stored as the bag's JSON under the MyBag_Guest key.
        Assert.Equal(bag.ToJson(), PlayerPrefs.GetString("MyBag_Guest"));
    }
}
