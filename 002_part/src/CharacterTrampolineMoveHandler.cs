/*
 * Makes a character bounce on trampolines. Surface-type updates detect grounding on a trampoline,
 * register this handler's camera, look-at and move-mode updaters, and launch an impulse that is
 * stronger the closer to the trampoline's center the jump starts. While jumping, Update caps
 * velocity and steps flags from ascending to descending to landing. Touching non-trampoline ground
 * while in use ends the jump, plays the landing sound and unregisters the updaters. Distinct
 * trampolines hit before that are counted toward a reward goal, which fires an event and resets
 * when reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterTrampolineMoveHandler : CharacterBaseMoveHandler, ICameraOffsetUpdater, ILookAtOffsetUpdater, IAreaSurfaceTypeUpdater, IMoveModeUpdater {

    public AudioSource trampolineAudioSource;
    public AudioClip sfxJumpBounce;
    public AudioClip sfxJumpLand;

    public float minJumpForce = 1000.0f;
    public float maxJumpForce = 1500.0f;

    public float maxMoveForce = 100.0f;

    public float maxJumpSpeed = 48.0f;
    public float maxMoveSpeed = 10.0f;
    public float maxFallSpeed = 16.0f;

    public float minSinkHeight = 0.1f;
    public float maxSinkHeight = 0.5f;

    public Vector3 maxCameraOffset = new Vector3( 0.0f, 6.0f, 8.0f );
    public Vector3 maxLookAtOffset = new Vector3( 0.0f, -12.0f, 0.0f );
    public float maxLookAtOffsetHeight = 24.0f;

    public int trampolineRewardGoal = 3;

    /// <summary>
    /// Trampolines already counted in the current sequence. ResetTrampolineGoal sizes it to
    /// trampolineRewardGoal, and it is filled from index 0 upward.
    /// </summary>
    private TrampolineHandler[] hitTrampolines;
    private int currentTrampolineCount = 0;
    private TrampolineHandler currentTrampoline;
    /// <summary>
    /// Horizontal distance from the trampoline center at which the launch falls to minJumpForce.
    /// </summary>
    private float trampolineRadius = 1.8f;
    private float startDistanceToCenter;
    private float startPowerScale;

    private float jumpIdleLandFrames = 34.0f;

    private float trampolineSinkMin = 0.01f;
    private float trampolineSinkMax = 0.09f;

    public UpdateMode updateMode;

    /// <summary>
    /// Set when a jump launches and cleared once vertical velocity turns negative or the jump ends.
    /// It stops repeated surface contacts during the climb from starting another jump.
    /// </summary>
    private bool jumpWaitingForPeak = false;

    private Animator trampolineAnimator;
    private Vector3 jumpStartPosition;

    private bool usingTrampoline = false;

    /// <summary>
    /// jumping stays true for the whole airborne phase. jumpAscending, jumpDescending and
    /// jumpLanding mark the sub-phase that UpdateJumpState advances through.
    /// </summary>
    private bool jumpStarting = false;
    private bool jumping = false;
    private bool jumpAscending = false;
    private bool jumpDescending = false;
    private bool jumpLanding = false;
    private bool onTrampoline = false;

	private float jumpTimeToGround;
    private float height;
    private float heightFactor;
    private float playerSinkFactor;

    private WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    /// <summary>
    /// A descending jump counts as landing once colliderDistanceToGround is at or below this value.
    /// </summary>
    public  float trampolineDistanceToGround = 0.9f;

    private Collider trampolineCollider;

	// Use this for initialization
	public override void Start () {

        base.Start();

        // Allocates hitTrampolines before any surface update can call IsTrampolineUnique on it.
        ResetTrampolineGoal();

        // Only the surface-type updater is registered for the whole lifetime, so a trampoline can
        // be detected before trampoline mode is active.
        inputStack.StartHandling( (IAreaSurfaceTypeUpdater)this );
	}

    // Update is called once per frame
    void Update()
    {
        UpdateMove();
        UpdateJumpState();
    }

    public void HandleTrampolineEnter( TrampolineHandler trampolineHandler )
    {
        currentTrampoline = trampolineHandler;
        trampolineAnimator = currentTrampoline.animator;
        // JumpStart uses the cached animator's position for the center distance and toggles the
        // collider around the launch.
        trampolineCollider = currentTrampoline.gameObject.GetComponent<Collider>();
        StartHandling();
    }

    public override void StartHandling()
    {
        // Prevents registering the updaters twice when bouncing again, or onto another trampoline,
        // while still in trampoline mode.
        if( !usingTrampoline )
        {
            base.StartHandling();

            usingTrampoline = true;

            inputStack.StartHandling( (ILookAtOffsetUpdater)this );
            inputStack.StartHandling( (ICameraOffsetUpdater)this );
            inputStack.StartHandling( (IMoveModeUpdater)this );
        }

        // A new launch starts only when no jump is still rising toward its peak.
        if( !jumpWaitingForPeak )
        {
            StartCoroutine( JumpStart() );
        }
    }

    public override void StopHandling()
    {
        base.StopHandling();

        usingTrampoline = false;

        inputStack.StopHandling( (ILookAtOffsetUpdater)this );
        inputStack.StopHandling( (ICameraOffsetUpdater)this );
        inputStack.StopHandling( (IMoveModeUpdater)this );
    }

    public YieldInstruction YieldInstruction
    {
        get
        {
            // A null yield resumes the coroutine on the next frame. The fixed-update wait ties it
            // to physics steps instead.
            if( updateMode == UpdateMode.UPDATE || updateMode == UpdateMode.LATE_UPDATE )
            {
                return null;
            }
            else
            {
                return waitForFixedUpdate;
            }
        }
    }

    public float TimeStep
    {
        get
        {
            if( updateMode == UpdateMode.UPDATE || updateMode == UpdateMode.LATE_UPDATE )
            {
                return Time.deltaTime;
            }
            else
            {
                return Time.fixedDeltaTime;
            }
        }
    }

    private IEnumerator JumpStart()
    {
        // All the launch work runs synchronously on the first step; the only yield is at the end.
        jumpWaitingForPeak = true;

        jumpStarting = true;
        jumping = false;
        jumpAscending = false;
        jumpDescending = false;
        jumpLanding = false;

        // Runs before the tracking event, so that event reports the count including this
        // trampoline, or 0 if the goal was just reached and reset.
        HandleTrampolineSequence();

        CustomEvents.FireTrackingEvent( "atom", "transport", "trampoline", currentTrampolineCount );

        jumpStartPosition = body.transform.position;

        Vector3 startToCenter = jumpStartPosition - trampolineAnimator.transform.position;
        startToCenter.y = 0.0f;

        startDistanceToCenter = startToCenter.magnitude;
        // Example: starting 0.9 from the center with radius 1.8 gives a scale of 0.5. With
        // defaults the force is then 1000 + 500 * 0.5 = 1250. At 1.8 or farther it is 1000.
        startPowerScale = 1.0f - Mathf.Clamp01( startDistanceToCenter / trampolineRadius );

        trampolineCollider.enabled = false;

        characterAnimator.SetTrigger( "Tramp Jump Up" );

        trampolineAnimator.speed = 1.0f;
        trampolineAnimator.Play( "Bounce" );

        float jumpForce = minJumpForce + ( maxJumpForce - minJumpForce ) * startPowerScale;

        // Pushes along the character's own up axis, not world up.
        body.AddForce( transform.up * jumpForce, ForceMode.Impulse );

        trampolineAudioSource.clip = sfxJumpBounce;
        trampolineAudioSource.Play();

        jumpStarting = false;
        jumping = true;

        trampolineCollider.enabled = true;

        yield return YieldInstruction;
    }

    private void HandleTrampolineSequence()
    {
        if( IsTrampolineUnique( currentTrampoline ) )
        {
            // The index stays in range because the count resets to 0 whenever it reaches the goal,
            // so it is at most goal - 1 here. Example: with goal 3, the third distinct trampoline
            // makes the count 3, fires the goal event and clears the array.
            hitTrampolines[currentTrampolineCount] = currentTrampoline;
            currentTrampolineCount++;
            currentTrampolineCount = Mathf.Clamp( currentTrampolineCount , 0, trampolineRewardGoal );

            CustomEvents.FireTrampolineUnique( gameObject, currentTrampolineCount );

            // The following checks to see if the player has passed through the trampoline goal(s)
            if( currentTrampolineCount >= trampolineRewardGoal )
            {
                CustomEvents.FireTrampolineGoal( gameObject );

                ResetTrampolineGoal();
            }
        }
    }

    private void UpdateMove()
    {
        if( !jumping )
        {
            return;
        }

        height = body.transform.position.y - jumpStartPosition.y;
        // Example: rising 12 above the jump start with maxLookAtOffsetHeight 24 gives 0.5. The
        // camera offset is then (0, 3, 4) and the look-at offset (0, -6, 0).
        heightFactor = Mathf.Clamp01( height / maxLookAtOffsetHeight );

        Transform targetTransform = GlobalInterfaces.Instance.TargetTransformContext.TargetTransform;

        // move
        if( Mathf.Abs( movementInputScale ) > 0.0f )
        {
            // Applied as an impulse every frame along the forward direction of the shared target
            // transform.
            body.AddForce( targetTransform.forward * movementInputScale * maxMoveForce, ForceMode.Impulse );
        }

        adjustedVelocity = body.velocity;
        adjustedVelocity.y = 0.0f;

        // The horizontal cap scales with input magnitude, so an input of 0.5 allows 5. With no
        // input the cap is 0 and horizontal motion is zeroed.
        if( adjustedVelocity.magnitude > ( ( maxMoveSpeed * Mathf.Abs( movementInputScale ) ) ) )
        {
            adjustedVelocity = adjustedVelocity.normalized * maxMoveSpeed * Mathf.Abs( movementInputScale );
        }

        float velY = body.velocity.y;
        // With defaults, vertical speed stays between -16 and 48.
        velY = Mathf.Clamp( velY, -maxFallSpeed, maxJumpSpeed );

        adjustedVelocity.y = velY;

        body.velocity = adjustedVelocity;
    }

    private void UpdateJumpState()
    {
        if( !jumping )
        {
            return;
        }

        // check ascending
        if( body.velocity.y > 0.0f && !jumpAscending )
        {
            jumpAscending = true;
        }

        // if ascending check descending
        if( jumpAscending )
        {
            if( body.velocity.y < 0.0f )
            {
                // descending
                jumpDescending = true;
                jumpAscending = false;
                // Passing the peak frees the next trampoline contact to start a new launch.
                jumpWaitingForPeak = false;
            }
        }

        // if descending check landing
        if( jumpDescending && ( ( colliderDistanceToGround <= trampolineDistanceToGround ) && !jumpLanding ) )
        {
            jumpLanding = true;
            jumpDescending = false;
        }
    }

    private void EndTrampolineJump()
    {
        jumpStarting = false;
        jumping = false;
        jumpAscending = false;
        jumpDescending = false;
        jumpLanding = false;

        characterAnimator.SetTrigger( "Tramp Jump Land" );

        jumpWaitingForPeak = false;

        if( Debug.isDebugBuild )
        {
            Debug.Log( "END TRAMPOLINE JUMP" );
        }

        // Leaving trampolines restarts the distinct-trampoline count from zero.
        ResetTrampolineGoal();

        trampolineAudioSource.clip = sfxJumpLand;
        trampolineAudioSource.Play();

        StopHandling();
    }

    private void ResetTrampolineGoal()
    {
        currentTrampolineCount = 0;
        hitTrampolines = new TrampolineHandler[trampolineRewardGoal];
    }

    public override Quaternion UpdateTargetOrientation(ITargetTransformContext context)
    {
        // Example: full turn input at 90 degrees per second over 0.02 s gives a 1.8 degree
        // rotation about the target's up axis.
        float signedDelta = turnInputScale * context.TargetTurnDegreesPerSecond * context.TimeDelta;

        Vector3 axis = context.TargetTransform.TransformVector( Vector3.up );

        return Quaternion.AngleAxis( signedDelta, axis );
    }

    public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context)
    {
        return heightFactor * maxLookAtOffset;
    }

    protected override void UpdateConstraints()
    {
        base.UpdateConstraints();

        // Adds X and Z rotation locks on top of the base constraints, so physics can only spin the
        // body about Y.
        body.constraints = body.constraints | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
    }

    public override void UpdateInputState(IInputStateContext context)
    {
        base.UpdateInputState(context);

        // Both action buttons are disabled while in trampoline mode.
        context.InputState.ActionButtonInput.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
    }

    public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
    {
        return heightFactor * maxCameraOffset;
    }

    public void UpdateAreaSurfaceType(ICharacterUpdateContext context)
    {
        // Ignores updates while airborne, during the launch, or outside run and trampoline move
        // modes.
        if( !context.OnGround || jumpStarting || !( ( context.MoveMode == MoveMode.RUN ) || ( context.MoveMode == MoveMode.TRAMPOLINE ) ) )
        {
            return;
        }

        // Only a trampoline surface weight of exactly 1.0 counts.
        onTrampoline = ( context.CharacterAreaSurfaceType.Trampoline == 1.0f );

        if( onTrampoline && !jumpWaitingForPeak )
        {
            TrampolineHandler newTrampoline = null;

            newTrampoline = context.CharacterAreaSurfaceGameObject.GetComponent<TrampolineHandler>();

            if( newTrampoline == null )
            {
                return;
            }

            HandleTrampolineEnter( newTrampoline );
        }
        else if( !onTrampoline && usingTrampoline )
        {
            EndTrampolineJump();
        }
    }

    public MoveMode UpdateMoveMode(ICharacterUpdateContext context)
    {
        // While registered, this updater forces TRAMPOLINE mode.
        return MoveMode.TRAMPOLINE;
    }

    private bool IsTrampolineUnique(TrampolineHandler trampolineHandler)
    {
        // Linear scan; unfilled slots are null and never match a real trampoline.
        for( int i = 0; i < hitTrampolines.Length; i++ )
        {
            if( trampolineHandler == hitTrampolines[i] )
            {
                return false;
            }
        }

        return true;
    }

    public override bool HandleActionButton( ICharacterUpdateContext context, IButtonInput buttonInput )
    {
        base.HandleActionButton(context, buttonInput);
            
        // Reports the press as handled whatever the base method returns.
        return true;
    }
}
