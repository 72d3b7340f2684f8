using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine.Host;
using Xunit;

// The engine stand-in keeps one scene in static state, as Unity's player does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestHost
{
    // Points the data folder (PlayerPrefs, SQLite, exports) at a fresh temporary folder.
    public static string NewDataFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "program-tests-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        HostSettings.DataPath = dir;
        return dir;
    }

    // Runs frames until done() holds or the time runs out; sleepMs paces frames against real-time timers.
    public static bool Run(Func<bool> done, double seconds = 20, int sleepMs = 1)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds) { HostLoop.Step(1 / 60f); Thread.Sleep(sleepMs); }
        return done();
    }

    // Runs frames until the game event is raised.
    public static bool Until(IVGameEventEnum e, double seconds)
    {
        bool raised = false;
        UnityEngine.Events.UnityAction on = () => raised = true;
        IVGameEvent.AddListener(e, on);
        bool done = Run(() => raised, seconds);
        IVGameEvent.RemoveListener(e, on);
        return done;
    }

    // A remote key pressed and released (IVIRInputManager's IR messages), with time to act on each.
    public static void IR(uint code)
    {
        var m = typeof(IVIRInputManager).GetMethod("OnIRMessage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        m.Invoke(IVIRInputManager.Instance, new object[] { code, 1 });
        Run(() => false, 0.5);
        m.Invoke(IVIRInputManager.Instance, new object[] { code, 0 });
        Run(() => false, 0.5);
    }

    // The checkout's root folder (the test assembly is built under tests/Program.Tests/bin/Debug/netstandard2.1).
    public static string Root => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "../../../../.."));

    // Starts a stand-in program (stubs/NAME) under Mono and waits for its line that starts with ready; its output goes to log.
    public static Process StandIn(string name, string args, string ready, ConcurrentQueue<string> log, int seconds)
    {
        var dll = Path.Combine(Root, $"stubs/{name}/bin/Debug/netstandard2.1/{name}.dll");
        var up = new ManualResetEventSlim();
        var process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{dll}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true } };
        process.OutputDataReceived += (s, e) => { if (e.Data == null) return; log.Enqueue(e.Data); if (e.Data.StartsWith(ready)) up.Set(); };
        process.Start();
        process.BeginOutputReadLine();
        if (!up.Wait(seconds * 1000)) { Stop(process); throw new Exception(name + " stand-in did not start"); }
        return process;
    }

    public static void Stop(Process process)
    {
        try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        process.Dispose();
    }
}
