// The host's part of Unity's player (stand-in): the prefab and scene data that Unity's assets hold and field filling cannot infer.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

public static class Prefabs
{
    // Popup children that the code shows only while needed: they start hidden.
    static readonly string[] Hidden = { "_progress", "_progressUI", "_creditAlert" };

    // Templates that the code clones and reads components from: a hidden child, or (asset) a prefab of its own.
    static readonly (Type owner, string field, Type part, Type with, bool asset)[] Templates =
    {
        (typeof(IVSelectPopup), "_radioButtonPrefab", typeof(IVSelectOptionRadioToggle), null, false),
        (typeof(IVNotification), "_notificationItem", typeof(IVNotificationItem), typeof(Button), false),
        (typeof(IVBluetoothPopup), "_btItemPrefab", typeof(IVBluetoothItem), typeof(Button), true),
        (typeof(IVGameCoursePanel), "_courseItemPrefab", typeof(IVGolfCourseItem), typeof(Button), true),
    };

    // Buttons that the code fades through a CanvasGroup.
    static readonly (Type owner, string field)[] Faded = { (typeof(IVSignupPopup), "_signupButton"), (typeof(IVFirmwarePopup), "_updateBtn"),
        (typeof(IVFirmwarePopup), "_skipBtn"), (typeof(IVGameSceneEntrancePopup), "_playButton") };

    // Label keys that a prefab holds.
    static readonly (Type owner, string field, string key)[] Keys = { (typeof(IVDeleteAccountPopup), "_descriptionText", "DeleteAccount.Description"),
        (typeof(IVGameSceneEntrancePopup), "_description2Text", "GameEntrance.Description"), (typeof(IVGameSceneEntrancePopup), "_needMoreCreditsText", "GameEntrance.NeedMoreCredits") };

    // Session popups: prefabs the code clones, one per mode in arrays (driving range, closest to pin, putting).
    static readonly (Type owner, string field, Type[] parts)[] Clones =
    {
        (typeof(IVSessionPopup), "_sessionItemPrefab", new[] { typeof(IVSessionItem) }), (typeof(IVSessionItem), "_clubListItemPrefab", new[] { typeof(IVSessionClubItem) }),
        (typeof(IVShotLogScrollPool), "_indexPrefab", new[] { typeof(IVShotLogRowIndex) }), (typeof(IVClubGroupingDotPool), "_prefab", new[] { typeof(Image) }),
        (typeof(IVShotLogViewTable), "_columnTitlePrefabs", new[] { typeof(RectTransform), typeof(RectTransform), typeof(RectTransform) }),
        (typeof(IVShotLogViewTable), "_rowPrefabs", new[] { typeof(IVShotLogRowDR), typeof(IVShotLogRowNP), typeof(IVShotLogRowPT) }),
        (typeof(IVShotLogViewTable), "_deviationRowPrefabs", new[] { typeof(IVShotLogRowDeviationDR), typeof(IVShotLogRowNP), typeof(IVShotLogRowDevationPT) }),
    };

    // Buttons whose OnClick the session prefabs set: (owner, button, method).
    static readonly (Type owner, string button, string method)[] Calls =
    {
        (typeof(IVSessionPopup), "_newSessionButton", "OnNewSessionButtonClick"), (typeof(IVSessionPopup), "_continueButton", "OnContinueButtonClick"),
        (typeof(IVSessionPopup), "_deleteButton", "OnDeleteButtonClick"), (typeof(IVSessionPopup), "_exportButton", "OnExportButtonClick"),
        (typeof(IVSessionPopup), "_closeButton", "Close"), (typeof(IVShotLogViewer), "_deleteShotButton", "OnDeleteShotButtonClick"),
    };

    // Sprite names of the emoji buttons (the profile art).
    static readonly string[] Emojis = { "Guest", "Emoji1", "Emoji2", "Emoji3" };

