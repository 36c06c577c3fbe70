/*
 * Moves a rigidbody character each time the base class calls UpdateMovement. The steps run in a
 * fixed order: animation flags, fall detection, jump phases, optional pull toward a globe centre,
 * movement force and velocity clamping, then water-state tracking. Jump progress lives in a set of
 * flags that advance at most one phase per call. CompleteJump clears them and starts the cooldown
 * that CanJump checks. Several safety checks fire the "Jump Land" trigger when the animator is
 * still in the jump loop but the flags say the jump or fall is over. The class also reshapes d-pad
 * input through dead zone, falloff and ramp curves, and swaps the raycast layer mask when a
 * water-state event arrives.
 */
using UnityEngine;
using UnityEngine.Assertions;
using PigeonCoopToolkit.Effects.Trails;

public class CharacterDefaultMoveHandler : CharacterBaseMoveHandler, IJumpingStateUpdater, IDpadFilter
{    
    public float maxMoveForce = 200;
    public float maxMoveForceJumping = 80;    
    public float maxMoveSpeed = 24;
    public float maxTurnSpeedJumping = 1.5f;

    public float minJumpForce = 120;
    public float maxJumpForce = 400;
    public float minJumpSpeed = 10;
    public float maxJumpSpeed = 23;
    public float maxFallSpeed = 42;
    public float maxWallSlideForce = 60;
    public float jumpHoldTime = 0.125f;
    public float jumpCooldownTime = 0.25f;
    public float jumpCooldownTimeMoving = 0.5f;
    public float fallHeight = 4.25f;

    public Vector3 wallSlideForceOffset = new Vector3(0f, 0.25f, 0.01f);

    public AudioSource jumpAudioSource;
    public AudioClip sfxJumpUp;
    public AudioClip sfxJumpLand;

    public bool onGlobe = false;
    public Transform globeCenter;
    public float globeGravityForce = 12f;

    private Vector3 moveForce;
    private float moveSpeed;

    /// <summary>
    /// Counts down by Time.deltaTime in UpdateJump and is floored at zero. CanJump needs it at
    /// zero, and CompleteJump refills it with jumpCooldownTime or jumpCooldownTimeMoving.
    /// </summary>
    private float jumpCooldown = 0;
    // Time that the jump button has been held.
    private float  jumpHeldTime = 0;
    // Frames until idle land.
    private float jumpIdleLandFrames = 28;

    /// <summary>
    /// Set at takeoff and cleared only in CompleteJump. Within a jump, ascending and descending are
    /// never both true, because they are always switched together.
    /// </summary>
    private bool jumping = false;
    private bool jumpBeingHeld = false;
    private bool wallJumping = false;
    private bool jumpAscending = false;
    private bool jumpDescending = false;
    /// <summary>
    /// Keeps the early land trigger in the descent phase from firing more than once per jump.
    /// </summary>
    private bool jumpLanding = false;
    // Time to ground when jumping.
    private float jumpTimeToGround = 0f;
    // Jump speed adjusted for jump duration
    private float adjustedMaxJumpSpeed = 0f;
    // Time spent in the air not jumping.
    private float fallingTime = 0f;

    /// <summary>
    /// Set by UpdateFall for an off-ground period that is not a jump. It is cleared once
    /// fallLanding is set and the collider reports ground again.
    /// </summary>
    private bool falling;
    private bool fallLanding;
    private float groundDot = 0f;    

    public bool debugFastMove;

    private int jumpLoopHash;
    private int jumpLandHash;

    /// <summary>
    /// Each of these flags stays true from the start of a fall or jump until a land trigger has
    /// been fired. The safety blocks use them to force "Jump Land" if the animator is left in the
    /// jump loop.
    /// </summary>
    bool fallSafetyActive = false;
    bool jumpSafetyActive = false;
    /// <summary>
    /// Copy of the mask taken in Start, restored when the water event reports leaving water.
    /// </summary>
    LayerMask startLayerMask;

    public override void Start()
    {
        base.Start();
        // The jump loop hash includes the layer prefix because it is compared with the current
        // state's fullPathHash. The land hash is used as a parameter id in GetBool.
        jumpLoopHash = Animator.StringToHash("Base Layer.Jump Loop");
        jumpLandHash = Animator.StringToHash("Jump Land");

        startLayerMask = raycastLayerMask;
    }

