// Stand-in for UnityEngine.AudioSource: holds its settings and keeps a play clock. isPlaying stays true from Play until
// Stop, or until the clip's length has passed in game time (Time.deltaTime times pitch) unless it loops; Pause stops the
// clock and AudioListener.pause holds it. playOnAwake starts the clip when the source is first seen active and enabled
// (the frame it is added or enabled), and a source that is disabled or deactivated stops, as in Unity. Nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        static List<AudioSource> live = new List<AudioSource>();

        static AudioSource()
        {
            Engine.PreLateUpdate += UpdateAll;
            Engine.ResetHooks += delegate { live.Clear(); };
        }

        AudioClip clipValue;
        Audio.AudioMixerGroup outputGroup;
        float volumeValue = 1f;
        float pitchValue = 1f;
        bool loopValue;
        bool muteValue;
        bool playOnAwakeValue = true;
        float spatialBlendValue;
        int priorityValue = 128;
        float panStereoValue;
        float dopplerLevelValue = 1f;
        float spreadValue;
        float minDistanceValue = 1f;
        float maxDistanceValue = 500f;
        float reverbZoneMixValue = 1f;
        AudioRolloffMode rolloffModeValue = AudioRolloffMode.Logarithmic;

        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] double position;
        [NonSerialized] double delay;
        [NonSerialized] List<float> oneShots = new List<float>();
        [NonSerialized] bool seenActive;

        public AudioSource()
        {
            live.Add(this);
        }

        public AudioClip clip
        {
            get { return clipValue; }
            set { clipValue = value; }
        }

        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get { return outputGroup; }
            set { outputGroup = value; }
        }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitchValue; }
            set { pitchValue = Mathf.Clamp(value, -3f, 3f); }
        }

        public bool loop
        {
            get { return loopValue; }
            set { loopValue = value; }
        }

        public bool mute
        {
            get { return muteValue; }
            set { muteValue = value; }
        }

        public bool playOnAwake
        {
            get { return playOnAwakeValue; }
            set { playOnAwakeValue = value; }
        }

        public float spatialBlend
        {
            get { return spatialBlendValue; }
            set { spatialBlendValue = Mathf.Clamp01(value); }
        }

        public int priority
        {
            get { return priorityValue; }
            set { priorityValue = Mathf.Clamp(value, 0, 256); }
        }

        public float panStereo
        {
            get { return panStereoValue; }
            set { panStereoValue = Mathf.Clamp(value, -1f, 1f); }
        }

        public float dopplerLevel
        {
            get { return dopplerLevelValue; }
            set { dopplerLevelValue = Mathf.Clamp(value, 0f, 5f); }
        }

        public float spread
        {
            get { return spreadValue; }
            set { spreadValue = Mathf.Clamp(value, 0f, 360f); }
        }

        public float minDistance
        {
            get { return minDistanceValue; }
            set { minDistanceValue = Mathf.Max(0f, value); }
        }

        public float maxDistance
        {
            get { return maxDistanceValue; }
            set { maxDistanceValue = Mathf.Max(0f, value); }
        }

        public float reverbZoneMix
        {
            get { return reverbZoneMixValue; }
            set { reverbZoneMixValue = Mathf.Clamp(value, 0f, 1.1f); }
        }

        public AudioRolloffMode rolloffMode
        {
            get { return rolloffModeValue; }
            set { rolloffModeValue = value; }
        }

        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool spatialize { get; set; }
        /// <summary>
        /// Always false here, while Unity reports true when the audio system has virtualized a
        /// playing source.
        /// </summary>
        public bool isVirtual { get { return false; } }

        public bool isPlaying
        {
            get
            {
                Refresh();
                if (!isActiveAndEnabled) return false;
                return (playing && !paused) || (oneShots.Count > 0 && !paused);
            }
        }

        // Playback position in seconds within the clip; setting it seeks.
        public float time
        {
            get { return (float)position; }
            set
            {
                float len = clipValue != null ? clipValue.length : 0f;
                position = Mathf.Clamp(value, 0f, len);
            }
        }

        public int timeSamples
        {
            get { return clipValue != null ? (int)(position * clipValue.frequency) : 0; }
            set { time = clipValue != null && clipValue.frequency > 0 ? (float)value / clipValue.frequency : 0f; }
        }

        public void Play()
        {
            PlayAfter(0f);
        }

        // Delay in samples at 44.1 kHz, as Unity's obsolete overload.
        public void Play(ulong delay)
        {
            PlayAfter(delay / 44100f);
        }

        public void PlayDelayed(float delay)
        {
            PlayAfter(Mathf.Max(0f, delay));
        }

        void PlayAfter(float wait)
        {
            Refresh();
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clipValue == null) return;
            playing = true;
            paused = false;
            position = 0.0;
            delay = wait;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Refresh();
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            // volumeScale is ignored and only the clip's length is kept as the time left, whereas
            // Unity plays the one-shot at the source volume times volumeScale.
            oneShots.Add(clip.length);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            delay = 0f;
            oneShots.Clear();
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        // Makes a temporary object at the position that plays the clip and is destroyed when it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        // Notices a change of active state: becoming active plays a playOnAwake clip, becoming inactive stops.
        void Refresh()
        {
            bool active = isActiveAndEnabled;
            if (active == seenActive) return;
            seenActive = active;
            if (!active) Stop();
            else if (playOnAwakeValue && clipValue != null && !playing) PlayAfter(0f);
        }

        void Advance(float dt)
        {
            Refresh();
            if (!seenActive || paused) return;
            if (AudioListener.pause && !ignoreListenerPause) return;
            // A negative pitch still moves the clock forward here, while Unity plays the clip
            // backwards.
            double step = (double)dt * Mathf.Abs(pitchValue);
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= (float)step;
                if (oneShots[i] <= 0f) oneShots.RemoveAt(i);
            }
            if (!playing) return;
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                step = -delay * Mathf.Abs(pitchValue);
                delay = 0f;
            }
            float len = clipValue != null ? clipValue.length : 0f;
            if (len <= 0f)
            {
                Stop();
                return;
            }
            position += step;
            if (position >= len)
            {
                if (loopValue) position = position % len;
                else
                {
                    playing = false;
                    position = 0f;
                }
            }
        }

        static void UpdateAll()
        {
            // Time.deltaTime follows Time.timeScale, so a time scale of 0 halts every source here;
            // Unity keeps playing audio whatever the time scale.
            float dt = Time.deltaTime;
            live.RemoveAll(s => s.destroyed);
            foreach (AudioSource source in live.ToArray())
                if (!source.destroyed) source.Advance(dt);
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }
}
