// Engine stand-in: game time, advanced by the driver one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        private static float _levelLoadTime;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        /// <summary>
        /// Unity averages recent frame times here; this stub returns deltaTime as it is.
        /// </summary>
        public static float smoothDeltaTime
        {
            get { return deltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float timeSinceLevelLoad
        {
            get { return time - _levelLoadTime; }
        }

        internal static void Advance(float frameTime)
        {
            deltaTime = frameTime * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded()
        {
            _levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            _levelLoadTime = 0f;
        }
    }
}
