// The host's part of Unity's player (stand-in): the settings page's option buttons and the game-setting popups' prefab data.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

public static class SettingsPrefabs
{
    // The settings page's option buttons beside the language and server ones, each named after its IVGameSettingEnum member.
    static readonly string[] Options = { "SoundEffect", "SoundReady", "DistanceUnit", "SpeedUnit", "SpinMeasurement", "CameraWork", "GreenSpeed",
        "SpinDisplay", "Concede", "CarryDistanceAdjustment" };

    public static void Setup(GameObject[] roots)
    {
        foreach (var root in roots)
        {
            if (root.GetComponent<IVSettingPanel>() is IVSettingPanel panel)
            {
                Replace(panel, "_languageOption", Option(panel, "_languageOption", "Language").gameObject);
                Replace(panel, "_serverLocationOption", Option(panel, "_serverLocationOption", "ServerLocation").gameObject);
                Replace(panel, "_golfBallOption", Child(typeof(Button), panel, "_golfBallOption").gameObject);
                foreach (var o in Options) Option(panel, o, o);
                Replace(panel, "_graphicSettingPrefab", GraphicSetting());
            }
            // The version label is the test-mode tap target; the debug manager holds the debugger prefab.
            if (root.GetComponent<IVVersionUI>() is IVVersionUI version)
            {
                var app = (Component)Get(version, "_App");
                app.gameObject.AddComponent<Button>();
                Call(app, version, "ActivateDebugger");
            }
            if (root.GetComponent<IVDebugManager>() is IVDebugManager debug)
                Replace(debug, "_debuggerPrefab", HostObjects.Build(typeof(IVDebugger), "IVDebugger", true));
            // The tutorial: the home page's buttons open its three sections of three pages (hidden until opened); Prev and Next page
            // through a section and the exit button closes the tutorial (shown on the home page, Prev and Next in a section);
            // the title and Next's label carry their keys. The distance slider's fill is an image.
            if (root.GetComponent<IVTutorial>() is IVTutorial tutorial)
            {
                ((IVLocalizedText)Get(tutorial, "_title")).LocalizationKey = "Tutorial.Title";
                Child(typeof(TMPro.TextMeshProUGUI), (Component)Get(tutorial, "_nextButton"), "Text").gameObject.AddComponent<IVLocalizedText>().LocalizationKey = "Tutorial.Next";
                foreach (var (name, pages, open) in new[] { ("ConnectingDevice", "_connectingDevicePages", "OpenConnectingDevicePage"),
                    ("UsingLaunchMonitor", "_usingLaunchMonitorPages", "OpenUsingLaunchMonitorPage"), ("UsingSwingStick", "_usingSwingStckPages", "OpenUsingSwingStickage") })
                {
                    var g = (GameObject)Get(tutorial, "_" + char.ToLower(name[0]) + name.Substring(1) + "GO");
                    Set(tutorial, pages, Enumerable.Range(1, 3).Select(i => Child(typeof(RectTransform), g.transform, "Page" + i).gameObject).ToArray());
                    g.SetActive(false);
                    Call(Child(typeof(Button), ((GameObject)Get(tutorial, "_homePage")).transform, name), tutorial, open);
                }
                foreach (var (button, method) in new[] { ("_prevButton", "PreviousPage"), ("_nextButton", "NextPage") })
                {
                    Call((Component)Get(tutorial, button), tutorial, method);
                    ((Component)Get(tutorial, button)).gameObject.SetActive(false);
                }
                Call(((Component)Get(tutorial, "_exit")).gameObject.AddComponent<Button>(), tutorial, "Close");
            }
            if (root.GetComponent<IVGameSettingPopupDistance>() is IVGameSettingPopupDistance distance)
                ((Component)Get(Get(distance, "_distanceModeSlider"), "_fillRect")).gameObject.AddComponent<Image>();
            if (root.GetComponent<IVGameSettingPopup>() is IVGameSettingPopup popup)
            {
                // Radio options are toggles of one group on the popup; the option template is hidden.
                if (popup is IVGameSettingPopupSelect || popup is IVGameSettingPopupSelectInt || popup is IVGameSettingPopupSpinMode)
                {
                    root.AddComponent<ToggleGroup>();
                    var radio = (IVSelectOptionRadioToggle)Child(typeof(IVSelectOptionRadioToggle), popup, "_radioButtonPrefab");
                    ((Component)Get(radio, "_toggle")).transform.SetParent(null);
                    Set(radio, "_toggle", radio.gameObject.AddComponent<Toggle>());
                    radio.gameObject.SetActive(false);
                    Replace(popup, "_radioButtonPrefab", radio.gameObject);
                }
                // The advanced list's button sits in its container.
                if (popup is IVGameSettingPopupSpinMode spin)
                    ((Component)Get(spin, "_listButton")).transform.SetParent(((GameObject)Get(spin, "_advancedListContainer")).transform, false);
                if (popup is IVGameSettingPopupCarryDistance carry) Call((Component)Get(carry, "_slider"), carry, "OnSliderValueChanged");
            }
            Bag(root);
        }
    }

