// Stand-in for UnityEngine.Animator: a parameter store that plays clips and sends their animation events.
// The clips are scene data: the composer fills `clips` (or gives a RuntimeAnimatorController with animationClips).
// SetTrigger(name) or Play/CrossFade(name) that names a held clip makes it the current state on the base layer; each
// frame (after Update and coroutines, before LateUpdate) the state's time advances by Time.deltaTime * speed and every
// AnimationEvent whose time is passed is sent to the scripts on the Animator's GameObject, like SendMessage, with the
// parameter the receiving method takes. A looping clip sends its events again on each loop; a clip that does not loop
// goes, at its end, to `defaultState` (when set), or else leaves the layer with no current state, as a one-shot state
// returning to idle. Triggers that name no clip stay set until ResetTrigger. No transitions: IsInTransition is false.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public struct AnimatorStateInfo
    {
        int m_FullPath;
        int m_Name;
        int m_Tag;
        float m_NormalizedTime;
        float m_Length;
        float m_Speed;
        bool m_Loop;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length, float speed, bool loop)
        {
            m_FullPath = fullPath;
            m_Name = shortName;
            m_Tag = 0;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
            m_Speed = speed;
            m_Loop = loop;
        }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash != 0 && (hash == m_FullPath || hash == m_Name);
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == m_Tag && m_FullPath != 0;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int nameHash { get { return m_FullPath; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        /// <summary>
        /// Always 1 here; Unity gives the value of the state's multiplier parameter.
        /// </summary>
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }
    }

    public struct AnimatorClipInfo
    {
        AnimationClip m_Clip;
        float m_Weight;

        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            m_Clip = clip;
            m_Weight = weight;
        }

        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    public class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer";
        static List<Animator> live = new List<Animator>();

        static Animator()
        {
            Engine.PreLateUpdate += UpdateAll;
            Engine.ResetHooks += delegate { live.Clear(); };
        }

        // Stand-in scene data: the clips this Animator can play, found by name.
        public List<AnimationClip> clips = new List<AnimationClip>();
        // Stand-in scene data: the state entered on the first frame and after a clip that does not loop ends ("" for none).
        public string defaultState = "";

        RuntimeAnimatorController controller;
        float speedValue = 1f;
        bool applyRootMotionValue;
        bool fireEventsValue = true;
        AnimatorUpdateMode updateModeValue = AnimatorUpdateMode.Normal;
        AnimatorCullingMode cullingModeValue = AnimatorCullingMode.AlwaysAnimate;

        [NonSerialized] Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, int> ints = new Dictionary<int, int>();
        [NonSerialized] Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] List<int> triggers = new List<int>();
        [NonSerialized] Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        [NonSerialized] bool entered;
        [NonSerialized] bool hasState;
        [NonSerialized] int stateShortHash;
        [NonSerialized] int stateFullHash;
        [NonSerialized] AnimationClip stateClip;
        [NonSerialized] double stateTime;
        [NonSerialized] bool stateFresh;
        [NonSerialized] int stateSerial;

        public Animator()
        {
            live.Add(this);
        }

        // Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set { controller = value; }
        }

        public float speed
        {
            get { return speedValue; }
            set { speedValue = value; }
        }

        public bool applyRootMotion
        {
            get { return applyRootMotionValue; }
            set { applyRootMotionValue = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return updateModeValue; }
            set { updateModeValue = value; }
        }

        public AnimatorCullingMode cullingMode
        {
            get { return cullingModeValue; }
            set { cullingModeValue = value; }
        }

        // When false, the clips play but their events are not sent.
        public bool fireEvents
        {
            get { return fireEventsValue; }
            set { fireEventsValue = value; }
        }

        public bool logWarnings { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isInitialized { get { return true; } }
        public bool isHuman { get { return false; } }
        public bool hasRootMotion { get { return false; } }
        public bool hasBoundPlayables { get { return hasState; } }
        /// <summary>
        /// Always one layer here, whatever the controller holds; Unity reports the controller's
        /// layers.
        /// </summary>
        public int layerCount { get { return 1; } }
        public int parameterCount { get { return floats.Count + ints.Count + bools.Count + triggers.Count; } }
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Vector3 velocity { get { return Vector3.zero; } }
        public Vector3 angularVelocity { get { return Vector3.zero; } }
        public Vector3 rootPosition { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }

        // ---- parameters

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        /// <summary>
        /// Any id is stored, so a parameter comes into being when it is first set, and
        /// parameterCount counts only the ids set so far. Unity sets only parameters the controller
        /// defines and logs a warning for others.
        /// </summary>
        public void SetFloat(int id, float value) { floats[id] = value; }

        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            SetFloat(StringToHash(name), value, dampTime, deltaTime);
        }

        // Moves the parameter toward value, reaching it in about dampTime.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            float t = dampTime <= 0f ? 1f : Mathf.Clamp01(deltaTime / dampTime);
            floats[id] = current + (value - current) * t;
        }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            float v;
            return floats.TryGetValue(id, out v) ? v : 0f;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            bool v;
            if (bools.TryGetValue(id, out v)) return v;
            return triggers.Contains(id);
        }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

        public int GetInteger(int id)
        {
            int v;
            return ints.TryGetValue(id, out v) ? v : 0;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

        // A trigger naming a held clip starts it (now if the Animator is active, else when it next runs).
        public void SetTrigger(int id)
        {
            if (!triggers.Contains(id)) triggers.Add(id);
            if (isActiveAndEnabled) ConsumeTriggers();
        }

        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { triggers.Remove(id); }

        public bool IsParameterControlledByCurve(string name) { return false; }
        public bool IsParameterControlledByCurve(int id) { return false; }

        // ---- layers

        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? BaseLayer : null; }
        public int GetLayerIndex(string layerName) { return layerName == BaseLayer ? 0 : -1; }

        public float GetLayerWeight(int layerIndex)
        {
            float w;
            if (layerWeights.TryGetValue(layerIndex, out w)) return w;
            return layerIndex == 0 ? 1f : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = Mathf.Clamp01(weight);
        }

        // ---- states

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        // normalizedTime: where to start, as a fraction of the state's length (negative infinity: keep a state already playing).
        public void Play(string stateName, int layer, float normalizedTime)
        {
            // The layer argument is ignored, so every state goes on the base layer; Unity plays
            // the state on the layer it is given.
            PlayNamed(stateName, normalizedTime, false);
        }

        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            PlayHashed(stateNameHash, normalizedTime, false);
        }

        public void PlayInFixedTime(string stateName) { PlayNamed(stateName, float.NegativeInfinity, true); }
        public void PlayInFixedTime(string stateName, int layer) { PlayNamed(stateName, float.NegativeInfinity, true); }
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) { PlayNamed(stateName, fixedTime, true); }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) { PlayHashed(stateNameHash, fixedTime, true); }

        // No blending: a cross-fade goes straight to the state.
        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
        {
            CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset, float normalizedTransitionTime = 0f)
        {
            PlayNamed(stateName, normalizedTimeOffset, false);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            PlayHashed(stateHashName, normalizedTimeOffset, false);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            PlayNamed(stateName, fixedTimeOffset, true);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            PlayHashed(stateHashName, fixedTimeOffset, true);
        }

        public bool HasState(int layerIndex, int stateID)
        {
            if (layerIndex != 0) return false;
            // A state exists here when a held clip, defaultState or the current state carries the
            // hash. Unity instead checks the states the controller defines on that layer.
            if (FindClip(stateID) != null) return true;
            if (!string.IsNullOrEmpty(defaultState) && (StringToHash(defaultState) == stateID || StringToHash(BaseLayer + "." + defaultState) == stateID)) return true;
            return hasState && (stateShortHash == stateID || stateFullHash == stateID);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex != 0 || !hasState) return new AnimatorStateInfo();
            float len = LengthOf(stateClip);
            float normalized = len > 0f ? (float)(stateTime / len) : 1f;
            return new AnimatorStateInfo(stateFullHash, stateShortHash, normalized, len, speedValue, stateClip != null && stateClip.isLooping);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex != 0 || !hasState || stateClip == null) return new AnimatorClipInfo[0];
            return new AnimatorClipInfo[] { new AnimatorClipInfo(stateClip, 1f) };
        }

        public int GetCurrentAnimatorClipInfoCount(int layerIndex)
        {
            return GetCurrentAnimatorClipInfo(layerIndex).Length;
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        public int GetNextAnimatorClipInfoCount(int layerIndex)
        {
            return 0;
        }

        // Forgets the parameters and the current state; the default state is entered again on the next frame.
        public void Rebind()
        {
            floats.Clear();
            ints.Clear();
            bools.Clear();
            triggers.Clear();
            layerWeights.Clear();
            ClearState();
            entered = false;
        }

        /// <summary>
        /// These three do nothing here. In Unity, WriteDefaultValues writes the animated properties
        /// back to their default values, and StartPlayback and StopPlayback switch the recorder's
        /// playback mode.
        /// </summary>
        public void WriteDefaultValues()
        {
        }

        public void StartPlayback()
        {
        }

        public void StopPlayback()
        {
        }

        // Advances the Animator by deltaTime (times speed), as the player loop does each frame.
        public void Update(float deltaTime)
        {
            Tick(deltaTime);
        }

        // ---- the clock

        static void UpdateAll()
        {
            live.RemoveAll(a => a.destroyed);
            foreach (Animator a in live.ToArray())
            {
                if (a.destroyed || !a.isActiveAndEnabled) continue;
                // AnimatePhysics still steps once a frame with Time.deltaTime here, whereas Unity
                // steps such an Animator with physics. cullingMode is never read, so Animators
                // that are out of view keep playing and sending events.
                float dt = a.updateModeValue == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                a.Tick(dt);
            }
        }

        void Tick(float dt)
        {
            if (!entered)
            {
                entered = true;
                if (!hasState && !string.IsNullOrEmpty(defaultState)) PlayNamed(defaultState, float.NegativeInfinity, false);
            }
            ConsumeTriggers();
            Advance(dt * speedValue);
        }

        void ConsumeTriggers()
        {
            for (int i = 0; i < triggers.Count; i++)
            {
                AnimationClip clip = FindClip(triggers[i]);
                if (clip == null) continue;
                triggers.RemoveAt(i);
                i--;
                StartState(StringToHash(clip.name), StringToHash(BaseLayer + "." + clip.name), clip, 0f);
            }
        }

        void PlayNamed(string stateName, float time, bool fixedTime)
        {
            if (string.IsNullOrEmpty(stateName)) return;
            string shortName = stateName.StartsWith(BaseLayer + ".") ? stateName.Substring(BaseLayer.Length + 1) : stateName;
            int shortHash = StringToHash(shortName);
            // A name with no held clip still becomes the current state, with no clip and a length
            // of 1 s. Unity logs that the state could not be found and keeps the state it had.
            PlayState(shortHash, StringToHash(BaseLayer + "." + shortName), FindClip(shortHash), time, fixedTime);
        }

        void PlayHashed(int hash, float time, bool fixedTime)
        {
            AnimationClip clip = FindClip(hash);
            if (clip != null) PlayState(StringToHash(clip.name), StringToHash(BaseLayer + "." + clip.name), clip, time, fixedTime);
            else PlayState(hash, hash, null, time, fixedTime);
        }

        void PlayState(int shortHash, int fullHash, AnimationClip clip, float time, bool fixedTime)
        {
            bool unset = float.IsNegativeInfinity(time);
            if (unset && hasState && stateFullHash == fullHash) return;
            float start = 0f;
            if (!unset) start = fixedTime ? time : time * LengthOf(clip);
            StartState(shortHash, fullHash, clip, Mathf.Max(0f, start));
        }

        void StartState(int shortHash, int fullHash, AnimationClip clip, float time)
        {
            hasState = true;
            entered = true;
            stateShortHash = shortHash;
            stateFullHash = fullHash;
            stateClip = clip;
            stateTime = time;
            stateFresh = true;
            stateSerial++;
        }

        void ClearState()
        {
            hasState = false;
            stateShortHash = 0;
            stateFullHash = 0;
            stateClip = null;
            stateTime = 0.0;
            stateFresh = false;
            stateSerial++;
        }

        AnimationClip FindClip(int hash)
        {
            foreach (AnimationClip clip in clips)
                if (Matches(clip, hash)) return clip;
            if (controller != null)
                foreach (AnimationClip clip in controller.animationClips)
                    if (Matches(clip, hash)) return clip;
            return null;
        }

        static bool Matches(AnimationClip clip, int hash)
        {
            if (clip == null) return false;
            return StringToHash(clip.name) == hash || StringToHash(BaseLayer + "." + clip.name) == hash;
        }

        // A clip's length, or the time of its last event when no length was given; a state without a clip counts 1 s.
        static float LengthOf(AnimationClip clip)
        {
            if (clip == null) return 1f;
            if (clip.length > 0f) return clip.length;
            float last = 0f;
            foreach (AnimationEvent e in clip.EventList) last = Mathf.Max(last, e.time);
            return last;
        }

        void Advance(float step)
        {
            if (!hasState) return;
            if (step < 0f) step = 0f;
            double from = stateTime;
            double to = from + step;
            bool inclusive = stateFresh;
            stateFresh = false;
            stateTime = to;
            AnimationClip clip = stateClip;
            if (clip == null) return;
            int serial = stateSerial;
            float len = LengthOf(clip);
            bool loop = clip.isLooping && len > 0f;
            if (fireEventsValue) FireEvents(clip, from, to, inclusive, loop, len, serial);
            if (serial != stateSerial || loop || to < len) return;
            // a clip that does not loop has ended
            if (!string.IsNullOrEmpty(defaultState))
            {
                int defaultHash = StringToHash(defaultState);
                if (defaultHash != stateShortHash && StringToHash(BaseLayer + "." + defaultState) != stateFullHash) PlayNamed(defaultState, 0f, true);
            }
            else ClearState();
        }

        void FireEvents(AnimationClip clip, double from, double to, bool inclusive, bool loop, float len, int serial)
        {
            AnimationEvent[] events = clip.EventList.ToArray();
            if (events.Length == 0) return;
            int firstCycle = 0, lastCycle = 0;
            if (loop)
            {
                firstCycle = (int)Math.Floor(from / len);
                lastCycle = (int)Math.Floor(to / len);
                if (lastCycle - firstCycle > 1000) firstCycle = lastCycle - 1000;
            }
            for (int cycle = firstCycle; cycle <= lastCycle; cycle++)
            {
                foreach (AnimationEvent e in events)
                {
                    // events placed past the clip's end never fire
                    if (e.time > len) continue;
                    double at = loop ? (double)cycle * len + Mathf.Max(0f, e.time) : e.time;
                    bool after = inclusive ? at >= from : at > from;
                    if (!after || at > to) continue;
                    Send(e, clip);
                    if (serial != stateSerial || destroyed) return;
                }
            }
        }

        void Send(AnimationEvent e, AnimationClip clip)
        {
            if (string.IsNullOrEmpty(e.functionName) || gameObject == null) return;
            e.isFiredByAnimator = true;
            e.animatorStateInfo = GetCurrentAnimatorStateInfo(0);
            e.animatorClipInfo = new AnimatorClipInfo(clip, 1f);
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                if (mb.destroyed) continue;
                MethodInfo method = Engine.FindMethod(mb.GetType(), e.functionName);
                // A script that lacks the method is skipped quietly, and messageOptions is never
                // read. Unity logs an error when an event with RequireReceiver finds no receiver.
                if (method == null) continue;
                ParameterInfo[] ps = method.GetParameters();
                object value = ps.Length == 0 ? null : ParameterFor(e, ps[0].ParameterType);
                Engine.Call(mb, e.functionName, value);
            }
        }

        // The event's parameter that suits the receiving method, as Unity picks it by the method's parameter type.
        static object ParameterFor(AnimationEvent e, Type type)
        {
            if (type == typeof(AnimationEvent)) return e;
            if (type == typeof(string)) return e.stringParameter;
            if (type == typeof(float)) return e.floatParameter;
            if (type == typeof(int)) return e.intParameter;
            // Unity passes float, int, string, object reference or AnimationEvent parameters. The
            // bool case here, read as intParameter being nonzero, is extra. A method taking any
            // other type gets null.
            if (type == typeof(bool)) return e.intParameter != 0;
            if (type.IsEnum)
            {
                if (!string.IsNullOrEmpty(e.stringParameter))
                {
                    try { return Enum.Parse(type, e.stringParameter, true); }
                    catch (ArgumentException) { }
                }
                return Enum.ToObject(type, e.intParameter);
            }
            if (typeof(Object).IsAssignableFrom(type))
                return e.objectReferenceParameter != null && type.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null;
            if (type == typeof(object))
            {
                if (!string.IsNullOrEmpty(e.stringParameter)) return e.stringParameter;
                if (e.objectReferenceParameter != null) return e.objectReferenceParameter;
                if (e.intParameter != 0) return e.intParameter;
                return e.floatParameter;
            }
            return null;
        }
    }
}
