// Stands in for Unity's engine type UnityEngine.Time (a fixed frame step, advanced by Engine.Frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time;
        internal static float s_DeltaTime = Engine.FrameStep;
        internal static float s_UnscaledTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        /// <summary>Unscaled frame time: frames times the step, so runs repeat.</summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }
    }
}