    // The graphic settings prefab: each panel's slider (or High and Medium toggles) and Save button, an Open button per panel and a Close button.
    static GameObject GraphicSetting()
    {
        var g = HostObjects.Build(typeof(IVGraphicSetting), "IVGraphicSetting", true);
        var root = g.GetComponent<IVGraphicSetting>();
        Call(Child(typeof(Button), root, "_closeButton"), root, "Close");
        foreach (var t in new[] { typeof(IVGraphicSettingQuality), typeof(IVGraphicSettingExposure), typeof(IVGraphicSettingSaturation), typeof(IVGraphicSettingSharpness), typeof(IVGraphicSettingAspectRatio) })
        {
            var panel = t == typeof(IVGraphicSettingAspectRatio) ? (Component)Get(root, "_ratioSetting") : Child(t, root, t.Name.Substring(16));
            Call(Child(typeof(Button), root, "_open" + t.Name.Substring(16)), panel, "SetActive");
            Call(Child(typeof(Button), panel, "_saveButton"), panel, "Save");
            // High and Medium are one group; High's call covers both (Medium on turns High off).
            if (panel is IVGraphicSettingQuality) foreach (var f in new[] { "_highToggle", "_mediumToggle" }) ((Toggle)Get(panel, f)).group = (ToggleGroup)Get(panel, "_options");
            var control = (Component)(Get(panel, "_slider") ?? Get(panel, "_aspectRatioSlider") ?? Get(panel, "_highToggle"));
            if (t != typeof(IVGraphicSettingQuality) && t != typeof(IVGraphicSettingAspectRatio)) { ((Slider)control).minValue = -20; ((Slider)control).maxValue = 20; }
            Call(control, panel, "OnValueChanged");
        }
        return g;
    }

