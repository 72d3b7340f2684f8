// The host's part of Unity's player (stand-in): typed commands that act as the user and show the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.UI;

static class Commands
{
    [DllImport("plugin")] static extern int standin_send_shot(double speed, double angle, double dir, double spin, double axis, double back, double side);
    [DllImport("plugin")] static extern int standin_set_ball(int status, double x, double y, double z);
    [DllImport("plugin")] static extern int standin_send_ir(uint code, int action);
    [DllImport("plugin")] static extern int standin_set_battery(int level, int status);
    [DllImport("plugin")] static extern int standin_drop_link();
    [DllImport("plugin")] static extern int standin_set_aim(double angle);

    // Runs one line; false ends the Player.
    public static bool Run(string line, double now, ref double waitUntil)
    {
        var w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        Console.WriteLine("> " + line.Trim());
        double D(int i) => double.Parse(w.Length > i ? w[i].Split(' ')[0] : "0", CultureInfo.InvariantCulture);
        try
        {
            switch (w[0])
            {
                case "quit": return false;
                case "wait": waitUntil = now + D(1); break;
                case "tree": Tree(w.Length > 1 ? Find(line.Trim().Substring(5).Trim()) : null); break;
                case "click": Click(Find(line.Trim().Substring(6).Trim())); break;
                case "type": Type(Find(w[1]), w.Length > 2 ? w[2] : ""); break;
                case "key": HostInput.Press((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
                case "pause": case "resume": HostLoop.Pause(w[0] == "pause"); break;
                case "sensor": Console.WriteLine("sensor: " + Sensor(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray())); break;
                default: Console.WriteLine("commands: tree [PATH] | click PATH | type PATH TEXT | key KEYCODE | pause | resume | wait SECONDS | sensor ... | quit"); break;
            }
        }
        catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        return true;
    }

    static int Sensor(string[] a)
    {
        double N(int i) => double.Parse(a[i], CultureInfo.InvariantCulture);
        switch (a.Length > 0 ? a[0] : "")
        {
            case "shot": return standin_send_shot(N(1), N(2), N(3), N(4), N(5), double.NaN, double.NaN);
            case "ball": return standin_set_ball((int)N(1), N(2), N(3), N(4));
            case "ir": return standin_send_ir((uint)N(1), (int)N(2));
            case "battery": return standin_set_battery((int)N(1), (int)N(2));
            case "drop": return standin_drop_link();
            case "aim": return standin_set_aim(N(1));
        }
        throw new ArgumentException("sensor shot SPEED ANGLE DIRECTION SPIN AXIS | ball STATUS X Y Z | ir CODE ACTION | battery LEVEL STATUS | drop | aim ANGLE");
    }

    static IEnumerable<GameObject> Roots() =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);

    static IEnumerable<(GameObject go, string path)> Active(GameObject g, string prefix)
    {
        if (!g.activeInHierarchy) yield break;
        string p = prefix + g.name;
        yield return (g, p);
        foreach (Transform c in g.transform) foreach (var x in Active(c.gameObject, p + "/")) yield return x;
    }

    // An active object by its '/'-separated name path, or a unique suffix of it; "PATH#N" picks the Nth of several.
    static GameObject Find(string path)
    {
        var m = System.Text.RegularExpressions.Regex.Match(path, @"^(.*)#(\d+)$");
        int nth = m.Success ? int.Parse(m.Groups[2].Value) : 0;
        if (m.Success) path = m.Groups[1].Value;
        var all = Roots().SelectMany(r => Active(r, "")).ToList();
        var hit = all.Where(x => x.path == path).ToList();
        if (hit.Count == 0) hit = all.Where(x => x.path.EndsWith("/" + path)).ToList();
        if (hit.Count == 1 && nth <= 1 || nth >= 1 && nth <= hit.Count) return hit[Math.Max(nth, 1) - 1].go;
        throw new ArgumentException(hit.Count == 0 ? $"no active object '{path}'" : $"'{path}' is ambiguous (add #N):\n  " + string.Join("\n  ", hit.Select(x => x.path)));
    }

    static void Tree(GameObject from)
    {
        var sb = new StringBuilder();
        void Walk(GameObject g, int depth)
        {
            if (!g.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(g.name).Append(Describe(g)).Append('\n');
            foreach (Transform c in g.transform) Walk(c.gameObject, depth + 1);
        }
        if (from != null) Walk(from, 0);
        else foreach (var s in Roots().GroupBy(r => r.scene.name))
        {
            sb.Append("[scene ").Append(s.Key).Append("]\n");
            foreach (var r in s) Walk(r, 1);
        }
        Console.Write(sb.ToString());
    }

    static string Describe(GameObject g)
    {
        var sb = new StringBuilder();
        foreach (var c in g.GetComponents<Component>())
            switch (c)
            {
                case TMP_Text t when t.enabled: if (t.text.Length > 0) sb.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"'); break;
                case Button b: sb.Append(b.interactable ? " [button]" : " [button, off]"); break;
                case Toggle t: sb.Append(t.isOn ? " [toggle on]" : " [toggle off]"); break;
                case TMP_InputField f: sb.Append(" [field \"").Append(f.text).Append("\"]"); break;
                case Slider s: sb.Append(" [slider ").Append(s.value.ToString(CultureInfo.InvariantCulture)).Append(']'); break;
            }
        return sb.ToString();
    }

    static void Click(GameObject g)
    {
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(g, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(g, data, ExecuteEvents.pointerUpHandler);
        if (!ExecuteEvents.Execute(g, data, ExecuteEvents.pointerClickHandler)) Console.WriteLine("error: nothing to click on " + g.name);
    }

    static void Type(GameObject g, string text)
    {
        var f = g.GetComponent<TMP_InputField>() ?? throw new ArgumentException(g.name + " is not a field");
        var es = EventSystem.current;
        if (es != null) es.SetSelectedGameObject(g); else f.ActivateInputField();
        f.text = text;
        if (es != null) es.SetSelectedGameObject(null); else f.DeactivateInputField();
    }
}
