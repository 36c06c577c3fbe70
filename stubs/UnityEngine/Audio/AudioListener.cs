// Stand-in for UnityEngine.AudioListener: the static master volume and pause the scripts set; the component holds nothing.
// AudioListener.pause holds every AudioSource's clock (except those with ignoreListenerPause).
using System;

namespace UnityEngine
{
    public sealed class AudioListener : AudioBehaviour
    {
        static float volumeValue = 1f;
        static bool pauseValue;

        static AudioListener()
        {
            Engine.ResetHooks += delegate
            {
                volumeValue = 1f;
                pauseValue = false;
            };
        }

        public static float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public static bool pause
        {
            get { return pauseValue; }
            set { pauseValue = value; }
        }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public static void GetOutputData(float[] samples, int channel)
        {
            if (samples != null) Array.Clear(samples, 0, samples.Length);
        }
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }
}
