// Stand-in for the Unity engine: UnityEngine.Time. The clock is the host's: each EngineHost.Step
// advances it by its delta time (realtimeSinceStartupAsDouble counts the frame times too, so runs
// are repeatable; the host paces the frames with the wall clock).
namespace UnityEngine
{
    /// <summary>Frame time as the player loop advances it.</summary>
    public static partial class Time
    {
        private static float s_Time;
        private static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        private static double s_Realtime;
        private static float s_FixedTime;
        private static bool s_InFixedStep;
        private static int s_FixedStepsThisFrame;
        private static int s_FrameCount;
        private static float s_FixedDeltaTime = 0.02f;

        /// <summary>Time at the start of this frame (the fixed step's time inside FixedUpdate).</summary>
        public static float time => s_InFixedStep ? s_FixedTime : s_Time;

        /// <summary>Duration of the last frame (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        public static double realtimeSinceStartupAsDouble => s_Realtime;

        public static int frameCount => s_FrameCount;

        public static float fixedDeltaTime => s_FixedDeltaTime;

        internal static void BeginFrame(float unscaledDelta)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_DeltaTime = unscaledDelta;
            s_Time += s_DeltaTime;
            s_Realtime += unscaledDelta;
            s_FixedStepsThisFrame = 0;
        }

        /// <summary>Enters the next fixed step if the fixed clock is behind the frame clock (at most 10 per frame).</summary>
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-6f)
            {
                return false;
            }
            if (s_FixedStepsThisFrame >= 10)
            {
                // Too far behind: drop the backlog, as the engine's maximum delta time does.
                s_FixedTime = s_Time;
                return false;
            }
            s_FixedStepsThisFrame++;
            s_FixedTime += s_FixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps()
        {
            s_InFixedStep = false;
        }

        internal static void Reset()
        {
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_Realtime = 0.0;
            s_FixedTime = 0f;
            s_InFixedStep = false;
            s_FrameCount = 0;
        }
    }
}
