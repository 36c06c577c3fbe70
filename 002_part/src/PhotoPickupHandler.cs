/*
 * A floating photo pickup: it bobs on a sine wave until its trigger fires, then stops bobbing,
 * eases back to its rest height and asks for a camera lock-on. When that lock-on completes for
 * this object, it plays the pick-up animations, pushes its input handlers, and after
 * cameraWaitTime takes over the camera, easing it to cameraTarget and scheduling its sound two
 * seconds later. Pressing the action button, allowed only once the camera has arrived, reverses
 * this. The camera eases back to the character's offset, the sound fades out, and after 1.75
 * seconds the handlers are removed and bobbing resumes.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class PhotoPickupHandler : MonoBehaviour, ITriggerReceiver, IActionButtonHandler, IInputStateUpdater, ICameraGoalUpdater, ICameraGoalSeeker
{
    public Transform targetTransform;
    public Animator photoAnimator;
    public Transform cameraTarget;
    public AudioSource audioSource;
    public Texture photo;
    public float cameraWaitTime = 1f;
    public float cameraAnimationTime = 2f;
    public EasingDirection cameraEaseDirection;
    public EasingType cameraEaseType;
    public float yBounce = 1f;
    public float yBounceSpeed = 1f;
    public Transform bounceTransform;
    public SphereCollider photoCollider;

    /// <summary>
    /// -1 means no playback is scheduled; Update compares against this exact value and writes it
    /// back after playing.
    /// </summary>
    private float audioPlaybackTime = -1f;
    private bool fadeOutAudio;
    private float fadeOutStartTime;
    public float fadeOutDuration = 1f;
    private float startY;
    private float bounceTime;
    private bool bouncing = true;
    private float cameraAnimationStart;
    private Vector3 cameraAnimationStartPos;
    private Quaternion cameraAnimationStartRot;
    public float seekTime;
    private bool waitingForCameraMove = false;
    private bool exiting = false;
    private ICharacterUpdateContext context;
    private IInputStack inputStack;

    /// <summary>
    /// waitingForCameraMove is cleared only when SeekCameraGoal reaches t = 1, so the player cannot
    /// leave before the camera has finished moving in.
    /// </summary>
    private bool CanExit
    {
        get
        {
            return !waitingForCameraMove && !exiting;
        }
    }

    void OnEnable()
    {
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
    }

    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget)
    {
        // LockOnComplete is raised for every source, so only lock-ons requested by this object's
        // own ReceiveTrigger are handled.
        if (source == gameObject)
        {
            photoAnimator.SetTrigger("Pick Up");
            context.CharacterAnimator.SetTrigger("Photo Pick Up");
            inputStack.StartHandling((IActionButtonHandler)this);
            inputStack.StartHandling((IInputStateUpdater)this);
            StartCoroutine(WaitForCameraMove());
        }
    }

    IEnumerator ReturnYToZero(float time)
    {
        var startTime = Time.time;
        // newY = startY - (1 - e) * diff, so e = 0 gives the current height and e = 1 gives
        // startY; e.g. startY 0, current 0.4, e 0.5 gives 0.2.
        float diff = startY - bounceTransform.transform.localPosition.y;
        while (true)
        {
            var p = Mathf.Clamp01((Time.time - startTime) / time);
            float newY = startY - ((1 - Easing.EaseOut(p, EasingType.Quintic)) * diff);
            bounceTransform.transform.localPosition = new Vector3(bounceTransform.transform.localPosition.x, newY, bounceTransform.transform.localPosition.z);
            if (p == 1)
                break;
            yield return null;
        }
        // Resetting bounceTime makes the resumed sine bob start at startY with no jump.
        bounceTime = 0f;
    }

    IEnumerator WaitForCameraMove()
    {
        yield return new WaitForSeconds(cameraWaitTime);
        // The camera takeover and sound are skipped if an exit began during the wait.
        if (!exiting)
        {
            cameraAnimationStart = Time.time;
            seekTime = cameraAnimationStart;
            cameraAnimationStartPos = Camera.main.transform.position;
            cameraAnimationStartRot = Camera.main.transform.rotation;
            // The sound is queued two seconds after the camera starts moving; Update plays it when
            // that time arrives.
            audioPlaybackTime = Time.time + 2f;
            inputStack.StartHandling((ICameraGoalUpdater)this);
            inputStack.StartHandling((ICameraGoalSeeker)this);
        }
    }

    void Start()
    {
        if (targetTransform == null)
        {
            targetTransform = this.transform;
        }
        if (bounceTransform == null)
        {
            bounceTransform = this.transform.GetChild(0);
        }
        if (photoCollider == null)
        {
            var colliders = GetComponents<SphereCollider>();
            // If several non-trigger sphere colliders exist, the last one in the array is kept.
            for (var i = 0; i < colliders.Length; ++i)
            {
                if (!colliders[i].isTrigger)
                {
                    photoCollider = colliders[i];
                }
            }
        }

        context = GlobalInterfaces.Instance.CharacterUpdateContext;
        inputStack = GlobalInterfaces.Instance.InputStack;

        audioSource = GetComponent<AudioSource>();

        var meshRenderer = GetComponentInChildren<MeshRenderer>();
        meshRenderer.material.mainTexture = photo;

        var displayItem = transform.GetChild(0).GetChild(0);
        var itemRenderer = displayItem.gameObject.GetComponent<Renderer>();
        // The renderer gets a copy of its material before the photo is set as _ColorMapTex on it.
        itemRenderer.material = Instantiate(itemRenderer.material) as Material;
        itemRenderer.material.SetTexture("_ColorMapTex", photo);

        startY = bounceTransform.transform.localPosition.y;
    }

    void Update()
    {
        if (audioPlaybackTime != -1f && Time.time >= audioPlaybackTime)
        {
            PlaySound();
            audioPlaybackTime = -1f;
        }

        if (fadeOutAudio)
        {
            // Fade example: with a duration of 1 and 0.25 s elapsed, the volume is 0.75; the
            // duration check avoids dividing by zero.
            if (Time.time >= fadeOutStartTime + fadeOutDuration)
            {
                audioSource.volume = 0f;
                audioSource.Stop();
                fadeOutAudio = false;
            }
            else
            {
                float lerpAmount = 1f;
                if (fadeOutDuration > 0f)
                {
                    lerpAmount = Mathf.Clamp01((Time.time - fadeOutStartTime) / fadeOutDuration);
                }
                audioSource.volume = 1f - lerpAmount;
            }
        }

        if (bouncing && bounceTransform != null)
        {
            bounceTime += Time.deltaTime;
            // y = startY + sin(bounceTime * yBounceSpeed) * yBounce, so one full bob takes 2π /
            // yBounceSpeed seconds.
            float newY = startY + (Mathf.Sin(bounceTime * yBounceSpeed) * yBounce);
            bounceTransform.transform.localPosition = new Vector3(bounceTransform.transform.localPosition.x, newY, bounceTransform.transform.localPosition.z);
        }
    }

    void PlaySound()
    {
        if (audioSource == null || audioSource.clip == null)
            return;
        // Cancels any fade still running so the restarted clip plays at full volume.
        fadeOutAudio = false;
        StartCoroutine(PlaySoundCoroutine());
    }

    IEnumerator PlaySoundCoroutine()
    {
        audioSource.volume = 1f;
        audioSource.Play();
        // Background sounds stay off while the clip plays and are turned back on when it stops.
        SoundManagerBase.Instance.setBackgroundSounds( false );
        while (audioSource.isPlaying)
        {
            yield return null;
        }
        audioSource.Stop();
        SoundManagerBase.Instance.setBackgroundSounds( true );
        yield return null;
    }

    // ITriggerReceiver
    public void ReceiveTrigger(ITriggerContext context)
    {
        // The collider stays off while the photo is held, which keeps the trigger from firing
        // again; the exit callback turns it back on.
        photoCollider.enabled = false;
        waitingForCameraMove = true;
        bouncing = false;
        exiting = false;
        StartCoroutine(ReturnYToZero(1f));
        // The result comes back through CustomEvents_LockOnComplete, which continues the sequence.
        CustomEvents.FireLockOn(gameObject, new LockTarget(targetTransform, true, true, null, false, true));
    }
    // IActionButtonHandler
    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        // The handler always returns false, whether or not an exit starts.
        if (buttonInput.WasPressedThisFrame && CanExit)
        {
            photoAnimator.SetTrigger("Put Down");
            context.CharacterAnimator.SetTrigger("Photo Put Down");
            exiting = true;
            // The seek restarts from the camera's current pose, since UpdateCameraGoal now returns
            // the character's camera offset because exiting is set.
            cameraAnimationStart = Time.time;
            seekTime = Time.time;
            cameraAnimationStartPos = Camera.main.transform.position;
            cameraAnimationStartRot = Camera.main.transform.rotation;
            if (audioSource.isPlaying)
            {
                fadeOutAudio = true;
                fadeOutStartTime = Time.time;
            }
            // After 1.75 seconds, the handlers pushed during pick-up are popped in reverse order
            // and the photo becomes collectable again.
            StartCoroutine(Utils.AfterDelay(1.75f, () => {
                bouncing = true;
                inputStack.StopHandling((ICameraGoalUpdater)this);
                inputStack.StopHandling((ICameraGoalSeeker)this);
                inputStack.StopHandling((IInputStateUpdater)this);
                inputStack.StopHandling((IActionButtonHandler)this);
                photoCollider.enabled = true;
            }));
        }
        return false;
    }
    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
    {
        // The icon disappears while the camera is still moving in or an exit is under way.
        return CanExit ? ActionButtonIcon.Up : ActionButtonIcon.None;
    }
    // IInputStateUpdater
    public void UpdateInputState(IInputStateContext context)
    {
        // Every other input is off while the photo is held; the action button is on only when an
        // exit is allowed.
        context.InputState.ActionButtonInput.Enabled = CanExit;
        context.InputState.DPadInput.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
        context.InputState.BackButtonInput.Enabled = false;
        context.InputState.BackgroundDrag.Enabled = false;
    }
    // ICameraGoalUpdater
    public Transform UpdateCameraGoal(ICharacterUpdateContext context)
    {
        if (exiting)
        {
            return context.CameraOffsetTransform;
        }
        return cameraTarget;
    }
    // ICameraGoalSeeker
    public bool SeekCameraGoal(ICharacterUpdateContext context, Transform goal, Transform camera)
    {
        // Example: with cameraAnimationTime 2 and 1 s elapsed, t is 0.5; the clamp holds t at 1
        // afterwards, and that value signals the end of the seek.
        var t = Mathf.Clamp01((Time.time - cameraAnimationStart) / cameraAnimationTime);
        var eased = Easing.Ease(t, cameraEaseDirection, cameraEaseType);
        Utils.LerpTransform(cameraAnimationStartPos, cameraAnimationStartRot, goal.position, goal.rotation, camera, eased);
        if (t == 1)
        {
            waitingForCameraMove = false;
        }
        return t == 1;
    }
}