    void OnEnable()
    {
        // Only subscribes when not on the globe. OnDisable checks the same flag to unsubscribe.
        if (onGlobe == false)
        {
            CustomEvents.PlayerWaterStateChange += CustomEvents_PlayerWaterStateChange;
        }        
    }

    void OnDisable()
    {
        if (onGlobe == false)
        {
            CustomEvents.PlayerWaterStateChange -= CustomEvents_PlayerWaterStateChange;
        }        
    }    

    void CustomEvents_PlayerWaterStateChange(bool inWater)
    {
        if (onGlobe)
        {
            return;
        }

        // In water the mask holds only the single bit for that layer index. Leaving water puts
        // back the mask saved in Start.
        if (inWater)
        {
            // Account for hitting rivers.
            raycastLayerMask = (1 << LayerMask.NameToLayer("EnvObjects"));
        }
        else
        {
            raycastLayerMask = startLayerMask;
        }
    }

    void Update()
    {
    }


    /// <summary>
    /// UpdateMove reads the jumping and falling flags that the two earlier calls have just updated
    /// in this same call. UpdateWater runs last, so a water-state change it fires affects the
    /// raycast mask from the next call on.
    /// </summary>
    protected override void UpdateMovement()
    {
        UpdateAnimation();
        
        UpdateFall();

        UpdateJump();

        UpdateGravity();

        UpdateMove();

        UpdateWater();
    }

    public override void StartHandling()
    {
        base.StartHandling();
        // Registers this object on the input stack both as the jump-state reporter and as the
        // d-pad filter. StopHandling removes both.
        inputStack.StartHandling(this as IJumpingStateUpdater);
        inputStack.StartHandling(this as IDpadFilter);
    }

    public override void StopHandling()
    {
        base.StopHandling();
        inputStack.StopHandling(this as IJumpingStateUpdater);
        inputStack.StopHandling(this as IDpadFilter);
    }

    void UpdateAnimation()
    {        
        // RunBlend follows the absolute movement input. Turning in place still counts as moving,
        // but at a fifth of the turn input, so a full turn input of 1 gives a blend of 0.2.
        if (IsMoving)
        {
            characterAnimator.SetBool("Moving", true);
            characterAnimator.SetFloat("RunBlend", Mathf.Abs(movementInputScale));
        }
        else if (IsTurning)
        {
            characterAnimator.SetBool("Moving", true);
            characterAnimator.SetFloat("RunBlend", Mathf.Abs(turnInputScale) * 0.2f);
        }
        else
        {
            characterAnimator.SetBool("Moving", false);
        }
    }

    /// <summary>
    /// Detects falls that are not jumps. Off-ground time grows by fixedDeltaTime each call. The
    /// Falling trigger fires once that time passes 0.275 s while the collider is more than
    /// fallHeight times localToWorldScale above ground; for example, 4.25 at scale 2 needs over 8.5
    /// units. After that, landing fires Jump Land once, and touching ground clears the fall.
    /// </summary>
    void UpdateFall()
    {
        // FALL SAFETY #1
        if (colliderOffGround && jumping == false)
        {
            fallingTime += Time.fixedDeltaTime;
            if (falling == false && 
                fallingTime > 0.275f && 
                colliderDistanceToGround > fallHeight * localToWorldScale)
            {
                characterAnimator.SetTrigger("Falling");
                falling = true;
                fallSafetyActive = true;
            }
        }
        else
        {
            fallingTime = 0f;
        }

        // fallLanding makes this branch run once per fall. The trigger is only set if the Jump
        // Land parameter is not already set, so a second trigger is not queued.
        if (falling && colliderLanding && fallLanding == false)
        {
            if (characterAnimator.GetBool(jumpLandHash) == false)
            {
                characterAnimator.SetTrigger("Jump Land");
            }
            fallLanding = true;
            fallSafetyActive = false;
        }

        if (fallLanding && colliderOffGround == false)
        {
            falling = false;
            fallLanding = false;
        }

        // FALL SAFETY!
        if (fallSafetyActive && falling == false && fallLanding == false)
        {
            // Runs when both fall flags are clear but the safety flag is still set. If layer 0 is
            // still in Jump Loop, the land trigger is forced and the safety flag is dropped.
            if (characterAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == jumpLoopHash)
            {
                if (characterAnimator.GetBool(jumpLandHash) == false)
                {
                    characterAnimator.SetTrigger("Jump Land");
                }
                fallSafetyActive = false;
                if (Debug.isDebugBuild)
                {
                    Debug.Log("FALL SAFETY!");
                }
                
            }
        }
    }

