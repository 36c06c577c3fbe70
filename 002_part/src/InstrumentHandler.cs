/*
 * Runs the sequence for playing one instrument. ReceiveTrigger fires a lock-on toward
 * playerTargetTransform and, when enabled, starts a camera move whose progress this class drives.
 * When LockOnComplete names this object, it starts the player and instrument animations and takes
 * action-button, input-state and rigidbody handling. It then starts audio according to
 * audioPlayTrigger. Camera progress runs 0 to 0.5 toward the hero shot, then 0.5 to 1 back to
 * default once ending is set. ending is set by animation timing, or by the action button when
 * manualStop is on. InstrumentDone releases the handlers and restores background sounds. The
 * CustomEvents are shared by every instrument, so handlers check the source object or beingPlayed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class InstrumentHandler : MonoBehaviour, ITriggerReceiver, IActionButtonHandler, IInputStateUpdater, IRigidBodyUpdater
{
    private ICharacterUpdateContext context;
    private IInputStack inputStack;

    public AudioSource audioSource;
    public Transform playerTargetTransform;
    public Transform cameraTargetTransform;
    public Animator playerAnimator;
    public Animator[] instrumentAnimators;
    public float animationTime = 1.0f;
    public string instrumentName;
    public bool requiresCancelButton = true;

    /// <summary>
    /// When true, only the action button ends play; when false, the camera turns back on its own
    /// from animationTime.
    /// </summary>
    public bool manualStop;
    private bool playing;

    public bool cameraMoveEnabled = true;
    public EaseToDestinationCircular toHeroShot;
    public EaseToDestinationCircular toDefault;
    public float timeToHearo = 1.0f;
    public float timeToDefault = 1.0f;
    /// <summary>
    /// Start time of the first half of the camera move; cameraMoveProgress is polled by the camera
    /// through the delegate given in ReceiveTrigger.
    /// </summary>
    public float cameraStartTime;
    public float cameraMoveProgress;

    /// <summary>
    /// Switches the camera coroutine to its return half and blocks repeated manual stops.
    /// </summary>
    public bool ending;
    private float animationStartTime;

    /// <summary>
    /// Set by ReceiveTrigger and cleared once the audio start path has run, whichever trigger it
    /// used; while set, UpdateInputState keeps the action button disabled.
    /// </summary>
    private bool activated;
    // From this instrument's lock-on to the next InstrumentDone: the animation events reach every
    // instrument, and only the one being played answers InstrumentAnimators.
    private bool beingPlayed;

    /// <summary>
    /// When true, instrument animators start on the InstrumentAnimators event instead of at
    /// lock-on.
    /// </summary>
    public bool playInstrumentsOnAnimationEvent;
    public GameObject enableDurningPlaying;

    public bool playAudioAfterLockOn;

    public enum AudioPlayTrigger
    {
        AfterLockOnComplete,
        TimeDelay,
        AnimationEvent,
    }

    public AudioPlayTrigger audioPlayTrigger = AudioPlayTrigger.AfterLockOnComplete;
    public float audioTimeDelay = 0.0f;

    void Start()
    {
        context = GlobalInterfaces.Instance.CharacterUpdateContext;
        inputStack = GlobalInterfaces.Instance.InputStack;

        if (playerAnimator == null)
        {
            playerAnimator = context.CharacterAnimator;
        }
        if (playerTargetTransform == null)
        {
            playerTargetTransform = this.transform;
        }
        if (audioSource == null)
        {
            audioSource = this.GetComponent<AudioSource>();
        }

        if (String.IsNullOrEmpty(instrumentName))
        {
            Debug.LogError("instrumentName not set on handler:" + this.gameObject.name);
        }
    }

    void OnEnable()
    {
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
        CustomEvents.InstrumentNoiseBegin += CustomEvents_InstrumentNoiseBegin;
        CustomEvents.InstrumentDone += CustomEvents_InstrumentDone;
        CustomEvents.InstrumentAnimators += CustomEvents_InstrumentAnimators;
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
        CustomEvents.InstrumentNoiseBegin -= CustomEvents_InstrumentNoiseBegin;
        CustomEvents.InstrumentDone -= CustomEvents_InstrumentDone;
        CustomEvents.InstrumentAnimators -= CustomEvents_InstrumentAnimators;
    }

    void SetTrigger(Animator[] anims, string triggerName)
    {
        // An empty array is only logged; the loop below then does nothing.
        if (anims.Length == 0)
        {
            Debug.LogError("No instrument animators defined");
        }
        for (int j = 0; j < anims.Length; ++j)
        {
            anims[j].SetTrigger(triggerName);
        }
    }

    float CameraMoveProgress()
    {
        return this.cameraMoveProgress;
    }

    #region Interface Methods
    public void ReceiveTrigger(ITriggerContext context)
    {
        CustomEvents.FireLockOn(this.gameObject, new LockTarget(playerTargetTransform, true, true, null, false, !cameraMoveEnabled));
        ending = false;
        playing = false;
        activated = true;

        cameraMoveProgress = 0.0f;
        cameraStartTime = Time.time;
        if (cameraMoveEnabled)
        {
            CameraMoveDetails details = new CameraMoveDetails();
            // The camera path is the hero-shot segment followed by the return segment, with the
            // two durations matching the two halves of cameraMoveProgress.
            details.animationSegment = new AggregateAnimationSegment(new List<IAnimationSegment>() {
                toHeroShot, toDefault
            }, new float[] { timeToHearo, timeToDefault });
            details.progress = CameraMoveProgress;
            CustomEvents.FireCameraMoveStart(details);
            StartCoroutine(ProgressCameraCoroutine());
        }
    }
    #endregion

    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget)
    {
        if (source == this.gameObject)
        {
            playerAnimator.SetTrigger("Play " + instrumentName);
            if (!playInstrumentsOnAnimationEvent)
            {
                // When this flag is set, CustomEvents_InstrumentAnimators starts these animators
                // instead.
                SetTrigger(instrumentAnimators, "Play");
            }
            if (enableDurningPlaying != null)
            {
                enableDurningPlaying.SetActive(true);
            }
            inputStack.StartHandling(this as IActionButtonHandler);
            inputStack.StartHandling(this as IInputStateUpdater);
            inputStack.StartHandling(this as IRigidBodyUpdater);
            playing = true;
            beingPlayed = true;
            animationStartTime = Time.time;

            // With no clip there is no audio; AnimationEvent mode starts the clip later, in
            // CustomEvents_InstrumentNoiseBegin.
            if (audioSource != null && audioSource.clip != null)
            {
                if (audioPlayTrigger == AudioPlayTrigger.AfterLockOnComplete)
                {
                    audioSource.Play();
                    activated = false;
                }
                else if (audioPlayTrigger == AudioPlayTrigger.TimeDelay)
                {
                    StartCoroutine(Utils.AfterDelay(audioTimeDelay, delegate()
                    {
                        // Plays only if no other path has already cleared activated and the clip
                        // is not already playing. The background is muted and activated cleared
                        // either way.
                        if (activated && audioSource != null && !audioSource.isPlaying)
                        {
                            audioSource.Play();
                        }
                        SoundManagerBase.Instance.setBackgroundSounds(false);
                        activated = false;
                    }));
                }
            }
        }
    }

    IEnumerator ProgressCameraCoroutine()
    {
        ending = false;
        while (!ending)
        {
            // First half only; for example, with timeToHearo 2, one second after the trigger gives
            // 0.25.
            cameraMoveProgress = Mathf.Clamp01((Time.time - cameraStartTime) / timeToHearo) * 0.5f;
            if (!manualStop && playing)
            {
                // The return starts timeToDefault before the animation ends. For example, start
                // 10, animationTime 5 and timeToDefault 1 give 14, so the camera is back at
                // default as the animation finishes.
                float triggerTime = animationStartTime + (animationTime - timeToDefault);
                float timeLeft = triggerTime - Time.time;
                if (timeLeft <= 0)
                {
                    ending = true;
                    break;
                }
            }
            yield return null;
        }
        float endingStartTime = Time.time;
        while (true)
        {
            // Second half; for example, with timeToDefault 1, half a second in gives 0.75. The
            // loop ends when Clamp01 reaches exactly 1.
            cameraMoveProgress = Mathf.Clamp01((Time.time - endingStartTime) / timeToDefault) * 0.5f + 0.5f;
            if (cameraMoveProgress == 1.0f)
            {
                break;
            }
            yield return null;
        }
    }

    void CustomEvents_InstrumentNoiseBegin(GameObject player)
    {
        // The other audio modes start playback in CustomEvents_LockOnComplete, so this event is
        // ignored for them.
        if (this.audioPlayTrigger == AudioPlayTrigger.AnimationEvent)
        {
            if (activated && audioSource != null)
            {
                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }
                SoundManagerBase.Instance.setBackgroundSounds(false);
                activated = false;
            }
        }
    }

    void CustomEvents_InstrumentDone(GameObject player)
    {
        // Releases handlers and the muted background only if they were taken in LockOnComplete;
        // playing itself stays true.
        if (playing)
        {
            inputStack.StopHandling(this as IActionButtonHandler);
            inputStack.StopHandling(this as IInputStateUpdater);
            inputStack.StopHandling(this as IRigidBodyUpdater);
            SoundManagerBase.Instance.setBackgroundSounds(true);
        }
        beingPlayed = false;
        if (enableDurningPlaying != null)
        {
            enableDurningPlaying.SetActive(false);
        }
    }

    void CustomEvents_InstrumentAnimators(GameObject player)
    {
        // beingPlayed limits the response to the instrument that is locked on, since every
        // instrument receives this event.
        if (this.playInstrumentsOnAnimationEvent && beingPlayed)
        {
            SetTrigger(instrumentAnimators, "Play");
            if (enableDurningPlaying != null)
            {
                enableDurningPlaying.SetActive(true);
            }
        }
    }

    #region IActionButtonHandler implementation

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        // WasPressedThisFrame makes this a single press, and the ending check stops a second press
        // from sending the stop triggers again.
        if (this.manualStop && buttonInput.Enabled && buttonInput.WasPressedThisFrame
            && !ending)
        {
            playerAnimator.SetTrigger("Stop " + instrumentName);
            SetTrigger(instrumentAnimators, "Stop");
            ending = true;
            if (this.enableDurningPlaying != null)
            {
                enableDurningPlaying.SetActive(false);
            }

            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
                // Background sounds are restored only if the instrument audio was still playing
                // when stopped.
                SoundManagerBase.Instance.setBackgroundSounds(true);
            }
        }
        return false;
    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
    {
        // With requiresCancelButton off, no icon is shown and UpdateInputState keeps the button
        // disabled.
        return requiresCancelButton ? ActionButtonIcon.Cancel : ActionButtonIcon.None;
    }

    #endregion

    #region IInputStateUpdater implementation

    public void UpdateInputState(IInputStateContext context)
    {
        // For example, in TimeDelay mode the button stays disabled until the delay callback clears
        // activated.
        context.InputState.ActionButtonInput.Enabled = playing && !activated && requiresCancelButton;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
        context.InputState.DPadInput.Enabled = false;
        context.InputState.BackButtonInput.Enabled = false;
        // Every other input is disabled during play; only background drag stays available.
        context.InputState.BackgroundDrag.Enabled = true;
    }

    #endregion

    #region IRigidBodyUpdater implementation

    public void UpdateRigidBody(IRigidBodyCharacterUpdateContext context)
    {
    }

    #endregion
}
