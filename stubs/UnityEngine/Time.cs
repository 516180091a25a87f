// Stand-in for the Unity engine: Time. Every frame is one fixed step (Engine.step) of unscaled time.
namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so long runs do not drift.
        internal static double timeD;
        internal static double unscaledTimeD;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime => Engine.step * timeScale;

        public static float unscaledDeltaTime => Engine.step;

        public static float time => (float)timeD;

        public static float unscaledTime => (float)unscaledTimeD;

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            timeD += deltaTime;
            unscaledTimeD += Engine.step;
            frameCount++;
        }

        internal static void Reset()
        {
            timeD = 0;
            unscaledTimeD = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
