// Stand-in for UnityEngine.Time (Unity engine): a deterministic clock advanced by HostLoop.Step; realtimeSinceStartup is the wall clock, as in Unity.
namespace UnityEngine
{
    public static class Time
    {
        internal static float dt;
        internal static bool inFixed;
        public static float time { get; internal set; }
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }
}
