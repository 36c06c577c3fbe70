// Stand-in for UnityEngine.Time: game time advanced by the player loop by a fixed frame step, scaled by timeScale.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble;
        static double unscaled;
        static double fixedTimeValue;
        internal static float deltaTimeValue;
        static float unscaledDelta;
        static float savedDelta;
        static double savedTime;
        static int frames;
        static double levelLoadTime;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static int captureFramerate;

        internal static void Reset()
        {
            timeAsDouble = 0;
            unscaled = 0;
            fixedTimeValue = 0;
            deltaTimeValue = 0;
            unscaledDelta = 0;
            frames = 0;
            levelLoadTime = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame(float step)
        {
            frames++;
            unscaledDelta = step;
            unscaled += step;
            deltaTimeValue = step * timeScale;
            timeAsDouble += deltaTimeValue;
        }

        internal static void BeginFixed()
        {
            savedDelta = deltaTimeValue;
            savedTime = timeAsDouble;
            fixedTimeValue += fixedDeltaTime;
            deltaTimeValue = fixedDeltaTime;
            timeAsDouble = fixedTimeValue;
        }

        internal static void EndFixed()
        {
            deltaTimeValue = savedDelta;
            timeAsDouble = savedTime;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = timeAsDouble;
        }

        public static float time { get { return (float)timeAsDouble; } }
        public static float deltaTime { get { return deltaTimeValue; } }
        /// <summary>
        /// smoothDeltaTime is just the unsmoothed deltaTime here. realtimeSinceStartup below is the
        /// sum of frame steps rather than wall-clock time as in Unity.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTimeValue; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float fixedTime { get { return (float)fixedTimeValue; } }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)unscaled; } }
        public static float timeSinceLevelLoad { get { return (float)(timeAsDouble - levelLoadTime); } }
        public static int frameCount { get { return frames; } }
        public static bool inFixedTimeStep { get { return Engine.inFixedStep; } }
    }
}