    // Runs on a prefab, or on a scene's roots, before Awake.
    public static void Setup(GameObject[] roots)
    {
        Scenes.MainScene(roots);
        foreach (var root in roots)
        {
            // Input fields have a placeholder text; a template's title text names it (its localization key is built from it).
            foreach (var f in root.GetComponentsInChildren<TMP_InputField>(true))
                if (f.placeholder == null) f.placeholder = Child<TextMeshProUGUI>(f, "Placeholder");
            foreach (var t in root.GetComponentsInChildren<IVInputfieldTemplate>(true))
                if (t._title != null && t._title.text == "") t._title.text = Regex.Replace(t.name.TrimStart('_'), "Input(TPL)?", "");
            foreach (var (owner, field, part, with, asset) in Templates)
                foreach (var o in root.GetComponentsInChildren<Component>(true).Where(owner.IsInstanceOfType))
                {
                    var f = Field(o, field);
                    var old = (f.GetValue(o) as GameObject)?.transform ?? (f.GetValue(o) as Component)?.transform;
                    if (old?.GetComponent(part) != null) continue;
                    var g = asset ? HostObjects.Build(part, part.Name, true).GetComponent(part) : Child(part, o, field);
                    if (with != null) g.gameObject.AddComponent(with);
                    if (!asset) g.gameObject.SetActive(false);
                    f.SetValue(o, f.FieldType == typeof(GameObject) ? (object)g.gameObject : g.GetComponent(f.FieldType));
                    if (old != null && old.parent != null) old.SetParent(null);
                    // A radio option is itself the toggle (the popup chains the options' Selectables).
                    if (g is IVSelectOptionRadioToggle r) { ((Component)Get(r, "_toggle")).transform.SetParent(null); Set(r, "_toggle", r.gameObject.AddComponent<Toggle>()); }
                }
            // A popup's texts carry IVLocalizedText (its key set by the code, or empty).
            if (root.GetComponent<IClose>() is Component popup)
            {
                foreach (var t in root.GetComponentsInChildren<TMP_Text>(true))
                    if (t.GetComponent<IVLocalizedText>() == null) t.gameObject.AddComponent<IVLocalizedText>();
                foreach (var n in Hidden) ((Get(popup, n) as GameObject) ?? (Get(popup, n) as Component)?.gameObject)?.SetActive(false);
                foreach (var (owner, field, key) in Keys) if (owner.IsInstanceOfType(popup)) ((Component)Get(popup, field)).GetComponent<IVLocalizedText>().LocalizationKey = key;
                foreach (var (owner, field) in Faded) if (owner.IsInstanceOfType(popup)) ((Component)Get(popup, field)).gameObject.AddComponent<CanvasGroup>();
            }
            // The "need more credits" line is part of the credit alert.
            if (root.GetComponent<IVGameSceneEntrancePopup>() is IVGameSceneEntrancePopup gp)
                ((Component)Get(gp, "_needMoreCreditsText")).transform.SetParent(((GameObject)Get(gp, "_creditAlert")).transform, false);
            // The firmware progress is a percentage; the device list shows the signal strength in four steps.
            if (root.GetComponent<IVFirmwarePopup>() is IVFirmwarePopup fw) ((Slider)Get(fw, "_progress")).maxValue = 100;
            if (root.GetComponent<IVBluetoothPopup>() is IVBluetoothPopup bp) Set(bp, "_rssiSprite", Enumerable.Range(0, 4).Select(i => Art("Rssi" + i)).ToArray());
            // A found device's row: its signal icon animates a wave child; the connecting progress shows once pressed.
            if (root.GetComponent<IVBluetoothItem>() is IVBluetoothItem bt)
            {
                bt._signal.AddComponent<Animator>();
                HostObjects.Build(null, "Wave", true).transform.SetParent(bt._signal.transform, false);
                bt._progress.SetActive(false);
            }
            // The saved round's popup has the scoreboard's table; its continue button fades when the credits are short.
            if (root.GetComponent<IVGameLoadPopup>() is IVGameLoadPopup lp)
            {
                Scenes.ScoreRows(lp, null);
                foreach (var t in new[] { typeof(CanvasGroup), typeof(IVImageGlowAnim) }) ((Component)Get(lp, "_continueButton")).gameObject.AddComponent(t);
            }
            // A course row shows five level icons each for the course and the green, and glows while selected.
            if (root.GetComponent<IVGolfCourseItem>() is IVGolfCourseItem gi && gi._levelCourse.Length == 0)
            {
                (gi._levelCourse, gi._levelGreen) = (Enumerable.Range(0, 5).Select(i => Child<Image>(gi, "Course" + i)).ToArray(), Enumerable.Range(0, 5).Select(i => Child<Image>(gi, "Green" + i)).ToArray());
                gi.gameObject.AddComponent<IVImageChangeAnim>();
            }
            if (root.GetComponent<IVSignupPopup>() is IVSignupPopup s)
            {
                // One terms block per language, hidden until Start shows the current one; each holds the two terms buttons.
                int n = Enum.GetValues(typeof(LanguageOption)).Length;
                s._termsToggleUI = Enumerable.Range(0, n).Select(i => Child<RectTransform>(s, "_termsToggleUI" + i).gameObject).ToArray();
                foreach (var g in s._termsToggleUI) g.SetActive(false);
                s._termsButtons1 = s._termsToggleUI.Select(g => Child<Button>(g.transform, "_termsButtons1")).ToArray();
                s._termsButtons2 = s._termsToggleUI.Select(g => Child<Button>(g.transform, "_termsButtons2")).ToArray();
            }
            // Each emoji button shows its sprite two levels down.
            if (root.GetComponent<IVEmojiSelectPopup>() is IVEmojiSelectPopup e)
                Set(e, "_emojies", Emojis.Select(name =>
                {
                    var b = Child<Button>(e, name);
                    Child<Image>(Child<RectTransform>(b, "Frame"), "Image").sprite = Art(name);
                    return b;
                }).ToArray());
        }
        foreach (var root in roots) Session(root);
        SettingsPrefabs.Setup(roots);
        DebugPrefabs.Setup(roots);
    }