    /// <summary>
    /// Advances a jump through takeoff, a held-button boost during ascent, descent, an early land
    /// animation and completion. Three safety exits fire Jump Land and complete the jump when the
    /// flags and the animator disagree.
    /// </summary>
    void UpdateJump()
    {
                
        // jumpSafetyActive is set at takeoff, which comes later in this method. So on the next
        // call, if ascent has not begun and the collider still reports ground, the jump is ended
        // here.
        if (jumpSafetyActive && jumpAscending == false && jumpDescending == false &&
            jumping && colliderOffGround == false)
        {
            if (characterAnimator.GetBool(jumpLandHash) == false)
            {
                characterAnimator.SetTrigger("Jump Land");
            }            
            jumpSafetyActive = false;
            if (Debug.isDebugBuild)
            {
                Debug.Log("JUMP SAFETY #3!");
            }
            CompleteJump();
        }


        jumpCooldown -= Time.deltaTime;
        if (jumpCooldown < 0)
        {
            jumpCooldown = 0;
        }
        
        if (jumping == false && jumpInput && CanJump())
        {
            // Takeoff applies only the minimum force. The extra force up to maxJumpForce comes
            // from holding the button in the ascent block below. The starting speed cap is
            // minJumpSpeed scaled.
            float jumpForce = minJumpForce * localToWorldScale;
            adjustedMaxJumpSpeed = minJumpSpeed * localToWorldScale;

            body.AddForce(characterUpdateContext.CharacterUpVector * jumpForce, ForceMode.Acceleration);
            characterAnimator.SetTrigger("Jump");
            jumpSafetyActive = true;

            jumping = true;

            CustomEvents.FireJumpBegin(this.gameObject, null);

            jumpHeldTime = 0;
            jumpBeingHeld = true;

            // Records whether the takeoff faced a wall; the flag is cleared when descent begins.
            wallJumping = facingWall;

            jumpAscending = false;
            jumpDescending = false;

            // The takeoff sound is skipped in water.
            if (characterUpdateContext.WaterParameters.inWater == false)
            {
                jumpAudioSource.clip = sfxJumpUp;
                jumpAudioSource.Play();
            }
        }

        // Releasing the button stops any further bonus force for the rest of this jump.
        if (jumping && jumpInputReleased)
        {
            jumpBeingHeld = false;
        }

        // Ascent begins on the first call after takeoff where the collider is off the ground.
        if (jumping && jumpAscending == false && jumpDescending == false && colliderOffGround)
        {
            jumpAscending = true;
        }

        // Each call while the button is held and jumpHeldTime is at most jumpHoldTime adds the
        // fraction fixedDeltaTime/jumpHoldTime of (maxJumpForce - minJumpForce). With 0.02 s steps
        // and the defaults, that is 0.16 × 280 = 44.8 per call for about seven calls. The vertical
        // speed cap meanwhile lerps from 10 toward 23 by the held fraction; after 0.0625 s it is
        // 16.5, before scaling.
        if (jumpAscending && jumpBeingHeld && jumpHeldTime <= jumpHoldTime)
        {
            jumpHeldTime += Time.fixedDeltaTime;

            Mathf.Clamp(jumpHeldTime, 0, jumpHoldTime);

            var jumpRemainingPercent = Time.fixedDeltaTime / jumpHoldTime;
            var bonusJumpForceRemaining = jumpRemainingPercent * Mathf.Abs(maxJumpForce - minJumpForce);
            bonusJumpForceRemaining *= localToWorldScale;
            // Lerp percentage from min jump speed to max jump speed.
            var jumpSpeedPercent = Mathf.Clamp01(jumpHeldTime / jumpHoldTime);
            adjustedMaxJumpSpeed = Mathf.Lerp(minJumpSpeed, maxJumpSpeed, jumpSpeedPercent);
            adjustedMaxJumpSpeed *= localToWorldScale;

            body.AddForce(characterUpdateContext.CharacterUpVector * bonusJumpForceRemaining, ForceMode.Acceleration);
        }

        if (jumpAscending)
        {
            // Descent starts when local vertical velocity turns negative or ground is touched
            // again.
            if (localVelocity.y < 0 || colliderOffGround == false)
            {
                wallJumping = false;
                jumpDescending = true;
                jumpAscending = false;
            }
        }

        if (jumpDescending)
        {
            // The idle land window is 28 fixed steps, which is 0.56 s at 0.02 s steps. Time to
            // ground is estimated as distance divided by vertical speed, so 5 units at -10 gives
            // 0.5 s and fires the land trigger once. A zero vertical speed gives an infinite or
            // NaN time, which never passes the test.
            var idleLandTime = jumpIdleLandFrames * Time.fixedDeltaTime;
            jumpTimeToGround = Mathf.Abs(colliderDistanceToGround / localVelocity.y);
            if (jumpTimeToGround < idleLandTime && jumpLanding == false)
            {
                if (characterAnimator.GetBool(jumpLandHash) == false)
                {
                    characterAnimator.SetTrigger("Jump Land");
                }
                jumpSafetyActive = false;
                jumpLanding = true;
            }
        }

        // This is the normal end of a jump: descending and grounded. If the animator is still in
        // Jump Loop at that point, the land trigger is forced before CompleteJump runs.
        if (IsJumpComplete())
        {
            if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Jump Loop"))
            {
                if (characterAnimator.GetBool(jumpLandHash) == false)
                {
                    characterAnimator.SetTrigger("Jump Land");
                }
                jumpSafetyActive = false;
                if (Debug.isDebugBuild)
                {       
                    Debug.Log("JUMP SAFETY #1!");
                }
            }

            CompleteJump();
        }

        // JUMP SAFETY - in case things get out of sync somehow.
        if (jumpSafetyActive && jumpAscending == false && jumpDescending == false)
        {
            // Runs when the jump is marked active but is neither ascending nor descending, with
            // the animator sitting in Jump Loop. The jump is finished here so the flags and the
            // animation match again.
            if (characterAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == jumpLoopHash)
            {
                if (characterAnimator.GetBool(jumpLandHash) == false)
                {
                    characterAnimator.SetTrigger("Jump Land");
                }
                
                jumpSafetyActive = false;
                if (Debug.isDebugBuild)
                {
                    Debug.Log("JUMP SAFETY #2!");
                }
                CompleteJump();
            }
        }
        
    }

