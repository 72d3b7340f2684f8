// The host's part of Unity's player (stand-in): the debugger prefab's data (its buttons' calls, slider ranges, object lists).
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

public static class DebugPrefabs
{
    // The debugger's buttons: (name, target: the debugger or its shot generator, method, argument or null).
    static readonly (string name, bool generator, string method, int? arg)[] Buttons =
    {
        ("Shot", true, "Shot", null), ("RandomShot", false, "RandomShot", null), ("Short", false, "SetPreset", 0), ("Lob", false, "SetPreset", 1),
        ("Wedge", false, "SetPreset", 2), ("Iron9", false, "SetPreset", 3), ("Iron8", false, "SetPreset", 4), ("Iron7", false, "SetPreset", 5),
        ("Driver", false, "SetPreset", 6), ("Putter", false, "SetPreset", 7), ("ShotLogs", false, "GenerateShotLogs", null),
        ("ClearPrefs", false, "ClearPlayerPrefab", null), ("DrawOnemesh", false, "DrawOnemesh", null),
    };

    // The round's buttons, shown in game scenes only.
    static readonly (string name, string method, int? arg)[] GameButtons =
    {
        ("GoTo", "GoTo", null), ("Green", "Green", null), ("Next", "Next", null), ("Undo", "Undo", null), ("ShotCountUp", "ShotCount", 1),
        ("ShotCountDown", "ShotCount", -1), ("GameEnd", "GameEnd", null), ("ScoreBoard", "ScoreBoard", null),
    };

    // The shot inputs' slider ranges: speed (m/s), launch angle, direction, spin rate (rpm), spin axis (degrees).
    static readonly (string field, float min, float max)[] Ranges = { ("speed", 0, 90), ("angle", -10, 60), ("direction", -30, 30), ("spinRate", 0, 12000), ("spinAxis", -45, 45) };

    // The object switcher's names per scene: root objects of each scene that it shows or hides.
    static readonly (string field, string[] names)[] Objects =
    {
        ("_drFindObjects", new[] { "IVFloatingBoat", "IVRotateSkybox", "IVBallTrailController" }), ("_dr3dFindObjects", new[] { "IVTree3DManagerDR", "IVPostProcessorController" }),
        ("_np3dFindObjects", new[] { "IVTree3DManagerNP", "IVHoleStick" }), ("_ptFindObjects", new[] { "IVHoleCupBody" }),
        ("_gameFindObjects", new[] { "IVTreeManager", "IVCloudShadow", "IVMinimap" }), ("_game3DFindObjects", new[] { "IVTree3DManagerGM", "IVPostProcessorController" }),
    };

    public static void Setup(GameObject[] roots)
    {
        foreach (var d in roots.Select(r => r.GetComponent<IVDebugger>()).Where(d => d != null))
        {
            // The performance logger calls back the debugger that holds it.
            ((Component)Logger.GetValue(d.debugLogger)).transform.SetParent(null);
            Logger.SetValue(d.debugLogger, d);
            foreach (var (name, generator, method, arg) in Buttons) Call(d, name, generator ? d.shotGenerator : (Component)d, method, arg);
            d.gameOnly = GameButtons.Select(b => Call(d, b.name, d, b.method, b.arg).gameObject).ToArray();
            Call(d, "Toggle", d, "Toggle", null);
            d._toggleButtonArrowImage.transform.SetParent(d.transform.Find("Toggle"), false);
            // Each shot input's slider, field and warning sit in a group named after it.
            foreach (var (field, min, max) in Ranges)
            {
                var h = (ShotDataInput)typeof(IVDebugger).GetField(field).GetValue(d);
                var group = HostObjects.Build(null, field, true).transform;
                group.SetParent(d.transform, false);
                foreach (var c in new Component[] { h.slider, h.input, h.isUnvalid }) c.transform.SetParent(group, false);
                (h.slider.minValue, h.slider.maxValue) = (min, max);
            }
            // The frame setter: its slider (10-120 fps) and field set the target frame rate.
            var frames = HostObjects.Build(typeof(IVDebugFrameSetter), "FrameSetter", true).GetComponent<IVDebugFrameSetter>();
            frames.transform.SetParent(d.transform, false);
            var frameSlider = ((SlideInputField)Field(frames, "_frameSetting")).slider;
            (frameSlider.minValue, frameSlider.maxValue) = (10, 120);
            var objects = HostObjects.Build(typeof(IVDebugObjectActivator), "ObjectSwitcher", true).GetComponent<IVDebugObjectActivator>();
            objects.transform.SetParent(d.transform, false);
            foreach (var (field, names) in Objects) typeof(IVDebugObjectActivator).GetField(field, Any).SetValue(objects, names);
            // The performance logger's mode, log and stop buttons; the mail sender's login button.
            var logger = d.debugLogger;
            Call(logger, "Mode", logger, "ChangeMode", null);
            foreach (var (button, method) in new[] { (((ActiveButton)Field(logger, "_logActiveButton")).button, "StartLog"), ((Button)Field(logger, "_stopButton"), "StopLog") })
                (button.gameObject.AddComponent<PersistentCall>().target, button.GetComponent<PersistentCall>().method) = (logger, method);
            var mail = (IVSMTPMailSender)Field(logger, "_mailSender");
            var login = Call(mail, "Login", mail, "LogInOut", null);
            login.GetComponent<PersistentCall>().argument = login;
            ((Component)Field(mail, "_logInOutText")).transform.SetParent(login.transform, false);
            Call(objects, "Select", objects, "SelectObject", null);
            Call(objects, "OnOff", objects, "SetActiveObject", null);
        }
    }

    const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
    static object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);
    static readonly System.Reflection.FieldInfo Logger = typeof(IVDebugLogger).GetField("_debugger", Any);

    static Button Call(Component owner, string name, Component target, string method, object arg)
    {
        var b = HostObjects.Build(typeof(Button), name, true).GetComponent<Button>();
        b.transform.SetParent(owner.transform, false);
        var c = b.gameObject.AddComponent<PersistentCall>();
        (c.target, c.method, c.argument) = (target, method, arg);
        return b;
    }
}
