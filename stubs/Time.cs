// Stand-in for the Unity engine: Time, Application and Debug.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so long runs do not drift; Unity's API hands out floats.
        private static double frameTime;
        private static double fixedTimeValue;
        private static float frameDeltaTime;
        private static float unscaledDeltaTimeValue;
        private static bool inFixedStep;

        // Inside FixedUpdate (and physics), time and deltaTime are the fixed step's, as in Unity.
        public static float time => (float)Now;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDeltaTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime => (float)fixedTimeValue;

        public static float unscaledDeltaTime => unscaledDeltaTimeValue;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        internal static double Now => inFixedStep ? fixedTimeValue : frameTime;

        internal static void BeginFrame(float unscaledSeconds)
        {
            frameCount++;
            unscaledDeltaTimeValue = unscaledSeconds;
            frameDeltaTime = unscaledSeconds * timeScale;
            frameTime += frameDeltaTime;
        }

        // True while the fixed clock may take another step to catch up with scaled time.
        internal static bool BeginFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedTimeValue + fixedDeltaTime > frameTime + 1e-7)
                return false;
            fixedTimeValue += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep()
        {
            inFixedStep = false;
        }

        internal static void Reset()
        {
            frameTime = 0;
            fixedTimeValue = 0;
            frameDeltaTime = 0f;
            unscaledDeltaTimeValue = 0f;
            inFixedStep = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;

        // Where saves go; the host may point it elsewhere.
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "sytatia-save");

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }

    // Each call prints one line: [Log] msg, [Warning] msg, [Error] msg.
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);

        public static void Log(object message, Object context) => Write("Log", message);

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogError(object message) => Write("Error", message);

        internal static void LogException(Exception exception) => Write("Exception", exception);

        private static void Write(string level, object message)
        {
            Console.WriteLine($"[{level}] {message}");
        }
    }
}
