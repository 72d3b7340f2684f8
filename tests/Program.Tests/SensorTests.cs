/*
 * Drives the launch-monitor link end to end. Each test first uses Connect or Disconnect to bring
 * the shared connector to the state it needs. It then feeds device input through the plugin's
 * exported standin_ calls, or injects raw messages, and steps frames at real-time pace until game
 * data, events or UI reflect that input. The static constructor builds the managers once and turns
 * DeviceConnected and DeviceDisconnected events into deviceUp and connects, which every helper
 * reads. Firmware tests start with OfferUpdate and always end in Restore, so later tests find the
 * original versions, spin mode and setup hook.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.UI;
using Xunit;

// The launch monitor over BLE (SQGConnector + IVHomeGolfManager, as the scene
// "SQGConnect" holds them) against the sensor stand-in libplugin.so (the firmware update with the server stand-in's
// config and firmware file), then the rules they rest on.
// One process-wide plugin and scene, so every test first brings the link to the state it needs.
public class SensorTests : IClassFixture<SensorTests.Cleanup>, IClassFixture<AccountServer>
{
    // After the class: the link dropped and the shared game state left as found.
    public class Cleanup : IDisposable
    {
        /// <summary>
        /// Runs once after the class. A null Sensor means the static constructor never finished, so
        /// there is nothing to undo. It destroys the controller only if a test built it and
        /// restores the shot flags that the shot tests change. The closing frame lets the deferred
        /// Destroy take effect.
        /// </summary>
        public void Dispose()
        {
            if (Sensor == null) return;
            Disconnect();
            if (controller) UnityEngine.Object.Destroy(controller);
            IVGameData.CurrentPlayer = null;
            var s = IVGameData.ShotData;
            s.IsPutt = false;
            s.IsValidSpeed = s.IsValidSpinRate = s.IsValidSpinAxis = s.IsValidBackSpin = s.IsValidSideSpin = true;
            HostLoop.Step(1 / 60f);
        }
    }

    /// <summary>
    /// Entry points exported by the plugin that make the device send data or change what it
    /// reports. Where a test checks the int result, it expects 0.
    /// </summary>
    [DllImport("plugin")] static extern int standin_send_shot(double speed, double angle, double dir, double spin, double axis, double back, double side);
    [DllImport("plugin")] static extern int standin_set_club_data(double path, double face, double attack, double loft);
    [DllImport("plugin")] static extern int standin_set_aim(double angle);
    [DllImport("plugin")] static extern int standin_send_ir(uint code, int action);
    [DllImport("plugin")] static extern int standin_set_battery(int level, int status);
    /// <summary>
    /// Tests pass null for the serial and LM fields and set only the MMI and OS versions.
    /// </summary>
    [DllImport("plugin")] static extern int standin_set_device(string serial, string mmi, string lm, string os);

    /// <summary>
    /// The name Connect asks for. The scan test expects it at RSSI -58, beside a second advertised
    /// device.
    /// </summary>
    const string Name = "LMSIM000000AABBCC";
    /// <summary>
    /// Taken from the singletons in the static constructor, so every test shares one connector and
    /// one manager.
    /// </summary>
    static readonly SQGConnector Sensor;
    static readonly IVHomeGolfManager Manager;
    /// <summary>
    /// Built lazily by the first shot test and reused after that. Cleanup destroys it.
    /// </summary>
    static GameObject controller;
    /// <summary>
    /// Follows the last connection event, not the link itself. Connect and Disconnect wait until
    /// this flag and IsBLEConnected agree.
    /// </summary>
    static bool deviceUp;
    /// <summary>
    /// Count of DeviceConnected events. Tests compare it before and after to prove exactly one
    /// connect happened.
    /// </summary>
    static int connects;
    /// <summary>
    /// The HostObjects.Setup hook that was active before a test swapped it, kept so it can be put
    /// back.
    /// </summary>
    static Action<GameObject[]> setup;

    static SensorTests()
    {
        // The player's data in a folder of its own (the quit at the process's end saves the settings there).
        TestHost.NewDataFolder();
        // Managers the program's scenes hold that the sensor path reads (settings, user).
        HostObjects.Build(typeof(IVGameSettingManager), "IVGameSettingManager", false);
        HostObjects.Build(typeof(IVUserManager), "IVUserManager", false);
        // A copy built after an earlier test made the singleton is destroyed, as in the program.
        HostObjects.Build(typeof(SQGConnector), "SQGConnector", false);
        HostObjects.Build(typeof(IVHomeGolfManager), "IVHomeGolfManager", false);
        // Read after Build, so the held reference is the surviving singleton and not a copy that
        // was destroyed.
        Sensor = SQGConnector.Instance;
        Manager = IVHomeGolfManager.Instance;
        // Registered once for the whole process. The flag and counter therefore see connections
        // made by every test.
        IVGameEvent.AddListener(IVGameEventEnum.DeviceConnected, () => { deviceUp = true; connects++; });
        IVGameEvent.AddListener(IVGameEventEnum.DeviceDisconnected, () => deviceUp = false);
        // One frame so the built managers run their Start before any test uses them.
        HostLoop.Step(1 / 60f);
    }

    // Frames at real-time pace (the plugin's timers are real time) until cond holds or the limit passes.
    static bool Run(Func<bool> done, double seconds = 20) => TestHost.Run(done, seconds, 16);

    /// <summary>
    /// Returns at once when both the event flag and the link already say connected. Otherwise it
    /// starts a connect and fails unless both agree within Run's default 20 seconds.
    /// </summary>
    static void Connect()
    {
        if (deviceUp && Sensor.IsBLEConnected) return;
        Sensor.ConnectBLE(Name);
        Assert.True(Run(() => deviceUp && Sensor.IsBLEConnected), "DeviceConnected");
    }

    static void Disconnect()
    {
        // Skips only when both are down. A half state, such as the event saying down while the
        // link is still up, still calls DisconnectBLE.
        if (!deviceUp && !Sensor.IsBLEConnected) return;
        Sensor.DisconnectBLE();
        Assert.True(Run(() => !deviceUp && !Sensor.IsBLEConnected), "DeviceDisconnected");
    }

    /// <summary>
    /// A bare club asset with only type, number and selection set, for passing to SetClub or
    /// HG_Set_Club.
    /// </summary>
    static IVClubInfoSO Club(IVClubTypeEnum type, int number, int sel)
    {
        var club = ScriptableObject.CreateInstance<IVClubInfoSO>();
        club.type = type; club.clubNumber = number; club.clubSel = sel;
        return club;
    }

    // Debug.Log lines written while act runs and frames pass until one holds text.
    static bool Logged(string text, Action act, float seconds = 12, StringWriter log = null)
    {
        // The current writer is saved so it can be restored in finally even if act throws. The
        // synchronized wrapper keeps writes from any thread and the reads in Run from
        // interleaving. A caller that passes log can parse the whole capture afterwards.
        var was = Console.Out;
        log ??= new StringWriter();
        Console.SetOut(TextWriter.Synchronized(log));
        try { act(); return Run(() => log.ToString().Contains(text), seconds); }
        finally { Console.SetOut(was); }
    }

    [Fact]
    public void ScanConnectAndPollStatus()
    {
        // Scanning starts from a dropped link.
        Disconnect();
        var rssi = new System.Collections.Generic.Dictionary<string, int>();
        // Keyed by name, so repeated results for one device update its RSSI without raising the
        // count above two.
        SQGConnector.fnScanResultHandler onScan = (addr, name, r) => rssi[name] = r;
        Sensor.SetScanResultHandler(onScan);
        Sensor.StartScan(true);
        Assert.True(Run(() => rssi.Count == 2));
        Sensor.UnsetScanResultHandler(onScan);
        Assert.Equal(-58, rssi[Name]);
        Assert.Equal(-81, rssi["LMSIM000000DDEEFF"]);

        int before = connects;
        Connect();
        Assert.Equal(before + 1, connects);
        Assert.Equal(Name, SQGConnector.BluetoothName);
        Assert.Equal(("LMSIM-0001", "1.9.2", "1.8.0", "1.1"), (SQGConnector.CONNECTED_DEVICE_SERIALNUMBER,
            SQGConnector.CONNECTED_DEVICE_MMI_VERSION, SQGConnector.CONNECTED_DEVICE_LM_VERSION, SQGConnector.CONNECTED_DEVICE_OS_VERSION));
        // The status poll runs without a test request after connecting. The test waits for any
        // status other than NONE together with the capacity-charge flag.
        Assert.True(Run(() => Manager.HG_Status != IVHomeGolfManager.HG_STATUS.HG_STATUS_NONE && Manager.IsCapacityCharge));
    }

    [Fact]
    public void DisconnectClearsDevice()
    {
        Connect();
        // Calls DisconnectBLE directly rather than Disconnect, so this test itself waits for the
        // event.
        Sensor.DisconnectBLE();
        Assert.True(Run(() => !deviceUp));
        Assert.False(Sensor.IsBLEConnected);
        // Concatenating the three strings checks in one assert that all of them are empty.
        Assert.Equal("", SQGConnector.CONNECTED_DEVICE_SERIALNUMBER + SQGConnector.CONNECTED_DEVICE_LM_VERSION + SQGConnector.BluetoothName);
        Assert.Equal(-1, SQGConnector.BatteryLevel);
        Assert.False(Manager.IsCapacityCharge);
    }

    [Fact]
    public void ReconnectsAfterResume()
    {
        Connect();
        // The resume shows the waiting popup while it reconnects.
        Found<EventSystem>();
        Found<IVPopupManager>();
        int before = connects;
        // Pausing must drop both the flag and the link. Resuming must reconnect to the same name
        // with exactly one new event.
        HostLoop.Pause(true);
        Assert.True(Run(() => !deviceUp && !Sensor.IsBLEConnected));
        HostLoop.Pause(false);
        Assert.True(Run(() => deviceUp && Sensor.IsBLEConnected));
        Assert.Equal(before + 1, connects);
        Assert.Equal(Name, SQGConnector.BluetoothName);
    }

    [Fact]
    public void AimingStickAlignment()
    {
        Connect();
        standin_set_aim(-2.35);
        // Cleared so the wait below only passes on fresh aim data.
        IVGameData.AimingData.Status = 0; IVGameData.AimingData.Angle = 0;
        // The popup as the settings page opens it, from the Player's prefab data.
        Found<EventSystem>();
        Found<IVPopupManager>();
        setup = HostObjects.Setup;
        // The popup's roots get prefab data and the practice scene. The finally restores the hook
        // even if CreatePopup throws.
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        GameObject popup;
        try { popup = IVPopupManager.CreatePopup<bool>("Popup/IVAimingStickPopup", null); }
        finally { HostObjects.Setup = setup; }
        // The tolerance allows for the float conversion: -2.35 arrives as about -2.35f, with
        // Status 1.
        Assert.True(Run(() => IVGameData.AimingData.Status == 1 && Math.Abs(IVGameData.AimingData.Angle + 2.35f) < 1e-3));
        // The expected text shows a negative angle as L plus the magnitude to one decimal, so 2.35
        // becomes L2.4.
        Assert.Equal("L2.4", popup.transform.Find("AngleText").GetComponent<TMP_Text>().text);
        popup.transform.Find("Ok").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(-2.35f, PlayerPrefs.GetFloat("aiming_stick_angle"), 3);
        // HG_Set_Stick(confirm) ends the sensor's aiming stream.
        Run(() => false, 1);
        IVGameData.AimingData.Status = 0;
        Assert.False(Run(() => IVGameData.AimingData.Status != 0, 1.5f));
    }

    [Fact]
    public void BatteryAndVersions()
    {
        Connect();
        (int level, BLEChargingStauts status) got = default;
        SQGConnector.fnBatteryMessageHandler onBattery = (l, s) => { got = (l, s); return true; };
        Sensor.SetBatteryMessageHandler(onBattery);
        // Level 42 with status 2 must reach the handler as (42, CHARGING) and also set
        // BatteryLevel.
        standin_set_battery(42, 2);
        Assert.True(Run(() => got == (42, BLEChargingStauts.CHARGING)));
        Sensor.UnsetBatteryMessageHandler(onBattery);
        Assert.Equal(42, SQGConnector.BatteryLevel);

        // Built after Connect so it reads the connected device's MMI and OS versions. The extra
        // frame lets it fill the texts.
        var ui = HostObjects.Build(typeof(IVVersionUI), "IVVersionUI", false).transform;
        HostLoop.Step(1 / 60f);
        Assert.Equal("MMI Version 1.9.2", ui.Find("_mmi").GetComponent<TMP_Text>().text);
        Assert.Equal("OS Version 1.1", ui.Find("_os").GetComponent<TMP_Text>().text);
        Assert.True(ui.Find("_lm").gameObject.activeSelf);
        UnityEngine.Object.Destroy(ui.gameObject);
    }

    [Fact]
    public void J46_DetectionBallReadyAndShot()
    {
        Connect();
        if (!controller) controller = HostObjects.Build(typeof(IVHGController), "IVHGController", false);
        var player = ScriptableObject.CreateInstance<IVPlayerInfoSO>();
        IVGameData.CurrentPlayer = player;
        // Set to NoFound so that waiting for BallReady only passes on a new detection.
        IVGameData.BallReadyData.Status = IVBallReadyStatus.NoFound;
        // Club data for the device to report with its next shot.
        standin_set_club_data(1.2, -0.8, -3.1, 12.4);
        int shots = 0;
        UnityEngine.Events.UnityAction onShot = () => shots++;
        IVGameEvent.AddListener(IVGameEventEnum.Shot, onShot);

        // The club choice reaches the sensor, which echoes it in its status reply.
        Assert.True(Logged("club_sel 3, club_num 7", () => player.SetClub(Club(IVClubTypeEnum.Iron7, 7, 3))));
        // Starting the scene begins ball detection.
        IVGameEvent.RaiseEvent(IVGameEventEnum.InitializedScene);
        Assert.True(Run(() => IVGameData.BallReadyData.Status == IVBallReadyStatus.BallReady));
        // Back spin and side spin are sent as NaN. The expected 2997 and 131 below match 3000 ×
        // cos 2.5° and 3000 × sin 2.5°, rounded.
        Assert.Equal(0, standin_send_shot(45, 14.5, -1.2, 3000, 2.5, double.NaN, double.NaN));
        // Waits for exactly one shot and for the dynamic loft of 12.4 that was set above.
        Assert.True(Run(() => shots == 1 && Math.Abs(IVGameData.ClubData.DynamicLoft - 12.4f) < 1e-3));
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, onShot);
        var s = IVGameData.ShotData;
        Assert.Equal((45f, 14.5f, -1.2f, 3000f, 2.5f), (s.Speed, s.Angle, s.Direction, s.SpinRate, s.SpinAxis));
        Assert.Equal((2997f, 131f, false), (s.BackSpin, s.SideSpin, s.IsPutt));
        Assert.Equal((1.2f, -0.8f, -3.1f), (IVGameData.ClubData.Path, IVGameData.ClubData.FaceAngle, IVGameData.ClubData.AttackAngle));
        Assert.True(IVGameData.ClubData.IsValidPath && s.IsValidSideSpin);
    }

    [Fact]
    public void IrKeyDrivesUi()
    {
        Connect();
        // Starts at Null/Released, so the final assert proves that a new IR event arrived.
        var got = (IVIRInputManager.IREvent.Null, IVIRInputManager.IRAction.Released);
        IVIRInputManager.AddListener((e, a) => got = (e, a));
        // Gives up to one second for an EventSystem to exist. The result is not checked.
        Run(() => EventSystem.current != null, 1);
        var button = HostObjects.Build(typeof(Button), "OkButton", false);
        int clicks = 0;
        button.GetComponent<Button>().onClick.AddListener(() => clicks++);
        // The selected object is what the IR key is expected to click.
        EventSystem.current.SetSelectedGameObject(button);
        Assert.Equal(0, standin_send_ir(352, 1));
        Assert.True(Run(() => clicks == 1));
        UnityEngine.Object.Destroy(button);
        Assert.Equal((IVIRInputManager.IREvent.Select, IVIRInputManager.IRAction.Pressed), got);
    }

    static T Found<T>() where T : Component
    {
        // Reuses a component already in the scene. Otherwise it builds an object named after the
        // type.
        var found = UnityEngine.Object.FindObjectOfType<T>();
        return found != null ? found : HostObjects.Build(typeof(T), typeof(T).Name, false).GetComponent<T>();
    }

    static string Text(Component c, string child) => c.transform.Find(child).GetComponent<TMP_Text>().text;

    // The firmware update's start: a device whose MMI (1.9.3) compares above the server config's (1.9.2) connects while
    // the Bluetooth popup is open; OnConnected offers the update. Its OS 1.2 picks the spin mode.
    static IVFirmwarePopup OfferUpdate()
    {
        Found<EventSystem>();
        Found<IVPopupManager>();
        Found<IVLocalizationManager>();
        // Localization must be ready before the popups set their texts.
        Assert.True(Run(() => IVLocalizationManager.Instance.Localized), "localization");
        var config = Found<IVConfigManager>();
        // The config is fetched only once. Later calls reuse it.
        if (config.Config == null) config.StartCoroutine(config.UpdateConfig());
        Assert.True(Run(() => config.Config != null), "config");
        // The popups' prefab data, as the Player gives it.
        setup = HostObjects.Setup;
        // Replaced here and put back only by Restore, so every OfferUpdate must be paired with
        // Restore.
        HostObjects.Setup = roots => Prefabs.Setup(roots);

        // Dropping the link first means the next connect reads the new versions.
        Disconnect();
        standin_set_device(null, "1.9.3", null, "1.2");
        // Set to Measurement so that the switch to Calculation checked below can only come from
        // the OS 1.2 rule.
        IVGameSettingManager.SpinMeasurement = SpinMeasurementOption.Measurement;
        bool? connected = null;
        // Reports true once the connect closes it.
        IVPopupManager.CreatePopup<bool>(HostObjects.Build(typeof(IVBluetoothPopup), "IVBluetoothPopup", true), r => connected = r);
        Connect();
        Assert.True(Run(() => connected == true), "Bluetooth popup closed");
        Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<IVFirmwarePopup>() != null), "firmware popup");
        Assert.Equal(SpinMeasurementOption.Calculation, IVGameSettingManager.SpinMeasurement);
        var popup = UnityEngine.Object.FindObjectOfType<IVFirmwarePopup>();
        Assert.EndsWith("(MMI 1.9.3 >> 1.9.2)</size>", Text(popup, "_title"));
        // Lets the popup's Start run before the test presses its buttons.
        HostLoop.Step(1 / 60f); // its Start
        return popup;
    }

    // The device as other tests expect it (their Connect re-reads the versions).
    static void Restore()
    {
        Disconnect();
        standin_set_device(null, "1.9.2", null, "1.1");
        IVGameSettingManager.SpinMeasurement = SpinMeasurementOption.Measurement;
        // Closes any firmware popups still open, so none carry over into later tests.
        foreach (var p in UnityEngine.Object.FindObjectsOfType<IVFirmwarePopup>()) p.Close(false);
        HostLoop.Step(1 / 60f);
        HostObjects.Setup = setup;
    }

    [Fact]
    public void FirmwareUpdateWrittenInChunksThenDeviceReboots()
    {
        try
        {
            var popup = OfferUpdate();
            var ui = popup.transform;
            var log = new StringWriter();
            // The log is passed in so the progress lines before the final state-3 line can be
            // parsed afterwards.
            Assert.True(Logged("OnDownload(3,4096,-1,0)", () => ui.Find("_updateBtn").GetComponent<Button>().onClick.Invoke(), 12, log));
            // The chunks' progress (state 2, percent last), then "installing" until the device reboots.
            var per = Regex.Matches(log.ToString(), @"OnDownload\(2,4096,\d+,(\d+)\)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            // At least four chunks, never decreasing, ending at 100. The message lists the
            // percents if the check fails.
            Assert.True(per.Count >= 4 && per.SequenceEqual(per.OrderBy(p => p)) && per.Last() == 100, string.Join(",", per));
            Assert.True(ui.Find("_progressUI").gameObject.activeSelf);
            // The device drops the link when it reboots, and the popup reports completion.
            Assert.True(Run(() => !deviceUp && Text(popup, "_descriptions") == "Firmware update complete."));
            Assert.Equal("OK", Text(popup, "_updateBtnText"));
            Assert.False(Sensor.IsBLEConnected);
            // After the reboot the device reports the config's MMI version.
            Connect();
            Assert.Equal("1.9.2", SQGConnector.CONNECTED_DEVICE_MMI_VERSION);
            ui.Find("_updateBtn").GetComponent<Button>().onClick.Invoke();
            // Relies on Unity's null for a destroyed object, so this passes once the OK press has
            // closed the popup.
            Assert.True(Run(() => !popup));
        }
        finally { Restore(); }
    }

    [Fact]
    public void FirmwareDownloadFails()
    {
        // Saved so the finally can restore it before Restore runs.
        var server = HostSettings.ServerUrl;
        try
        {
            var popup = OfferUpdate();
            // Changed only after OfferUpdate, so the config was already fetched from the working
            // server.
            HostSettings.ServerUrl = "http://127.0.0.1:1"; // the firmware file's server is unreachable
            popup.transform.Find("_updateBtn").GetComponent<Button>().onClick.Invoke();
            Assert.True(Run(() => Text(popup, "_progressText") == "Firmware update failed."));
            Assert.Equal("Cancel", Text(popup, "_updateBtnText"));
            Assert.True(popup.transform.Find("_updateBtn").GetComponent<Button>().interactable);
            // A failed download leaves the link up and the device version unchanged. Cancel then
            // closes the popup.
            Assert.True(Sensor.IsBLEConnected && deviceUp);
            Assert.Equal("1.9.3", SQGConnector.CONNECTED_DEVICE_MMI_VERSION);
            popup.transform.Find("_updateBtn").GetComponent<Button>().onClick.Invoke();
            Assert.True(Run(() => !popup));
        }
        finally { HostSettings.ServerUrl = server; Restore(); }
    }

    // Rules: the duplicate filter on the raw hex callback, and a hex shot decoded by an old
    // (unknown, so <= 1.6.18) firmware's valid flags, with -32768 meaning "no value".
    [Fact]
    public void HexMessagesAreFilteredAndDecoded()
    {
        Disconnect();
        // Reflection fetches the connector's private handler so raw notifications can be injected
        // as if they came from the device.
        var raw = (BLEClient.ClientWrapper.CharacteristicValueChangedHandler)typeof(SQGConnector)
            .GetField("mCharacteristicValueChangedHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sensor);
        const string evt = "86602102-6b7e-439a-bdd1-489a3213e9bb";
        int batteries = 0;
        SQGConnector.fnBatteryMessageHandler onBattery = (l, st) => { batteries++; return true; };
        Sensor.SetBatteryMessageHandler(onBattery);
        // Two identical messages in a row count once. The same message after a different one
        // counts again, giving 3 of 4. The pause lets each message be handled.
        foreach (var hex in new[] { "141703", "141703", "141803", "141703" }) { raw(evt, evt.Length, hex, hex.Length); Run(() => false, 0.2f); }
        Assert.Equal(3, batteries);
        Sensor.UnsetBatteryMessageHandler(onBattery);
        // The stored values come from the last message handled.
        Assert.Equal((23, BLEChargingStauts.FULL), (SQGConnector.BatteryLevel, SQGConnector.BatteryChargingStatus));

        // A putter club and an armed detection set up the shot decoded below.
        Manager.HG_Set_Club(HandedOption.Right, Club(IVClubTypeEnum.Putter, 24, 1));
        Manager.HG_Detect_Shot(1);
        int shots = 0;
        UnityEngine.Events.UnityAction onShot = () => shots++;
        IVGameEvent.AddListener(IVGameEventEnum.Shot, onShot);
        const string shot = "110205" + "0080" + "AA05" + "88FF" + "B80B" + "FA00" + "B50B" + "8300";
        raw(evt, evt.Length, shot, shot.Length);
        raw(evt, evt.Length, shot.ToLower(), shot.Length); // a second shot without re-arming is ignored
        Assert.True(Run(() => shots == 1, 2));
        // An extra 0.3 s ensures a late second shot would still be counted before the check.
        Run(() => false, 0.3f);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, onShot);
        var s = IVGameData.ShotData;
        Assert.Equal(1, shots);
        Assert.Equal((0f, 14.5f, -1.2f, 3000f, 2.5f, 2997f, 131f), (s.Speed, s.Angle, s.Direction, s.SpinRate, s.SpinAxis, s.BackSpin, s.SideSpin));
        // Spin rate, back spin and side spin keep their values but are flagged invalid, and the
        // putter makes IsPutt true. Cleanup resets these flags afterwards.
        Assert.Equal((true, false, true, false, false, true), (s.IsValidSpeed, s.IsValidSpinRate, s.IsValidSpinAxis, s.IsValidBackSpin, s.IsValidSideSpin, s.IsPutt));
    }

    // Rules: the version comparisons behind the OS-version poll (lm <= 1.8.0), the valid flags
    // (lm <= 1.6.18), the spin mode (OS > 1.1 -> Calculation) and the firmware prompt (device > config).
    [Fact]
    public void VersionComparisons()
    {
        Assert.Equal(0, IVUtil.CompareFirmwareVersions("1.8.0", "1.8.0"));
        // Text after a space does not lift 1.7.9 above 1.8.0.
        Assert.Equal(-1, IVUtil.CompareFirmwareVersions("1.7.9 build2", "1.8.0"));
        // Parts are compared as numbers, so 10 ranks above 6.
        Assert.Equal(1, IVUtil.CompareVersions("1.10.0", "1.6.18"));
        // An empty version ranks below any real one.
        Assert.Equal(-1, IVUtil.CompareVersions("", "1.6.18"));
        // A missing trailing part counts as equal to 0.
        Assert.Equal(0, IVUtil.CompareFirmwareVersions("1.1", "1.1.0"));
        Assert.Equal(1, IVUtil.CompareFirmwareVersions("1.9.3", "1.9.2"));
    }
}