    /// <summary>
    /// Clears every jump phase flag and fires the jump end event. It sets a longer cooldown if the
    /// character is moving (0.5 s instead of 0.25 s by default) and plays the land sound unless in
    /// water.
    /// </summary>
    void CompleteJump()
    {
        jumping = false;

        CustomEvents.FireJumpEnd(this.gameObject, null);

        wallJumping = false;        
        jumpAscending = false;        
        jumpDescending = false;
        jumpLanding = false;
        jumpBeingHeld = false;

        if (IsMoving)
        {
            jumpCooldown = jumpCooldownTimeMoving;
        }
        else
        {
            jumpCooldown = jumpCooldownTime;
        }

        if (characterUpdateContext.WaterParameters.inWater == false)
        {
            jumpAudioSource.clip = sfxJumpLand;
            jumpAudioSource.Play();
        }
    }

    /// <summary>
    /// Only used on the globe. It turns off built-in gravity on every call and pulls toward
    /// globeCenter with an acceleration of globeGravityForce times localToWorldScale. Off the
    /// globe, it returns without touching useGravity.
    /// </summary>
    void UpdateGravity()
    {
        if (onGlobe == false)
        {
            return;
        }

        body.useGravity = false;
        Vector3 dirToGlobeCenter = (globeCenter.position - body.transform.position).normalized;

        body.AddForce(dirToGlobeCenter * globeGravityForce * localToWorldScale, ForceMode.Acceleration);
    }

