// Stand-in for Unity's UnityEngine.Time and UnityEngine.Screen (engine not available here): time is driven
// by EngineHost.Step; the screen is a 1080x1920 phone's.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Any value is accepted and then multiplied into deltaTime and time, while Unity rejects a
        /// scale outside 0 to 100.
        /// </summary>
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }
}
