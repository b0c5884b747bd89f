// Stand-in for UnityEngine.Time (Unity engine): frame time advanced by the host's Step; deltaTime is the frame's
// unscaled time multiplied by timeScale, time accumulates deltaTime.
namespace UnityEngine
{
    public static class Time
    {
        static double s_time, s_unscaledTime;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static double unscaledTimeAsDouble => s_unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            s_unscaledTime += dt;
            s_time += deltaTime;
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