    /// <summary>
    /// Builds a movement force and applies it. It then rewrites the velocity in local space:
    /// overall speed is capped at maxMoveSpeed × |input| × scale, and vertical speed is clamped by
    /// the air rules below before conversion back to world space.
    /// </summary>
    void UpdateMove()
    {   
        var moveDir = forwardDir;
        moveForce = Vector3.zero;

        if (CanMove())
        {            
            if (onGlobe)
            {
                // In globe mode, movement is tied to where camera was originally facing,
                // rotation around globe will change direction of movement however.
                moveDir = Vector3.ProjectOnPlane(targetTransform.forward, groundNormal);
            }

            if (Debug.isDebugBuild)
            {
                Debug.DrawRay(body.transform.position, moveDir * 3f, Color.green);

                if (facingSteep)
                {
                    Debug.DrawRay(gameObject.transform.position, forwardDirFar * 3f, Color.cyan);
                }
            }

            float useMoveForce = maxMoveForce;

            // While jumping, direction locks to the target's forward. The force is
            // maxMoveForceJumping with any nonzero input and zero otherwise. A steep slope
            // overrides the direction in both cases.
            if (jumping)
            {
                // When jumping, movedir is locked to where you were facing.                
                moveDir = targetTransform.forward.normalized;
                // When jumping, movement force is significantly reduced (not cancelled).
                if (Mathf.Abs(movementInputScale) > 0)
                {                    
                    useMoveForce = maxMoveForceJumping;                                        
                }
                else
                {
                    useMoveForce = 0;
                }
            }
            if (facingSteep)
            {
                moveDir = forwardDirFar;
            }

            useMoveForce *= localToWorldScale;

            moveForce += moveDir * movementInputScale * useMoveForce;

            // Crossing the wall normal with up gives a direction along the wall, and its sign is
            // flipped to agree with the move direction. A downward ray cast from one unit above
            // the body recomputes that direction against the hit ground normal. The offset is then
            // added and the result scaled by maxWallSlideForce and input. On the ground, the
            // normal move force is discarded so only the slide force pushes.
            if (facingWall)
            {
                if (IsMoving && movementInputScale > movementInputThreshold)
                {
                    var up = body.transform.up;

                    var wallSlideForce = Vector3.Cross(wallNormal, up);

                    var dot = Vector3.Dot(moveDir, wallSlideForce);
                    var dotSign = Mathf.Sign(dot);

                    wallSlideForce *= dotSign;

                    Ray downRaycast = new Ray(body.transform.position + wallSlideForce * 0f + body.transform.up * 1f, -Vector3.up);
                    RaycastHit downRaycastHit;
                    if (Physics.Raycast(downRaycast, out downRaycastHit, 1000f, (int)raycastLayerMask))
                    {
                        var forceGroundPlane = downRaycastHit.normal;

                        wallSlideForce = Vector3.ProjectOnPlane(wallSlideForce, forceGroundPlane);
                        wallSlideForce = Vector3.Cross(wallNormal, forceGroundPlane) * dotSign;
                    }

                    wallSlideForce += wallSlideForceOffset;

                    var wallMoveForce = wallSlideForce * maxWallSlideForce * movementInputScale;

                    if (colliderOffGround == false)
                    {          
                        moveForce = Vector3.zero;
                    }

                    moveForce += wallMoveForce;                    
                }
            }            
        }

        body.AddForce(moveForce, ForceMode.Acceleration);

        // moveSpeed starts at maxMoveSpeed × |input| × scale. While jumping without move input it
        // becomes the current speed instead, so airborne momentum is kept rather than clamped to
        // zero. The cap compares squared magnitudes and scales the whole vector, vertical
        // included, before y is replaced below.
        adjustedVelocity = localVelocity;
        moveSpeed = maxMoveSpeed * Mathf.Abs(movementInputScale);
        moveSpeed *= localToWorldScale;

        if (debugFastMove)
        {
            moveSpeed *= 32;
        }
        
        if (jumping && IsMoving == false)
        {
            moveSpeed = adjustedVelocity.magnitude;
        }
        
        if (adjustedVelocity.sqrMagnitude > moveSpeed * moveSpeed)
        {
            adjustedVelocity = localVelocity.normalized * moveSpeed;
        }
        
        var ys = localVelocity.y;

        // In the air, upward speed is zeroed unless jumping. A jump's upward speed is capped at
        // adjustedMaxJumpSpeed, and any downward speed is capped at maxFallSpeed × scale. On the
        // ground, y comes from the speed-capped vector.
        if (colliderOffGround)
        {

            if (jumping == false)
            {
                // Cancel upward velocity while in the air - fix floatiness.
                if (ys > 0f)
                {
                    ys = 0f;
                }
            }
            else
            {
                // Jump cannot be modified on the way down.
                if (ys > adjustedMaxJumpSpeed)
                {
                    ys = adjustedMaxJumpSpeed;
                }                
            }

            var fallSpeed = maxFallSpeed * localToWorldScale;
            if (ys < -fallSpeed)
            {
                ys = -fallSpeed;
            }
        }
        else
        {                        
            ys = adjustedVelocity.y;
        }        
        
        adjustedVelocity.y = ys;

        localVelocity = adjustedVelocity;
        
        // TransformVector applies the transform's rotation and scale to the local velocity.
        body.velocity = body.transform.TransformVector(localVelocity);
    }

