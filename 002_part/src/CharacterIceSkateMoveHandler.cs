/*
 * Switches the character into ice skating when the ground surface is fully ice. An area-surface
 * updater, registered in Start, calls StartHandling or StopHandling while grounded in 3D or idle
 * mode. While skating, movement applies a velocity-change force from an input-driven force tracker
 * along the ground-projected forward and caps speed. It also detects hard stops when input drops
 * at speed. Jumps use an impulse and a cooldown counted in fixed steps. Skate models scale in and
 * out by coroutine, and d-pad input gets a minimum forward value from a curve of sideways input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class CharacterIceSkateMoveHandler : CharacterBaseMoveHandler, IDpadFilter, IAreaSurfaceTypeUpdater, IMoveModeUpdater
{
    public float maxMoveForce = 40;
    public float maxMoveSpeed = 8.0f;

    public float maxJumpForce = 320;
    public float maxJumpSpeed = 9;

    public float minAnimationSpeed = 0.5f;
    public float maxAnimationSpeed = 1f;
    public float jumpCooldownTime = 0.65f;
    public float iceSkateScaleTime = 0.2f;
    public float delayBeforeFirstJump = 0.5f;

    public TerrainSurfaceTypeProvider surfaceTypeProvider;

    public AudioSource eventAudioSource;
    public AudioSource loopAudioSource;
    public AudioSource firstStepSource;
    public AudioSource secondStepSource;

    public AudioClip sfxIceSkateJump;
    public AudioClip sfxIceSkateStop;
    public AudioClip sfxIceSkateLoop;


    public GameObject iceSkateLeft;
    public GameObject iceSkateRight;

    public Trail iceSkateLeftTrail;
    public Trail iceSkateRightTrail;

    WaitForFixedUpdate waitForFixedUpdate;

    /// <summary>
    /// True between StartHandling and StopHandling. It guards StartSkate and StopSkate and chooses
    /// the branch in the surface check.
    /// </summary>
    bool skating;
    public Vector3 moveForce;
	
	bool wasMoving;
	/// <summary>
	/// Set when a hard stop begins. It is cleared by the SkateStopEnd event, by move input, by a
	/// jump or by StartHandling, and while set the input force is zeroed.
	/// </summary>
	bool stopping;
	
	bool jumping;
	bool jumpAscending;
	bool jumpDescending;
	bool jumpLanding;
	
	bool jumpCoolingDown;
	/// <summary>
	/// Counts up from zero in fixed steps until it reaches jumpCooldownTime. jumpAllowedTime
	/// separately blocks jumps for delayBeforeFirstJump after skating starts.
	/// </summary>
	float jumpCooldown;
	float jumpAllowedTime;	
	public float hardStopThreshold = 0.75f;	
	public float minSpeedPitch = 0.5f;
	public float maxSpeedPitch = 1f;

    public InputControlledForceTracker forceTracker;

    /// <summary>
    /// These fields count consecutive calls and track time spent coasting without input at speed;
    /// both must pass their minimums before a hard stop triggers.
    /// </summary>
    public int hardStopUpdateCount = 0;
    public float lastNonHardStopTime = 0;    
    public float minHardStopTime = 0.1f;
    public float minHardStopUpdates = 3;

    public AnimationCurve xToMinSpeedPercent;

    public override void Start()
    {
        base.Start();
        // Registered here rather than in StartHandling, so the surface check keeps running while
        // not skating and can start skating.
        inputStack.StartHandling(this as IAreaSurfaceTypeUpdater);

        waitForFixedUpdate = new WaitForFixedUpdate();
    }

    void OnEnable()
    {
        CustomEvents.SkateStopEnd += CustomEvents_SkateStopEnd;
        CustomEvents.IceSkatingFirstStep += CustomEvents_IceSkatingFirstStep;
        CustomEvents.IceSkatingSecondStep += CustomEvents_IceSkatingSecondStep;
    }

    void OnDisable()
    {
        CustomEvents.SkateStopEnd -= CustomEvents_SkateStopEnd;
        CustomEvents.IceSkatingFirstStep -= CustomEvents_IceSkatingFirstStep;
        CustomEvents.IceSkatingSecondStep -= CustomEvents_IceSkatingSecondStep;
    }

    protected override void UpdateMovement()
    {
        UpdateAnimation();
        UpdateMove();
        UpdateJump();
    }
    
    void UpdateAnimation()
    {
		if (stopping || jumping)
		{
			characterAnimator.speed = 1f;			
		}
		else
		{
			// Animation speed lerps from minAnimationSpeed to maxAnimationSpeed by |input|, so an
			// input of 0.5 gives 0.75 with the defaults. It is held at 1 during a stop or a jump.
			characterAnimator.speed = Mathf.Lerp(minAnimationSpeed, maxAnimationSpeed, Mathf.Abs(movementInputScale));
		}

        var moving = IsMoving && stopping == false;
        characterAnimator.SetBool("Moving", moving);
    }

	void CustomEvents_SkateStopEnd(GameObject player)
	{
		stopping = false;
	}

    void CustomEvents_IceSkatingFirstStep()
    {
        firstStepSource.Play();
    }

    void CustomEvents_IceSkatingSecondStep()
    {
        secondStepSource.Play();
    }

    void UpdateMove()
    {
        moveForce = Vector3.zero;
        var targetTransform = GlobalInterfaces.Instance.TargetTransformContext.TargetTransform;

        // Move forward dir is scaled input, but capped at 1 to give analog input and strength cap.
        var moveForwardDir = Vector3.ProjectOnPlane(targetTransform.forward, groundNormal).normalized;

        if (jumping)
        {
            moveForwardDir = targetTransform.forward;
        }
        
        // Force should never go over input.
        // Stopping ignores all input.
        var inputForce = movementInputScale;
        if (stopping)
        {
            inputForce = 0;
        }
        // The tracker turns the input, which is zero while stopping, into the force value applied
        // this call.
        var forceUpdate = forceTracker.Update(inputForce, Time.deltaTime);

        moveForce = moveForwardDir * forceUpdate;        
        
		// Ice Skating to StopPose code
        if (IsMoving)
        {       
            // Force is skipped when facing a wall unless the input is negative. The speed cap uses
            // the full velocity, vertical included.
            if (facingWall == false || movementInputScale < 0)
            {
                body.AddForce(moveForce, ForceMode.VelocityChange);
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Facing wall!");
                }
            }

            if (body.velocity.magnitude > maxMoveSpeed)
            {
                body.velocity = body.velocity.normalized * maxMoveSpeed;
            }
			
			stopping = false;

            hardStopUpdateCount = 0;
            lastNonHardStopTime = Time.time;
        }
        else
        {
			// A hard stop needs no input, no jump or stop in progress, and speed of at least
			// hardStopThreshold × maxMoveSpeed (6 with the defaults). It triggers only after more
			// than minHardStopUpdates such calls and more than minHardStopTime since the last call
			// that failed these tests. Starting a stop zeroes the tracker's force.
			if (jumping == false && stopping == false &&
				body.velocity.magnitude >= maxMoveSpeed * hardStopThreshold)
			{
                hardStopUpdateCount++;
                var timeSinceNonHardStop = Time.time - lastNonHardStopTime;
                if (hardStopUpdateCount > minHardStopUpdates && timeSinceNonHardStop > minHardStopTime)
				{
					stopping = true;
				    forceTracker.currentForce = 0;
					characterAnimator.SetTrigger("Ice Skate Stop");

					eventAudioSource.clip = sfxIceSkateStop;
					StartCoroutine(Utils.PlaySoundAfterDelay(eventAudioSource, 11, 24));

                    lastNonHardStopTime = Time.time;
                    hardStopUpdateCount = 0;
				}
			}
            else
            {
                lastNonHardStopTime = Time.time;
                hardStopUpdateCount = 0;
            }
        }

        wasMoving = IsMoving;
    }

    void UpdateJump()
    {
        if (jumpCoolingDown)
        {
            // The cooldown advances by fixedDeltaTime until it reaches jumpCooldownTime.
            jumpCooldown += Time.fixedDeltaTime;

            if (jumpCooldown >= jumpCooldownTime)
            {
                jumpCoolingDown = false;
            }
        }

        // Runs when a jump never left the ground by the next call. The jump is cleared and the
        // cooldown starts.
        if (jumping && jumpAscending == false && jumpDescending == false && colliderOffGround == false)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("ICE JUMP SAFETY #1!");
            }
            jumping = false;
            jumpLanding = false;
            jumpCoolingDown = true;
            jumpCooldown = 0;
        }
		
        if (jumpInput && jumping == false && CanJump())
        {			
            jumping = true;
            stopping = false;
            jumpAscending = false;
            jumpDescending = false;
			jumpLanding = false;
			
            // The impulse along the body's up is maxJumpForce and is not scaled.
            body.AddForce(body.transform.up * maxJumpForce, ForceMode.Impulse);

            characterAnimator.SetTrigger("Ice Skate Jump");
            eventAudioSource.clip = sfxIceSkateJump;
            eventAudioSource.Play();
        }

        if (jumping && jumpAscending == false && colliderOffGround)
        {
            jumpAscending = true;
        }

        if (jumpAscending)
        {
            if (body.velocity.y < 0)
            {
                jumpDescending = true;
                jumpAscending = false;
            }
        }

        // Landing clears jumping as soon as colliderLanding reports. The cooldown starts only once
        // the collider reports ground.
        if (jumpDescending && colliderLanding)
        {
            jumping = false;
            jumpLanding = true;
            jumpDescending = false;
        }

        if (jumpLanding && colliderOffGround == false)
        {
            jumpLanding = false;
            jumpCoolingDown = true;
            jumpCooldown = 0;
        }
    }

    public void StartSkate()
    {
        if (skating == false)
        {
            StartHandling();
        }
    }

    public void StopSkate()
    {
        if (skating)
        {
            StopHandling();
        }
    }

    public override void StartHandling()
    {
        base.StartHandling();
        inputStack.StartHandling(this as IMoveModeUpdater);
        inputStack.StartHandling(this as IDpadFilter);

        skating = true;
		stopping = false;
        characterAnimator.SetTrigger("On Ice");
        characterAnimator.SetBool("Ice", true);

        // Cancels a running show or hide so only one scale coroutine drives the skates.
        StopAllCoroutines();
        StartCoroutine(ShowSkates());

        // Blocks jumping for delayBeforeFirstJump seconds after skating starts.
        jumpAllowedTime = Time.time + delayBeforeFirstJump;

        CustomEvents.FireTrackingEvent("atom", "transport", "ice-skate", 0);
    }

    public override void StopHandling()
    {
        base.StopHandling();
        inputStack.StopHandling(this as IMoveModeUpdater);
        inputStack.StopHandling(this as IDpadFilter);

        skating = false;
        characterAnimator.SetTrigger("Off Ice");
        characterAnimator.SetBool("Ice", false);
        characterAnimator.speed = 1;

        StopAllCoroutines();
        StartCoroutine(HideSkates());
    }

    IEnumerator ShowSkates()
    {
        iceSkateLeft.gameObject.SetActive(true);
        iceSkateRight.gameObject.SetActive(true);
        yield return StartCoroutine(IceSkateScale(0f, 1f, iceSkateScaleTime));
        yield return waitForFixedUpdate;
    }

    IEnumerator HideSkates()
    {
        yield return StartCoroutine(IceSkateScale(1f, 0f, iceSkateScaleTime));
        iceSkateLeft.gameObject.SetActive(false);
        iceSkateRight.gameObject.SetActive(false);
        yield return waitForFixedUpdate;
    }

    /// <summary>
    /// Advances t by fixedDeltaTime per fixed update and slerps both skates' uniform scale from
    /// start to end. For example, 0.2 s at 0.02 s steps takes 10 steps.
    /// </summary>
    IEnumerator IceSkateScale(float start, float end, float scaleTime)
    {
        float timeElapsed = 0;
        var startScale = Vector3.one * start;
        var targetScale = Vector3.one * end;

        while (timeElapsed < scaleTime)
        {
            iceSkateLeft.transform.localScale = Vector3.Slerp(startScale, targetScale, timeElapsed / scaleTime);
            iceSkateRight.transform.localScale = Vector3.Slerp(startScale, targetScale, timeElapsed / scaleTime);
            timeElapsed += Time.fixedDeltaTime;
            yield return waitForFixedUpdate;
        }
        yield return waitForFixedUpdate;
    }

    protected override void UpdateConstraints()
    {
        base.UpdateConstraints();        
        // Rotation is frozen on all axes. Base constraints are kept by the |=.
        body.constraints |= (RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY);
    }

    public bool IsJumping
    {
        get { return jumping; }
    }
	
    bool CanJump()
    {
        // Coolingdown and no additional checks required.
        if (jumpCoolingDown)
        {
            return false;
        }

        // Jumps need the cooldown finished and the post-start delay elapsed; there is no ground
        // check here.
        return Time.time >= jumpAllowedTime;
    }

    #region IInputController Members
    public override void UpdateInputState(IInputStateContext context)
    {
        base.UpdateInputState(context);

        // The secondary action button is disabled while skating.
        context.InputState.SecondaryActionButtonInput.Enabled = false;
    }
    #endregion

    #region IAreaSurfaceTypeUpdater Members

    /// <summary>
    /// Acts only when grounded in 3D or idle mode. Ice is compared to exactly 1. Leaving full ice
    /// stops skating and turns off trail emission, while reaching it starts skating and clears old
    /// trails. If not skating but the animator still has Ice set, that state is reset.
    /// </summary>
    public void UpdateAreaSurfaceType(ICharacterUpdateContext context)
    {
        // Only update if idle or running.        
        if (context.OnGround == false)
        {
            return;
        }
        if (context.MoveMode != MoveMode.ThreeD && context.MoveMode != MoveMode.Idle)
        {
            return;
        }

        if (skating)
        {
            if (context.CharacterAreaSurfaceType.Ice != 1)
            {
                StopHandling();

                iceSkateLeftTrail.Emit = iceSkateRightTrail.Emit = false;
            }            
            return;
        }

        if (context.CharacterAreaSurfaceType.Ice == 1)
        {
            StartHandling();

            iceSkateLeftTrail.ClearSystem(true);
            iceSkateRightTrail.ClearSystem(true);
            return;
        }

        if (characterAnimator.GetBool("Ice"))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("ICE SKATING INVALID STATE HANDLER #1");
            }
            characterAnimator.SetTrigger("Off Ice");
            characterAnimator.SetBool("Ice", false);
        }
    }

    #endregion

    #region IMoveModeUpdater Members

    public MoveMode UpdateMoveMode(ICharacterUpdateContext context)
    {
        // Always ice skate.
        return MoveMode.ThreeD;
    }

    #endregion

    #region IDpadFilter Members

    /// <summary>
    /// Raises |y| to at least the curve value at |x| and keeps y's sign. Because Mathf.Sign returns
    /// 1 for zero, a zero y becomes the positive minimum.
    /// </summary>
    public Vector2 UpdateDpadInput(Vector2 input)
    {
        var ySign = Mathf.Sign(input.y);
        var minSpeed = xToMinSpeedPercent.Evaluate(Mathf.Abs(input.x));

        input.y = Mathf.Max(minSpeed, Mathf.Abs(input.y)) * ySign;

        return input;
    }

    #endregion
}
