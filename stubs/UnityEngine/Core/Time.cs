// Stand-in for UnityEngine.Time (Unity 4 API), headless: game time advanced by EngineLoop.Frame, real time from a stopwatch.
namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch realTime = System.Diagnostics.Stopwatch.StartNew();

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeSinceLevelLoad
        {
            // This is the same as time here and is never reset. Unity restarts this count when a
            // level loads.
            get { return time; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)realTime.Elapsed.TotalSeconds; }
        }

        internal static void BeginFrame(float delta)
        {
            frameCount++;
            deltaTime = delta;
            time += delta;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
            realTime.Restart();
        }
    }
}