    /// <summary>
    /// Full land or ice (over 0.99) forces the character out of water. Otherwise, with a water
    /// weight over 0.5, the depth ratio is normalised by waterDepthMaxOut to 0 to 1. The character
    /// enters water above landThresholdLeave and leaves below landThresholdEnter, so values between
    /// the two keep the current state. Each change fires the water event.
    /// </summary>
    void UpdateWater()
    {
        var waterParams = characterUpdateContext.WaterParameters;

        // Land states
        if (characterUpdateContext.CharacterAreaSurfaceType.Land > 0.99f ||
            characterUpdateContext.CharacterAreaSurfaceType.Ice > 0.99f)
        {
            if (waterParams.inWater)
            {
                waterParams.inWater = false;
                characterAnimator.SetBool("InWater", false);

                CustomEvents.FirePlayerWaterStateChange(waterParams.inWater);
            }

            return;
        }

        // Water states
        if (characterUpdateContext.CharacterAreaSurfaceType.Water > 0.5f)
        {
            var waterValue = characterUpdateContext.CharacterAreaSurfaceType.WaterDepthRatio;
            waterValue = Mathf.Clamp(waterValue, 0f, waterParams.waterDepthMaxOut) / waterParams.waterDepthMaxOut;

            // When fully deep and moving, the value bobs between 1 - 2h and 1, where h is
            // waterBobHeightPercent. For example, h = 0.1 gives 0.8 to 1.0.
            if (waterValue > 0.99 && Mathf.Abs(characterUpdateContext.TargetMoveVelocity.velocity) > 0.00001f)
            {
                var sinMod = Mathf.Sin(Time.time * waterParams.waterBobSpeed) * waterParams.waterBobHeightPercent;
                waterValue = waterValue + sinMod - waterParams.waterBobHeightPercent;
            }

            if (waterParams.inWater)
            {
                if (waterValue < waterParams.landThresholdEnter)
                {
                    waterParams.inWater = false;
                    characterAnimator.SetBool("InWater", false);
                    CustomEvents.FirePlayerWaterStateChange(waterParams.inWater);
                }
            }
            else
            {                
                if (waterValue > waterParams.landThresholdLeave)
                {
                    waterParams.inWater = true;
                    characterAnimator.SetBool("InWater", true);
                    CustomEvents.FirePlayerWaterStateChange(waterParams.inWater);
                }
            }

            characterAnimator.SetFloat("SwimBlend", waterValue);            
        }
    }

    /// <summary>
    /// On the globe it returns a zero vector instead of the base result.
    /// </summary>
    public override Vector3 UpdateCameraMinHeight(ICharacterUpdateContext context)
    {
        if (onGlobe)
        {
            // Staying in center when on globe.
            return Vector3.zero;
        }

        return base.UpdateCameraMinHeight(context);
    }

    bool CanJump()
    {
        // Requires the cooldown to have run out, no jump in progress, ground contact and no active
        // fall.
        return (jumpCooldown <= 0 && jumping == false && colliderOffGround == false && falling == false);
    }

    /// <summary>
    /// Returns false only when moving into a wall while jumping or falling. UpdateMove still clamps
    /// velocity in that case but adds no force.
    /// </summary>
    bool CanMove()
    {
        if (IsMoving)
        {
	        if (jumping || falling)
	        {
	            if (facingWall)
	            {
	                return false;
	            }
	        }
        }

        return true;
    }

    bool IsJumpComplete()
    {
        return (jumping && jumpDescending && colliderOffGround == false);
    }

