/*
 * Runs a campfire story scene. A trigger requests a camera lock-on, and the matching
 * lock-on-complete event starts the story coroutine. That coroutine sits the player down and
 * registers this object on the input stack for input state, action button, camera goal and FOV. It
 * then moves the time of day, runs a camera shot sequence and plays the next story clip. State
 * goes LockOn, Sitting, Story, Standing, Complete. Standing is set when the voice clip finishes or
 * the action button is pressed, which ends the shots, stands the player, restores the day speed
 * and fades the audio.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class CampFireStoryHandler : MonoBehaviour, ITriggerReceiver, IActionButtonHandler, IInputStateUpdater, ICameraFOVUpdater, ICameraGoalUpdater
{
    public Transform animationCueTransform;
    public Animator playerAnimator;
    public AudioSource audioSourceVO;
    public AudioSource audioSourceAmbient;
    public Transform cameraTarget;
    public Animator sequence1Animator;
    public Animator sequence2Animator;
    public float storyHour = 1;
    public float exitHour = 10;
    /// <summary>
    /// Seconds to wait after "Sit Down" before the story state begins; it also scales the length of
    /// the day-to-night transition.
    /// </summary>
    public float sitTime = 1.7083334f;
    public float standTime = 2.4166667f;
    public float todMultiplier = 1.0f; // cheat to hurry or slow down sunset and sunrise before and after story
    public CameraTrigger[] sequence1;
    public CameraTrigger[] sequence2;
    public float audioFadeTime = 3f;

    /// <summary>
    /// Shared index into storyClips and ambientClips. It wraps modulo storyClips.Length, and a
    /// value of 0 picks sequence1 while any other value picks sequence2.
    /// </summary>
    int currentStory;

    public AudioClip[] storyClips;
    public AudioClip[] ambientClips;

    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
    /// <summary>
    /// Fraction from 0 to 1 of the voice clip played so far, written by WaitForAudioClip.
    /// </summary>
    private float audioPlayPercent;

    ICharacterUpdateContext context;
    IInputStack inputStack;
    IDayNighControl dayNightControl;

    /// <summary>
    /// Handle for the transition started when sitting, kept so an early action-button press can
    /// cancel it.
    /// </summary>
    ICancelable dayToNight;
    ICancelable nightToDay;

    /// <summary>
    /// Absolute field of view; CameraFOVUpdater reports it as an offset from the default.
    /// </summary>
    float targetFOV = 60;
    StoryState storyState;

    enum StoryState
    {
        LockOn,
        Sitting,
        Story,
        Standing,
        Complete
    }

    void Start()
    {
        context = GlobalInterfaces.Instance.CharacterUpdateContext;
        inputStack = GlobalInterfaces.Instance.InputStack;

        if (playerAnimator == null) playerAnimator = context.CharacterAnimator;
        if (audioSourceVO == null) audioSourceVO = GetComponent<AudioSource>();
        if (audioSourceAmbient == null) Debug.LogError("Missing ambient audio source...");

        // Seeding with the current FOV keeps the reported offset at the camera's present value
        // until a shot changes it.
        targetFOV = context.CameraObject.fieldOfView;

        dayNightControl = GlobalInterfaces.Instance.DayNightControl;
    }

    void OnEnable()
    {
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
    }

    public void ReceiveTrigger( ITriggerContext triggerContext )
    {
        storyState = StoryState.LockOn;
        // The story does not start here; it waits for LockOnComplete to report this gameObject as
        // the source.
        CustomEvents.FireLockOn( gameObject, new LockTarget( animationCueTransform, true, true, null, false, true ) );
    }

    void CustomEvents_LockOnComplete( GameObject source, LockTarget lockTarget )
    {
        // LockOnComplete is a shared static event, so lock-ons finished for other objects are
        // ignored.
        if ( gameObject == source )
        {
            StartCoroutine( StoryCoroutine( context, inputStack ) );
        }
    }

    void PlayCurrentStoryAudio()
    {
        // With no clips nothing plays and WaitForAudioClip never runs, so only the action button
        // can move the state to Standing. ambientClips is read with the same index, so it needs at
        // least as many entries as storyClips.
        if ( storyClips.Length == 0 )
        {
            return;
        }

        audioSourceVO.clip = storyClips[currentStory];
        audioSourceVO.Play();
        audioSourceAmbient.clip = ambientClips[currentStory];
        audioSourceAmbient.Play();

        CustomEvents.FireTrackingEvent( "atom", "object", "camp-fire-story", currentStory );

        // Advance and wrap for the next visit; with 3 clips the order is 0, 1, 2, 0.
        currentStory++;
        currentStory = currentStory % storyClips.Length;

        StartCoroutine( WaitForAudioClip() );
    }

    IEnumerator WaitForAudioClip()
    {
        audioPlayPercent = 0;
        float startTime = Time.time;
        // One frame passes before isPlaying is polled, so the newly started clip can report as
        // playing.
        yield return null;
        while ( audioSourceVO.isPlaying )
        {
            float diff = Time.time - startTime;
            // For example, 12 seconds into a 30 second clip gives 0.4.
            audioPlayPercent = Mathf.Clamp01( diff / audioSourceVO.clip.length );
            yield return null;
        }
        audioPlayPercent = 1;
        // story state has advanced to standing we are done
        storyState = StoryState.Standing;
    }

    public IEnumerator WaitCameraSetup(CameraTrigger[] triggers)
    {
        float startTime = Time.time;
        float startingFOV = context.CameraObject.fieldOfView;

        for ( int i = 0; i < triggers.Length; i++ )
        {
            CameraTrigger trigger = triggers[i];
            // Frames are counted at 24 per second, so startFrame 48 fires 2 seconds after the
            // sequence starts.
            float triggerStartTime = trigger.startFrame/24f;

            // wait for trigger point
            while ( true )
            {
                // Each trigger is timed from the start of the sequence, not from the previous
                // trigger.
                if ( Time.time >= startTime + triggerStartTime )
                {
                    // change camera system to target camera
                    if ( trigger.camera != null )
                    {
                        cameraTarget = trigger.camera.transform;
                        targetFOV = trigger.camera.fieldOfView;

                        if ( trigger.snapToCamera )
                        {
                            context.CameraObject.transform.position = cameraTarget.position;
                            context.CameraObject.transform.rotation = cameraTarget.rotation;
                        }
                    }

                    // adjust animation of player
                    if ( !string.IsNullOrEmpty( trigger.characterAnimationTrigger ) )
                    {
                        context.CharacterAnimator.SetTrigger( trigger.characterAnimationTrigger );
                    }

                    break;
                }

                yield return null;

                // If the story ends while waiting, the remaining shots are skipped.
                if ( storyState == StoryState.Standing || storyState == StoryState.Complete )
                {
                    break;
                }
            }

            if ( storyState == StoryState.Standing || storyState == StoryState.Complete )
            {
                break;
            }
        }


        // The last shot holds until the story ends; then the FOV and camera target are restored.
        while ( storyState != StoryState.Standing && storyState != StoryState.Complete )
        {
            yield return null;
        }
        // Gives back the FOV the camera had when the sequence started, and a null goal so the
        // camera leaves the shot transform.
        targetFOV = startingFOV;
        cameraTarget = null;
    }

    public IEnumerator FadeOutAndStopAudioSource( AudioSource source, float timeToOut )
    {
        float startTime = Time.time;
        float startVolume = source.volume;
        float endVolume = 0;

        // The volume falls linearly, so with timeToOut 2.4 it is at half after 1.2 seconds. The
        // loop also ends if the source stops by itself.
        while ( source.isPlaying )
        {
            float p = Mathf.Clamp01( (Time.time - startTime) / timeToOut );
            source.volume = Mathf.Lerp( startVolume, endVolume, p );
            if ( p == 1 )
            {
                source.Stop();
                break;
            }
            yield return null;
        }

        // reset to normal
        source.volume = startVolume;
    }

    public IEnumerator StoryCoroutine( ICharacterUpdateContext context, IInputStack inputStack )
    {
        storyState = StoryState.Sitting;

        // play animation
        playerAnimator.SetTrigger( "Sit Down" );

        // From here this object feeds input state, the action button, the camera goal and the FOV
        // until the matching StopHandling calls.
        inputStack.StartHandling( this as IInputStateUpdater );
        inputStack.StartHandling( this as IActionButtonHandler );
        inputStack.StartHandling( this as ICameraGoalUpdater );
        inputStack.StartHandling( this as ICameraFOVUpdater );

        CustomEvents.FireCampFireStart( gameObject );

        float prevDaysPerSecond = dayNightControl.DaysPerSecond;
        // Moves toward time 0.0 over sitTime scaled by todMultiplier; the handle lets
        // HandleActionButton cancel it.
        dayToNight = dayNightControl.AdvanceToTime( 0.0f, sitTime * todMultiplier, 0.0f );

        // currentStory is read before PlayCurrentStoryAudio increments it, so the first story uses
        // sequence1.
        if ( currentStory == 0 )
        {
            sequence1Animator.SetTrigger( "Play" );
            StartCoroutine( WaitCameraSetup( sequence1 ) );
        }
        else
        {
            sequence2Animator.SetTrigger( "Play" );
            StartCoroutine( WaitCameraSetup( sequence2 ) );
        }

        PlayCurrentStoryAudio();

        // sit for a moment
        yield return new WaitForSeconds( sitTime );
        // The action button is only accepted from this point, after the sit delay.
        storyState = StoryState.Story;

        // Left when WaitForAudioClip or HandleActionButton sets Standing.
        while ( storyState == StoryState.Story )
        {
            yield return null;
        }

        // give a little time for them to stand
        inputStack.StopHandling( this as ICameraGoalUpdater );
        storyState = StoryState.Standing;
        dayToNight = null;

        playerAnimator.SetTrigger( "Stand Up" );

        CustomEvents.FireCampFireStop( gameObject );

        // Moves toward time 0.4 over standTime and passes back the day speed saved before sitting.
        dayNightControl.AdvanceToTime( 0.4f, standTime, prevDaysPerSecond );

        if ( audioSourceVO.isPlaying )
        {
            StartCoroutine( FadeOutAndStopAudioSource( audioSourceVO, standTime ) );
        }

        if ( audioSourceAmbient.isPlaying )
        {
            StartCoroutine( FadeOutAndStopAudioSource( audioSourceAmbient, standTime ) );
        }

        // Audio fades run for the same standTime, so they finish as the state reaches Complete.
        yield return new WaitForSeconds( standTime );
        storyState = StoryState.Complete;

        inputStack.StopHandling( this as IInputStateUpdater );
        inputStack.StopHandling( this as IActionButtonHandler );
        inputStack.StopHandling( this as ICameraFOVUpdater );
    }

    public bool HandleActionButton( ICharacterUpdateContext context, IButtonInput buttonInput )
    {
        // Only a fresh, enabled press during Story ends the story early.
        if ( buttonInput.WasPressedThisFrame && buttonInput.Enabled && storyState == StoryState.Story )
        {
            storyState = StoryState.Standing;

            if ( dayToNight != null )
            {
                dayToNight.Canceled = true;
            }
        }

        // Always returns false, whether or not the press was used.
        return false;
    }

    public ActionButtonIcon UpdateActionButtonIcon( ICharacterUpdateContext context )
    {
        // The Bow icon shows only while the story can be left.
        return storyState == StoryState.Story ? ActionButtonIcon.Bow : ActionButtonIcon.None;
    }

    public void UpdateInputState( IInputStateContext context )
    {
        // Every other control is disabled for the whole scene; the action button is enabled only
        // during Story.
        context.InputState.DPadInput.Enabled = false;
        context.InputState.BackgroundDrag.Enabled = false;
        context.InputState.BackButtonInput.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
        context.InputState.ActionButtonInput.Enabled = storyState == StoryState.Story;
    }

    public UnityEngine.Transform UpdateCameraGoal(ICharacterUpdateContext context)
	{
        return cameraTarget;
    }

    public float CameraFOVUpdater(ICharacterUpdateContext context)
    {
        // For example, a shot FOV of 40 with a default of 60 returns -20.
        return targetFOV - context.CameraParameters.defaultFieldOfView;
    }

}
