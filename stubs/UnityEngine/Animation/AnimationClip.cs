// Stand-in for UnityEngine.AnimationClip and AnimationEvent: a clip is scene data with a name, a length, a wrap mode and
// the animation events an Animator sends while it plays the clip. No curves are sampled.
// The host builds clips with new AnimationClip(name, length) and AddEvent(new AnimationEvent(...)).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class Motion : Object
    {
        public virtual float averageDuration { get { return 0f; } }
        public virtual bool isLooping { get { return false; } }
        public bool legacy { get; set; }
    }

    public sealed class AnimationClip : Motion
    {
        float lengthValue;
        float frameRateValue = 60f;
        WrapMode wrapModeValue = WrapMode.Default;
        List<AnimationEvent> eventList = new List<AnimationEvent>();

        public AnimationClip()
        {
        }

        // Stand-in: a clip with a name and a length in seconds.
        public AnimationClip(string name, float length)
        {
            this.name = name;
            lengthValue = length;
        }

        // Length in seconds (settable here, since there are no curves to measure).
        public float length
        {
            get { return lengthValue; }
            set { lengthValue = Mathf.Max(0f, value); }
        }

        public float frameRate
        {
            get { return frameRateValue; }
            set { frameRateValue = value; }
        }

        public WrapMode wrapMode
        {
            get { return wrapModeValue; }
            set { wrapModeValue = value; }
        }

        // Looping clips start over at their end and send their events again on every loop.
        public override bool isLooping
        {
            get { return wrapModeValue == WrapMode.Loop || wrapModeValue == WrapMode.PingPong; }
        }

        public override float averageDuration { get { return lengthValue; } }
        public bool empty { get { return lengthValue <= 0f; } }
        public bool humanMotion { get { return false; } }

        // A copy of the events, ordered by time, as Unity returns them.
        public AnimationEvent[] events
        {
            get { return eventList.ToArray(); }
            set
            {
                eventList = new List<AnimationEvent>();
                if (value != null) foreach (AnimationEvent e in value) AddEvent(e);
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException("evt");
            int i = eventList.Count;
            while (i > 0 && eventList[i - 1].time > evt.time) i--;
            eventList.Insert(i, evt);
        }

        internal List<AnimationEvent> EventList { get { return eventList; } }

        public void SampleAnimation(GameObject go, float time)
        {
        }

        public void ClearCurves()
        {
        }
    }

    public enum AnimationEventSource
    {
        NoSource = 0,
        Legacy = 1,
        Animator = 2
    }

    public sealed class AnimationEvent
    {
        public AnimationEvent()
        {
            stringParameter = "";
            functionName = "";
            messageOptions = SendMessageOptions.RequireReceiver;
        }

        // Stand-in: an event calling functionName at time seconds into the clip.
        public AnimationEvent(string functionName, float time) : this()
        {
            this.functionName = functionName;
            this.time = time;
        }

        public string functionName { get; set; }
        public float time { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; }

        [Obsolete("Use stringParameter instead")]
        public string data
        {
            get { return stringParameter; }
            set { stringParameter = value; }
        }

        // Set while an Animator sends the event.
        public bool isFiredByAnimator { get; internal set; }
        public bool isFiredByLegacy { get { return false; } }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    // Stand-in for UnityEngine.RuntimeAnimatorController: the clips an Animator can play, shared between animators.
    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] clips = new AnimationClip[0];

        public RuntimeAnimatorController()
        {
        }

        public RuntimeAnimatorController(string name, params AnimationClip[] clips)
        {
            this.name = name;
            animationClips = clips;
        }

        public AnimationClip[] animationClips
        {
            get { return clips; }
            set { clips = value != null ? value : new AnimationClip[0]; }
        }
    }
}