    // The bag popups: a slot opens the club popup; load, save, delete, distance and swing-stick controls; OK and Cancel close with true and false.
    static void Bag(GameObject root)
    {
        var popup = root.GetComponent<IClose>() as Component;
        if (popup is IVMyBagSettingPopup bag)
        {
            foreach (var item in (IVMyBagClubItem[])Get(bag, "_items")) Call(item, bag, "ShowClubSelectPopup", item);
            foreach (var (f, m) in new[] { ("_loadButton", "ShowLoadPresetPopup"), ("_saveButton", "ShowSavePresetPopup") })
            {
                var g = ((Component)Get(bag, f)).gameObject;
                g.AddComponent<IVImageGlowAnim>();
                Call(g.AddComponent<Button>(), bag, m);
            }
        }
        if (popup is IVMyBagClubSelectPopup select)
        {
            root.AddComponent<ToggleGroup>();
            var club = HostObjects.Build(typeof(Toggle), "_clubItemPrefab", true);
            club.AddComponent<IVImageGlowAnim>();
            Child(typeof(TMPro.TextMeshProUGUI), club.transform, "Label");
            Replace(select, "_clubItemPrefab", club);
            Set(select, "_clubBaseItems", System.Enum.GetValues(typeof(IVClubBaseItem.BaseClubType)).Cast<object>().Select(t =>
            {
                var b = (IVClubBaseItem)Child(typeof(IVClubBaseItem), select, t.ToString());
                b.gameObject.AddComponent<Toggle>();
                Set(b, "_type", t);
                return b;
            }).ToArray());
            var group = ((GameObject)Get(select, "_distanceGroup")).transform;
            foreach (var up in new[] { true, false }) Call(Child(typeof(Button), group, up ? "Up" : "Down"), select, "SetDistance", up);
            var stick = (Toggle)Get(select, "_swingStickToggle");
            Call(stick, select, "SetSwingStick", stick);
        }
        if (popup is IVSelectContentsPopup contents)
        {
            root.AddComponent<ToggleGroup>();
            var item = (IVSelectContentsItem)Child(typeof(IVSelectContentsItem), contents, "_itemPrefab");
            ((Component)Get(item, "_toggle")).transform.SetParent(null);
            Set(item, "_toggle", item.gameObject.AddComponent<Toggle>());
            item.gameObject.AddComponent<IVScrollViewItem>();
            item.gameObject.SetActive(false);
            ((Component)Get(contents, "_itemPrefab")).transform.SetParent(null);
            Set(contents, "_itemPrefab", item);
            var delete = Child(typeof(Button), contents.transform, "_deleteButton");
            Call(delete, contents, "Delete");
            Set(contents, "_bottoms", new[] { (Selectable)delete });
        }
        if (popup is IVMyBagSettingPopup || popup is IVMyBagClubSelectPopup || popup is IVSaveMyBagPopup || popup is IVSelectContentsPopup)
            foreach (var ok in new[] { true, false }) Call(Child(typeof(Button), popup.transform, ok ? "_OKButton" : "_cancelButton"), popup, "Close", ok);
        // The bag's OK button is below its save button.
        if (popup is IVMyBagSettingPopup)
            ((Component)Get(popup, "_saveButton")).GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = popup.transform.Find("_OKButton").GetComponent<Button>() };
    }

    static void Call(Component source, Component target, string method, object argument = null)
    {
        var c = source.gameObject.AddComponent<PersistentCall>();
        c.target = target; c.method = method; c.argument = argument;
    }

    // A settings button for one IVGameSettingEnum member, named by the prefab.
    static IVGameSettingButton Option(Component parent, string name, string setting)
    {
        var b = (IVGameSettingButton)Child(typeof(IVGameSettingButton), parent, name);
        Set(b, "_gameSetting", setting);
        return b;
    }

    static FieldInfo Field(object o, string field) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    static object Get(object o, string field) => Field(o, field)?.GetValue(o);
    static void Set(object o, string field, object v) => Field(o, field).SetValue(o, v);

    // Points a GameObject field at a new child, dropping the filled placeholder.
    static void Replace(Component owner, string field, GameObject g)
    {
        (Get(owner, field) as GameObject)?.transform.SetParent(null);
        Set(owner, field, g);
    }

    static Component Child(System.Type t, Component parent, string name)
    {
        var g = HostObjects.Build(t, name, true);
        g.transform.SetParent(parent.transform, false);
        return g.GetComponent(t);
    }
}

// An event's call set in the inspector (Unity keeps these in the prefab): on Awake, the event of this object's Button, Toggle or Slider
// calls target's method with the set argument or the event's value (SetActive: shows target).
public class PersistentCall : MonoBehaviour
{
    public Component target;
    public string method;
    public object argument;

    void Awake()
    {
        int n = argument != null || GetComponent<Button>() == null ? 1 : 0;
        var m = target.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == n) ?? target.GetType().GetMethods().FirstOrDefault(x => x.Name == method);
        void Invoke(object v) { if (m == null) target.gameObject.SetActive(true); else m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument ?? v }); }
        if (GetComponent<Button>() is Button b) b.onClick.AddListener(() => Invoke(null));
        else if (GetComponent<Toggle>() is Toggle t) t.onValueChanged.AddListener(v => Invoke(v));
        else if (GetComponent<Slider>() is Slider s) s.onValueChanged.AddListener(v => Invoke(v));
    }
}
