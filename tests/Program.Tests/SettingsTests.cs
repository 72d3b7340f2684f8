/*
 * Tests the settings UI in the hosted loop. The constructor finds or builds the managers, waits
 * for localization and resets settings. Helpers build the settings page, click through Unity's
 * event system with one frame step after each click, and read private fields by reflection. Tests
 * open option popups, change values, and check both the stored setting and the page label; others
 * cover the graphics panels reached from the Main scene, tutorial paging and the test-mode tap
 * sequence. Dispose reloads Multi if the scene table was swapped, destroys leftover popups and
 * panels, and resets language and settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestHost;

// Settings through the settings page the Player builds, the home panels and the test-mode taps.
public class SettingsTests : IDisposable
{
    readonly Action<GameObject[]> setup = HostObjects.Setup;
    /// <summary>
    /// The scene table is saved so Dispose can tell whether a test swapped it.
    /// </summary>
    readonly Func<string, Type[]> table = HostScenes.Table;

    public SettingsTests()
    {
        TestHost.NewDataFolder();
        // When the configured content path is missing, the src/Content folder under the test root
        // is used.
        if (!Directory.Exists(HostSettings.ContentPath)) HostSettings.ContentPath = Path.Combine(TestHost.Root, "src/Content");
        HostObjects.Setup = Prefabs.Setup;
        Manager<IVGameSettingManager>();
        Manager<EventSystem>();
        Manager<IVUserManager>();
        Manager<IVPopupManager>();
        Manager<IVLocalizationManager>();
        Assert.True(Run(() => IVLocalizationManager.Instance.Localized), "localization");
        // Settings start from their defaults, so each test's first labels and selections are
        // known.
        IVGameSettingManager.ResetGameSetting();
    }

    public void Dispose()
    {
        // Only the graphics test swaps the table; Multi is loaded while that table is still in
        // place, and the saved table is then restored.
        if (HostScenes.Table != table) { SceneManager.LoadScene("Multi"); HostLoop.Step(1 / 60f); HostScenes.Table = table; }
        foreach (var p in UnityEngine.Object.FindObjectsOfType<Component>().Where(c => c is IClose || c is IVSettingPanel || c is IVGraphicSetting))
            UnityEngine.Object.Destroy(p.gameObject);
        HostLoop.Step(1 / 60f);
        // The language test leaves Japanese selected, so English is set back here.
        IVLocalizationManager.Instance.ChangeLanguage(LanguageOption.English);
        IVGameSettingManager.ResetGameSetting();
        HostObjects.Setup = setup;
    }

    static T Manager<T>() where T : Component
    {
        var found = UnityEngine.Object.FindObjectOfType<T>();
        // An existing instance is reused; otherwise the component is built on a new GameObject.
        return found != null ? found : HostObjects.Build(typeof(T), typeof(T).Name, false).GetComponent<T>();
    }


    static void Click(Component c)
    {
        // Sends a pointer click to the object's click handlers, and the step lets any popup it
        // opens or destroys take effect.
        ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        HostLoop.Step(1 / 60f);
    }

    static T Open<T>(Component button) where T : Component
    {
        Click(button);
        // Single throws on zero or several popups, so a popup left open earlier fails the test.
        var popup = UnityEngine.Object.FindObjectsOfType<T>().Single();
        return popup;
    }

    static IVSettingPanel Page()
    {
        var page = HostObjects.Build(typeof(IVSettingPanel), "IVSettingPanel", false).GetComponent<IVSettingPanel>();
        HostLoop.Step(1 / 60f);
        return page;
    }

    /// <summary>
    /// Options are found by their GameObject name among the page's setting buttons.
    /// </summary>
    static Component Option(IVSettingPanel page, string name) => page.GetComponentsInChildren<IVGameSettingButton>().Single(b => b.name == name);
    static string Label(Component option) => ((IVLocalizedText)Get(option, "_value")).text;
    static object Get(object o, string f) => o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    /// <summary>
    /// The localization key is the enum type name, a dot and the value, for example
    /// SpinMeasurementOption.Calculation.
    /// </summary>
    static string Loc(object option) => IVLocalizationManager.Localize(option.GetType().Name + "." + option);
    /// <summary>
    /// The setting's name is parsed into IVGameSettingEnum and its current value is read.
    /// </summary>
    static object Value(string setting) => IVGameSettingManager.GetGameSettingFromGameSettingEnum((IVGameSettingEnum)Enum.Parse(typeof(IVGameSettingEnum), setting));

    // Select options and the rule: each option is listed with its label, and choosing it saves it and relabels the page.
    [Fact]
    public void EverySelectOptionIsListedAndChoosingItSavesAndRelabels()
    {
        var page = Page();
        foreach (var name in new[] { "SoundEffect", "SoundReady", "DistanceUnit", "SpeedUnit", "CameraWork", "SpinDisplay", "Concede", "_serverLocationOption" })
        {
            var option = Option(page, name);
            // The server location button's name differs from its setting's name, so it is mapped
            // here.
            var setting = name == "_serverLocationOption" ? "ServerLocation" : name;
            var values = Enum.GetValues(Value(setting).GetType()).Cast<object>().ToArray();
            Assert.Equal(Loc(Value(setting)), Label(option));
            // One round per value, so choosing the next value each time walks the whole enum and
            // wraps back to the start.
            for (int i = 0; i < values.Length; i++)
            {
                var popup = Open<IVGameSettingPopupSelect>(option);
                var radios = popup.GetComponentsInChildren<IVSelectOptionRadioToggle>();
                Assert.Equal(values.Select(Loc), radios.Select(r => ((IVLocalizedText)Get(r, "_title")).text));
                int on = Array.IndexOf(values, Value(setting));
                // Exactly one toggle is on, the one for the current value.
                Assert.Equal(new[] { on }, Enumerable.Range(0, radios.Length).Where(k => radios[k].GetComponent<Toggle>().isOn));
                // For example, with two values and the second one on, (1 + 1) % 2 picks the first.
                var pick = values[(on + 1) % values.Length];
                radios[(on + 1) % values.Length].GetComponent<Toggle>().isOn = true;
                HostLoop.Step(1 / 60f);
                Assert.Equal(pick, Value(setting));
                Assert.Equal(Loc(pick), Label(option));
                // Turning a radio on saves the value and closes the popup within the frame.
                Assert.True(popup == null, setting + " popup closes");
            }
        }
        // The player count's options are its own values, which the setter takes.
        foreach (var count in IVGameSettingManager.GetGameSettingOptionList(IVGameSettingEnum.GM_NumOfPlayer))
        {
            IVGameSettingManager.SetGameSettingWithGameSettingEnum(IVGameSettingEnum.GM_NumOfPlayer, count);
            Assert.Equal(count, Value("GM_NumOfPlayer"));
        }
        // Kept in PlayerPrefs when the program quits.
        IVGameSettingManager.SoundEffect = OnOffOption.Off;
        // OnApplicationQuit is private and is invoked by reflection to save settings to
        // PlayerPrefs.
        var quit = typeof(IVGameSettingManager).GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.NonPublic);
        var quitting = typeof(SingletonMonoBehaviour<IVGameSettingManager>).GetProperty("Quitting");
        quit.Invoke(IVGameSettingManager.Instance, null);
        // The singleton's Quitting property is set back to false through its non-public setter
        // after the call.
        quitting.GetSetMethod(true).Invoke(null, new object[] { false });
        // Spaces are removed before matching; Off is stored as 1.
        Assert.Contains("\"SoundEffect\":1", PlayerPrefs.GetString("LastGameSetting").Replace(" ", ""));
    }

    // The green speed steps within its list, the carry slider labels its value.
    [Fact]
    public void UpDownCarryAndDistancePopupsSaveTheirValues()
    {
        var page = Page();
        var green = Option(page, "GreenSpeed");
        var updown = Open<IVGameSettingPopupUpdown>(green);
        Click((Component)Get(updown, "_downButton"));
        // One step down and then eight up lands on the value labelled 3.9, which is stored as
        // GreenSpeedOption._13.
        for (int i = 0; i < 8; i++) Click((Component)Get(updown, "_upButton"));
        Assert.Equal("3.9", ((IVLocalizedText)Get(updown, "_valueText")).text);
        Click((Component)Get(updown, "_OKButton"));
        Assert.Equal(GreenSpeedOption._13, IVGameSettingManager.GreenSpeed);
        Assert.Equal("3.9", Label(green));

        var carry = Open<IVGameSettingPopupCarryDistance>(Option(page, "CarryDistanceAdjustment"));
        Assert.Equal(new[] { "-10%", "+10%" }, new[] { "_minText", "_maxText" }.Select(f => ((TMP_Text)Get(carry, f)).text));
        ((Slider)Get(carry, "_slider")).value = 3;
        Assert.Equal("+3%", ((TMP_Text)Get(carry, "_valueText")).text);
        Click((Component)Get(carry, "_OKButton"));
        Assert.Equal(3, IVGameSettingManager.CarryDistanceAdjustment);
        Assert.Equal("+3%", Label(Option(page, "CarryDistanceAdjustment")));
        var cancelled = Open<IVGameSettingPopupCarryDistance>(Option(page, "CarryDistanceAdjustment"));
        ((Slider)Get(cancelled, "_slider")).value = 7;
        // Cancel discards the slider's 7, and the stored 3 stays.
        Click((Component)Get(cancelled, "_CancelButton"));
        Assert.Equal(3, IVGameSettingManager.CarryDistanceAdjustment);

        // Created through the factory rather than from the page; the factory must return the
        // distance popup type, and OK destroys it.
        var distance = IVGameSettingPopupFactory.CreatePopup(IVGameSettingEnum.PT_DistanceFixed);
        HostLoop.Step(1 / 60f);
        Assert.IsType<IVGameSettingPopupDistance>(distance);
        Click((Component)Get(distance, "_OKButton"));
        Assert.True(distance == null);
    }

    // The spin-measurement popup stores the mode and shows its descriptions; the advanced list only for Measurement.
    [Fact]
    public void SpinModeStoresTheModeAndSwitchesItsDescription()
    {
        var page = Page();
        var popup = Open<IVGameSettingPopupSpinMode>(Option(page, "SpinMeasurement"));
        var list = (GameObject)Get(popup, "_advancedListContainer");
        // The advanced list is shown while the mode is Measurement.
        Assert.True(list.activeSelf);
        // The second radio is Calculation; the mode is saved at once, before OK.
        popup.GetComponentsInChildren<IVSelectOptionRadioToggle>()[1].GetComponent<Toggle>().isOn = true;
        Assert.Equal(SpinMeasurementOption.Calculation, IVGameSettingManager.SpinMeasurement);
        Assert.Equal("SpinMeasurementOption.Calculation.Description1", ((IVLocalizedText)Get(popup, "_spinMeasureDescription1")).LocalizationKey);
        Assert.False(list.activeSelf);
        Click((Component)Get(popup, "_OKButton"));
        Assert.Equal(Loc(SpinMeasurementOption.Calculation), Label(Option(page, "SpinMeasurement")));
    }

    // Choosing a language switches the localization and relabels the page's texts.
    [Fact]
    public void LanguageSwitchRelabelsThePage()
    {
        var page = Page();
        var language = Option(page, "_languageOption");
        var title = (IVLocalizedText)Get(language, "_title");
        // The title is overwritten so the assertion below proves the language change relabels it.
        title.text = "stale";
        var popup = Open<IVGameSettingPopupSelect>(language);
        // The radios follow the enum order, so the enum value gives the index.
        popup.GetComponentsInChildren<IVSelectOptionRadioToggle>()[(int)LanguageOption.Japanese].GetComponent<Toggle>().isOn = true;
        HostLoop.Step(1 / 60f);
        Assert.Equal(LanguageOption.Japanese, IVGameSettingManager.Language);
        Assert.Equal(LanguageOption.Japanese, IVLocalizationManager.Instance.CurrentLanguage);
        Assert.Equal(IVLocalizationManager.Localize("GameSettingEnum.Language"), title.text);
        Assert.Equal(Loc(LanguageOption.Japanese), Label(language));
    }

    // From the Main scene's settings page (as the Player's scene table builds it), the graphic panel saves quality,
    // exposure, saturation and sharpness, and gives the main canvas back on close.
    [Fact]
    public void GraphicSettingsSaveEachPanel()
    {
        // The Player's scene table and setup are used here; Dispose restores both.
        HostScenes.Table = Scenes.Roots;
        HostObjects.Setup = roots => { Prefabs.Setup(roots); Scenes.Practice(roots); };
        Manager<IVSoundManager>();
        SceneManager.LoadScene("Main");
        // Two frames let the Main scene load and its objects start.
        HostLoop.Step(1 / 60f); HostLoop.Step(1 / 60f);
        Click(UnityEngine.Object.FindObjectOfType<IVCTAsNavigationSetter>().settings);
        var canvas = UnityEngine.Object.FindObjectOfType<IVMainCanvas>().GetComponent<Canvas>();
        Click((Component)Get(UnityEngine.Object.FindObjectOfType<IVSettingPanel>(), "_graphicSettingButton"));
        var g = UnityEngine.Object.FindObjectOfType<IVGraphicSetting>();
        // The main canvas is disabled while the graphic setting is open.
        Assert.False(canvas.enabled);
        HostLoop.Step(1 / 60f);

        void Set<T>(string control, Action<Component> change) where T : Component
        {
            var panel = g.GetComponentInChildren<T>(true);
            // Substring(16) drops the 16-character IVGraphicSetting prefix, so
            // IVGraphicSettingQuality opens through _openQuality.
            Click(g.transform.Find("_open" + typeof(T).Name.Substring(16)));
            Assert.True(panel.gameObject.activeSelf);
            change((Component)Get(panel, control));
            Click(panel.transform.Find("_saveButton"));
        }
        Set<IVGraphicSettingQuality>("_mediumToggle", Click);
        Set<IVGraphicSettingExposure>("_slider", s => ((Slider)s).value = 4);
        Set<IVGraphicSettingSaturation>("_slider", s => ((Slider)s).value = 6);
        Set<IVGraphicSettingSharpness>("_slider", s => ((Slider)s).value = 2);
        Assert.Equal(GraphicQuailtyOption.Medium, IVGameSettingManager.GraphicQuality);
        // An exposure slider value of 4 is stored as 4 / 20 = 0.2.
        Assert.Equal(4 / 20f, IVGameSettingManager.Exoposure);
        Assert.Equal(4 / 20f, Value("Exposure"));
        Assert.NotEqual(0f, IVGameSettingManager.Saturation);
        Assert.NotEqual(0f, IVGameSettingManager.Sharpness);

        Click(g.transform.Find("_closeButton"));
        // Closing enables the main canvas again and destroys the graphic setting.
        Assert.True(canvas.enabled);
        Assert.True(g == null);
    }

    // The settings page's tutorial button opens the tutorial; a section's button opens its first page, Next and Prev
    // page through it, Next on the last page returns home, and the exit button closes the tutorial.
    [Fact]
    public void TutorialOpensFromSettingsAndPagesBackHome()
    {
        var page = Page();
        var t = Open<IVTutorial>((Component)Get(page, "_tutorialButton"));
        var home = (GameObject)Get(t, "_homePage");
        var pages = (GameObject[])Get(t, "_usingLaunchMonitorPages");
        string Title() => ((IVLocalizedText)Get(t, "_title")).LocalizationKey;
        Click(home.transform.Find("UsingLaunchMonitor"));
        Assert.False(home.activeSelf);
        Assert.Equal(new[] { true, false, false }, pages.Select(p => p.activeInHierarchy));
        // Next, Next, Prev, Next shows pages 1, 2, 1, 2 (zero-based), and each title key ends in
        // the page number plus one.
        foreach (var (button, shown) in new[] { ("_nextButton", 1), ("_nextButton", 2), ("_prevButton", 1), ("_nextButton", 2) })
        {
            Click((Component)Get(t, button));
            Assert.Equal(Enumerable.Range(0, 3).Select(i => i == shown), pages.Select(p => p.activeInHierarchy));
            Assert.Equal("Tutorial.UsingLaunchMonitor.Title" + (shown + 1), Title());
        }
        // Next on the last page returns to the home page and its title.
        Click((Component)Get(t, "_nextButton"));
        Assert.True(home.activeSelf);
        Assert.Equal("Tutorial.Title", Title());
        Click((Component)Get(t, "_exit"));
        Assert.True(t == null);
    }

    // The home labels; three taps, seven corner clicks and three taps turn on test mode, a fourth phase sets the boot flag and quits.
    [Fact]
    public void HomeLabelsAndTheTestModeTapSequence()
    {
        var hello = HostObjects.Build(typeof(IVHelloUserUI), "IVHelloUserUI", false);
        var weather = HostObjects.Build(typeof(IVAdditionalSetting), "IVAdditionalSetting", false);
        var v = HostObjects.Build(typeof(IVVersionUI), "IVVersionUI", false).GetComponent<IVVersionUI>();
        HostLoop.Step(1 / 60f);
        Assert.Equal("App Version " + Application.version, ((TMP_Text)Get(v, "_App")).text);
        Assert.EndsWith("m/s", ((TMP_Text)Get(weather.GetComponent<IVAdditionalSetting>(), "_windSpeedText")).text);

        var tap = (Component)Get(v, "_App");
        // Presses the left mouse button at (x, 10), once per frame, n times.
        void Corner(int n, float x) { for (int i = 0; i < n; i++) { HostInput.MousePosition = new Vector3(x, 10); HostInput.Press(KeyCode.Mouse0); HostLoop.Step(1 / 60f); } }
        Click(tap); Click(tap);
        Assert.Equal(0, v._debugPhase);
        // The third tap enters phase 1.
        Click(tap);
        Assert.Equal(1, v._debugPhase);
        // Clicks at x = 500 do not advance the phase; clicks at x = 100 do.
        Corner(7, 500);
        Assert.Equal(1, v._debugPhase);
        Corner(7, 100);
        Assert.Equal(2, v._debugPhase);
        // Three more taps reach phase 3 and turn on test mode.
        for (int i = 0; i < 3; i++) Click(tap);
        Assert.Equal(3, v._debugPhase);
        Assert.True(IVDebugManager.TEST_MODE);
        // In phase 3, the corner clicks store the IVIsTestMode flag and request a quit.
        Corner(7, 100);
        Assert.Equal(1, PlayerPrefs.GetInt("IVIsTestMode"));
        Assert.True(HostSettings.QuitRequested);
        // The quit request and test mode are cleared so they do not leak into other tests.
        HostSettings.QuitRequested = false;
        IVDebugManager.TEST_MODE = false;
        foreach (var o in new[] { hello, weather, v.gameObject }) UnityEngine.Object.Destroy(o);
    }
}
