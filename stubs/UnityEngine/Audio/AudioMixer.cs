// Stand-in for UnityEngine.Audio's mixer assets: an AudioMixer stores the exposed parameters set on it, holds its groups
// and snapshots, and remembers which snapshot was last transitioned to. No sound is mixed.
// The host builds a mixer with new AudioMixer(name), AddGroup and AddSnapshot, and hands it to the scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1
    }

    public class AudioMixer : Object
    {
        Dictionary<string, float> parameters = new Dictionary<string, float>();
        List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        AudioMixerSnapshot active;

        public AudioMixer() : this("AudioMixer") { }

        public AudioMixer(string name)
        {
            this.name = name;
            AddGroup("Master");
            AddSnapshot("Snapshot");
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }

        // Stand-in: the snapshot last transitioned to (the mixer's first snapshot until then).
        public AudioMixerSnapshot activeSnapshot
        {
            get { return active != null ? active : (snapshots.Count > 0 ? snapshots[0] : null); }
        }

        // Host: adds a group under the master group ("Master/Name" is its path).
        public AudioMixerGroup AddGroup(string name)
        {
            AudioMixerGroup group = new AudioMixerGroup();
            group.name = name;
            group.mixer = this;
            group.path = groups.Count == 0 ? name : groups[0].name + "/" + name;
            groups.Add(group);
            return group;
        }

        // Host: adds a snapshot the scripts can find by name.
        public AudioMixerSnapshot AddSnapshot(string name)
        {
            AudioMixerSnapshot snapshot = new AudioMixerSnapshot();
            snapshot.name = name;
            snapshot.mixer = this;
            snapshots.Add(snapshot);
            return snapshot;
        }

        public bool SetFloat(string name, float value)
        {
            if (name == null) return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && parameters.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name)
        {
            return name != null && parameters.Remove(name);
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot s in snapshots)
                if (s.name == name) return s;
            return null;
        }

        // Groups whose path contains subPath (Unity matches the path below the master group).
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> result = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in groups)
                if (string.IsNullOrEmpty(subPath) || g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0) result.Add(g);
            return result.ToArray();
        }

        // The snapshot with the greatest weight becomes the active one.
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || weights == null) return;
            AudioMixerSnapshot best = null;
            float bestWeight = float.NegativeInfinity;
            for (int i = 0; i < snapshots.Length && i < weights.Length; i++)
            {
                if (snapshots[i] != null && weights[i] > bestWeight)
                {
                    best = snapshots[i];
                    bestWeight = weights[i];
                }
            }
            if (best != null) active = best;
        }

        internal void SetActive(AudioMixerSnapshot snapshot)
        {
            active = snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer mixer;
        internal string path = "";

        public AudioMixer audioMixer { get { return mixer; } }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer mixer;

        public AudioMixer audioMixer { get { return mixer; } }

        public void TransitionTo(float timeToReach)
        {
            if (mixer != null) mixer.SetActive(this);
        }
    }
}