    // The session popup is deeper than the filling goes; its rows are toggles with a text per column, the log's scroll views have content.
    static void Session(GameObject root)
    {
        var own = typeof(IVSessionPopup).Assembly;
        if (root.GetComponent<IVSessionPopup>() != null)
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Assembly == own))
                for (var t = c.GetType(); t.Assembly == own; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(c) as UnityEngine.Object == null)
                            f.SetValue(c, Child(f.FieldType == typeof(Transform) ? typeof(RectTransform) : f.FieldType, c, f.Name));
        foreach (var (owner, field, parts) in Clones)
            foreach (var o in root.GetComponentsInChildren<Component>(true).Where(owner.IsInstanceOfType).ToArray())
            {
                var made = parts.Select(p => HostObjects.Build(p, p.Name, true)).ToArray();
                Set(o, field, Field(o, field).FieldType.IsArray ? made : (object)made[0]);
            }
        foreach (var s in root.GetComponentsInChildren<ScrollRect>(true).Where(s => s.content == null))
            (s.viewport, s.content) = (Child<RectTransform>(s, "Viewport"), Child<RectTransform>(s, "Content"));
        foreach (var r in root.GetComponentsInChildren<IVShotLogRow>(true))
        {
            Set(r, "_toggle", r.GetComponent<Toggle>() ?? r.gameObject.AddComponent<Toggle>());
            if (Get(r, "_columns") is TMP_Text[] cols && cols.Length == 0)
                Set(r, "_columns", Enumerable.Range(0, 18).Select(i => (TMP_Text)Child<TextMeshProUGUI>(r, "Column" + i)).ToArray());
        }
        foreach (var i in root.GetComponentsInChildren<IVSessionItem>(true)) Set(i, "_toggle", i.GetComponent<Toggle>() ?? i.gameObject.AddComponent<Toggle>());
        foreach (var i in root.GetComponentsInChildren<IVSessionClubItem>(true)) Set(i, "_toggle", i.GetComponent<Toggle>() ?? i.gameObject.AddComponent<Toggle>());
        foreach (var g in root.GetComponentsInChildren<IVClubGrouping>(true).Where(g => ((Array)Get(g, "_wDistanceText")).Length == 0)) Set(g, "_wDistanceText", Enumerable.Range(1, 3).Select(i => Child<RectTransform>(g, i + "00")).ToArray());
        // The club data chart labels its four arcs.
        foreach (var v in root.GetComponentsInChildren<IVClubDataGraphicViewer>(true).Where(v => ((Array)Get(v, "_values")).Length == 0))
            Set(v, "_values", Enumerable.Range(0, 4).Select(i => (TMP_Text)Child<TextMeshProUGUI>(v, "Value" + i)).ToArray());
        foreach (var (owner, button, method) in Calls)
            foreach (var o in root.GetComponentsInChildren<Component>(true).Where(owner.IsInstanceOfType).ToArray())
            {
                var c = Child<Button>(o, button).gameObject.AddComponent<PersistentCall>();
                (c.target, c.method) = (o, method);
            }
        // The shot rows and the viewer share the popup's dispersion chart.
        if (root.GetComponent<IVSessionPopup>() is IVSessionPopup sp)
            foreach (var pool in root.GetComponentsInChildren<IVShotLogScrollPool>(true))
            {
                ((Component)Get(pool, "_clubGrouping")).transform.SetParent(null);
                Set(pool, "_clubGrouping", Get(Get(sp, "_logViewer"), "_clubGrouping"));
            }
        // A name popup's checker watches the popup's field (titled "Text").
        if (root.GetComponent<IClose>() is object named && Get(named, "_inputField") is IVInputfieldTemplate text)
            foreach (var c in root.GetComponentsInChildren<IVInputFieldChecker>(true))
            {
                ((Component)Get(c, "_inputField")).transform.SetParent(null);
                Set(c, "_inputField", text);
                text._title.text = "input";
            }
        // The bag popup has a club item (a button) per bag slot.
        if (root.GetComponent<IVMyBagSettingPopup>() is IVMyBagSettingPopup bag && ((Array)Get(bag, "_items")).Length == 0)
            Set(bag, "_items", Enumerable.Range(0, 14).Select(i => { var b = Child<IVMyBagClubItem>(bag, "Club" + i); b.gameObject.AddComponent<Button>(); return b; }).ToArray());
    }

    static Sprite Art(string name)
    {
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    static FieldInfo Field(object o, string field) => Scenes.FieldInfo(o, field);
    static object Get(object o, string field) => Field(o, field)?.GetValue(o);
    static void Set(object o, string field, object v) => Field(o, field).SetValue(o, v);

    static T Child<T>(Component parent, string name) where T : Component => (T)Child(typeof(T), parent, name);
    static Component Child(Type t, Component parent, string name)
    {
        var g = HostObjects.Build(t, name, true);
        g.transform.SetParent(parent.transform, false);
        return g.GetComponent(t);
    }
}