    protected override void UpdateConstraints()
    {
        base.UpdateConstraints();
        // Rotation is always frozen. When idle off the globe, X and Z position are frozen too, so
        // the body does not slide. Using |= keeps whatever constraints the base call set.
        body.constraints |= (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ);

        if (IsMoving == false && onGlobe == false)
        {
            body.constraints |= (RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
        }
    }

    #region IJumpingStateUpdater Members

    public void SetInputStack(IInputStack inputStack)
    {
        
    }

    public bool UpdateJumpingState(ICharacterUpdateContext context)
    {
        // Tells the input stack whether a jump is in progress.
        return jumping;
    }

    #endregion

    public bool IsJumping
    {
        get { return jumping; }
    }
    #region IInputController Members

    public override void UpdateInputState(IInputStateContext context)
    {
        base.UpdateInputState(context);

        context.InputState.BackgroundDrag.Enabled = true;
    }

    #endregion

    public bool falloffOn = true;
    public AnimationCurve xFalloff = new AnimationCurve();
    public AnimationCurve yFalloff = new AnimationCurve();

    public bool deadZoneRemap = true;
    public float xDeadZone = 0.1f;
    public float yDeadZone = 0.1f;

    public bool postPowerRampsOn = true;
    public AnimationCurve xPostPowerRamp = new AnimationCurve();
    public AnimationCurve yPostPowerRamp = new AnimationCurve();

    /// <summary>
    /// Maps |v| linearly from [inMin, inMax] to [outMin, outMax], then restores the sign. For
    /// example, v = -0.55 with an input range of 0.1 to 1 and an output of 0 to 1 gives -0.5.
    /// Mathf.Sign returns 1 for zero.
    /// </summary>
    float Remap(float v, float inMin, float inMax, float outMin, float outMax, bool clampInput)
    {
        // Handle negatives
        var sign = Mathf.Sign(v);
        v = Mathf.Abs(v);

        var inputDistance = inMax - inMin;
        var outputDistance = outMax - outMin;

        var inputPercent = (v - inMin) / inputDistance;        
        if (clampInput)
        {
            inputPercent = Mathf.Clamp01 (inputPercent);
        }

        var outputValue = inputPercent * outputDistance + outMin;

        // Reset negative
        return outputValue * sign;
    }

    /// <summary>
    /// Works on absolute values clamped to 0 to 1. Input with both axes under 0.0001 returns zero.
    /// The dead zone remap maps 0.55 to 0.5 with a 0.1 zone, and anything inside the zone maps to
    /// 0. For falloff, the stick angle from the x axis gives yAxisPercent = 1 - angle/90, which is
    /// 1 along x and 0 along y. The ramps then apply, and the result is clamped again with signs
    /// restored.
    /// </summary>
    Vector2 TransformInput(Vector2 input)
    {
        var xSign = Mathf.Sign(input.x);
        var ySign = Mathf.Sign(input.y);

        Vector2 output;
        output.x = Mathf.Clamp01(Mathf.Abs(input.x));
        output.y = Mathf.Clamp01(Mathf.Abs(input.y));

        if (output.x < 0.0001f && output.y < 0.0001f)
        {
            return Vector2.zero;
        }
        
        // Step 1, remap between deadzones
        if (deadZoneRemap)
        {
            output.x = Remap(output.x, xDeadZone, 1f, 0f, 1f, true);
            output.y = Remap(output.y, yDeadZone, 1f, 0f, 1f, true);
        }
        
        // Step 2, edges get more power on one axis.
        if (falloffOn)
        {
            var angle = (Mathf.Atan2(output.y, output.x) * Mathf.Rad2Deg);
            var yAxisPercent = Mathf.Clamp01(1f - angle / 90f);
            var yPower = yFalloff.Evaluate(yAxisPercent);

            var xPower = xFalloff.Evaluate(output.x);

            output.x = output.x * xPower;
            output.y = output.y * yPower;
        }

        // Step 3, can add a specific post power ramp.
        if (postPowerRampsOn)
        {
            output.x = xPostPowerRamp.Evaluate(output.x);            
            output.y = yPostPowerRamp.Evaluate(output.y);
        }

        // Step 4 restore the signs.
        output.x = Mathf.Clamp(output.x, 0f, 1f) * xSign;
        output.y = Mathf.Clamp(output.y, 0f, 1f) * ySign;
        return output;
    }

    /// <summary>
    /// The d-pad filter entry point used while this handler is registered.
    /// </summary>
    public Vector2 UpdateDpadInput(Vector2 input)
    {
        return TransformInput(input);
    }
}
