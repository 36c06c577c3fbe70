// Stand-in for UnityEngine.AudioClip: a named length of sound (samples at a frequency) that holds its sample data.
// No sound is decoded or heard; the host makes clips with AudioClip.Create and hands them out (Resources.Register, fields).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        int sampleCount;
        int channelCount = 1;
        int sampleRate = 44100;
        bool streaming;
        float[] data;
        PCMReaderCallback reader;

        public AudioClip()
        {
        }

        // Length in seconds: samples over frequency.
        public float length
        {
            get { return sampleRate > 0 ? (float)sampleCount / sampleRate : 0f; }
        }

        // Samples per channel.
        public int samples { get { return sampleCount; } }
        public int channels { get { return channelCount; } }
        public int frequency { get { return sampleRate; } }
        /// <summary>
        /// ambisonic, preloadAudioData and loadInBackground are fixed values here, where Unity
        /// takes them from the clip's import settings.
        /// </summary>
        public bool ambisonic { get { return false; } }
        public bool preloadAudioData { get { return true; } }
        public bool loadInBackground { get { return false; } }
        public AudioClipLoadType loadType { get { return streaming ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

        /// <summary>
        /// This stub loads and unloads nothing, so loadState stays Loaded; in Unity, unloading
        /// frees the sample data and changes loadState.
        /// </summary>
        public bool LoadAudioData()
        {
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }

        // Reads interleaved samples from offsetSamples on; parts never written read as silence.
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (buffer == null) return false;
            int total = sampleCount * channelCount;
            int start = offsetSamples * channelCount;
            if (data == null && reader != null)
            {
                data = new float[total];
                // This stub calls the reader once, on the first GetData, with one buffer covering
                // the whole clip; Unity calls it repeatedly in chunks.
                reader(data);
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                int index = start + i;
                buffer[i] = data != null && index >= 0 && index < total ? data[index] : 0f;
            }
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (buffer == null) return false;
            int total = sampleCount * channelCount;
            if (data == null) data = new float[total];
            int start = offsetSamples * channelCount;
            for (int i = 0; i < buffer.Length && start + i < total; i++)
                if (start + i >= 0) data[start + i] = buffer[i];
            return true;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (name == null) throw new NullReferenceException();
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.sampleCount = lengthSamples;
            clip.channelCount = channels;
            clip.sampleRate = frequency;
            clip.streaming = stream;
            clip.reader = pcmreadercallback;
            // This stub calls the set-position callback once, with 0, at creation; Unity also
            // calls it when the playback position changes.
            if (pcmsetpositioncallback != null) pcmsetpositioncallback(0);
            return clip;
        }
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }
}
