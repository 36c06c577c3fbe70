using UnityEngine;
using System.Collections;

public class SledHandler : MonoBehaviour, ITriggerReceiver, IActionButtonHandler,
                         ICharacterHeightUpdater, ICameraOffsetUpdater,
                         IInputStateUpdater, ICameraFOVUpdater, ICharacterHeightOffsetBlendUpdater,
                         ITargetPositionUpdater, ITargetOrientationUpdater, ICharacterRollPitchYaw {

  public Animator sledAnimator;
  public GameObject player;
  public Animator playerAnimator;
  public IInputStack inputStack;
  /// <summary>
  /// Cached in Start; SledRideCoroutine receives this same object as its parameter.
  /// </summary>
  private ICharacterUpdateContext context;
  public float rotationSlerpFactor = 2.0f;
  public float diskRotationSlerpFactor = 5.0f;
  public bool controlsAvailable = false;
  public bool jumping = false;
  public bool sledding = false;
  public bool dropping = false;
  public float characterHeightLift = 0.2f;
  public float fovChange = -15.0f;
  /// <summary>
  /// FOV offset animated by AnimateFOV from 0 to fovChange at ride start and back at the drop,
  /// returned by CameraFOVUpdater.
  /// </summary>
  private float cameraFOVDiff = 0.0f;
  public float localScaleGravityMag = 1.0f;
  public float coeffcientOfFriction = 0.1f;
  public float localScaleAirResistanceMag = 0.1f;
  public float localScaleMass = 1.0f;
  /// <summary>
  /// World-space sled velocity: seeded at slide start, integrated in SlideAlongGround, reduced by
  /// drag in the slide loop, and read by the audio coroutine for pitch and volume.
  /// </summary>
  public Vector3 velocity = Vector3.zero;
  public float velocityDragPerSec = 1.0f;
  public float startingWorldVelocity = 1.0f;
  /// <summary>
  /// Only refreshed while touchingGround, so in the air the character keeps tilting toward the last
  /// ground it touched.
  /// </summary>
  public Vector3 lastSurfaceNormal = Vector3.up;
  /// <summary>
  /// 1 replaces the velocity with its projection onto a surface hit during a slide step; 0 leaves
  /// it unchanged.
  /// </summary>
  public float velocityReprojectionBlendFactor = 1.0f;
  public float reprojectionMin = 1.0f;
  public float reprojectionBlendSpan = 5.0f;
  public float stopVelocityThreshold = 0.5f;
  /// <summary>
  /// Per-frame movement and rotation deltas produced by the coroutine and returned unchanged by
  /// UpdateTargetPosition and UpdateTargetOrientation.
  /// </summary>
  private Vector3 worldSpaceDelta = Vector3.zero;
  private Quaternion rotationDiff = Quaternion.identity;
  public AudioSource loopAudioSource;
  public AudioSource eventAudioSource;
  public AudioClip sfxSnowDiscGroundLoop;
  public AudioClip sfxSnowDiscAirLoop;
  public AudioClip sfxSnowDiscDrop;
  public AudioClip sfxSnowDiscGrab;
  public AudioClip sfxSnowDiscLand;
  public AudioClip sfxSnowDiscJump;
  private Ray rayToGround;
  /// <summary>
  /// Set every frame in Update and read by the audio coroutine to switch between ground and air
  /// loops.
  /// </summary>
  private bool inAir = false;
  public float heightFactor;
  public float vMag;
  /// <summary>
  /// Written by ComputeForce; SledRideCoroutine only updates targetRotation while it is true.
  /// </summary>
  public bool touchingGround;
  /// <summary>
  /// Kept across frames, so while airborne the slerp keeps heading toward the last grounded
  /// orientation.
  /// </summary>
  private Quaternion targetRotation;
  public float lookAroundMaxAngle = 30.0f;
  public float lookAroundLerpFactor = 4.0f;
  /// <summary>
  /// Smoothed camera look offsets in degrees, eased toward the D-pad targets in
  /// CameraOffsetUpdater.
  /// </summary>
  private float currentLookUpDown = 0.0f;
  private float currentLookLeftRight = 0.0f;

  // Use this for initialization
  void Start () {
    // Falls back to an Animator on this same object when none is assigned.
    if( sledAnimator == null ) { sledAnimator = GetComponent<Animator>(); }
    inputStack = GlobalInterfaces.Instance.InputStack;
    context = GlobalInterfaces.Instance.CharacterUpdateContext;

    // The loop source starts on the ground clip; the audio coroutine tells ground and air apart by
    // comparing this clip.
    loopAudioSource.clip = sfxSnowDiscGroundLoop;
    loopAudioSource.loop = true;
    eventAudioSource.loop = false;
  }

  /// <summary>
  /// Casts 10 units straight down each frame; inAir is true only when ground is hit more than 0.25
  /// away. If nothing is hit, raycastRange stays 0, so inAir is false.
  /// </summary>
  void Update() {
    rayToGround = new Ray(transform.position, -Vector3.up);

    RaycastHit hit = new RaycastHit();
    float hitDistance = 10.0f;
    float rayLength = hitDistance;

    Color c = Color.cyan;
    float raycastRange = 0;

    if( Physics.Raycast( rayToGround, out hit, hitDistance ) ) {
      raycastRange = hit.distance;
      rayLength = raycastRange;
      c = Color.red;
    }
    if( raycastRange > 0.25f ) {
      inAir = true;
    } else {
      inAir = false;
    }
    // Debug ray is red and cut at the hit when ground is found, cyan at full 10-unit length
    // otherwise.
    Debug.DrawRay( rayToGround.origin, rayToGround.direction * rayLength, c );
  }

  /// <summary>
  /// Subscriptions are paired with OnDisable, so events reach this handler only while it is
  /// enabled.
  /// </summary>
  void OnEnable() {
    CustomEvents.SledMoveStart += CustomEvents_SledMoveStart;
    CustomEvents.SledMoveStop += CustomEvents_SledMoveStop;
    CustomEvents.SledStopDone += CustomEvents_SledStopDone;
  }

  void OnDisable() {
    CustomEvents.SledMoveStart -= CustomEvents_SledMoveStart;
    CustomEvents.SledMoveStop -= CustomEvents_SledMoveStop;
    CustomEvents.SledStopDone -= CustomEvents_SledStopDone;
  }

  /// <summary>
  /// The jump phase of SledRideCoroutine loops until this event clears jumping.
  /// </summary>
  private void CustomEvents_SledMoveStart( GameObject player ) {
    jumping = false;
  }

  private void CustomEvents_SledMoveStop( GameObject player ) {
    controlsAvailable = false;
  }

  /// <summary>
  /// End of the ride: hides the sled animator's object and removes all nine input stack
  /// registrations.
  /// </summary>
  private void CustomEvents_SledStopDone( GameObject player ) {
    sledAnimator.gameObject.SetActive( false );
    this.StopHandling();
  }

  /// <summary>
  /// Registers this object once per interface; StopHandling removes the same nine in the same
  /// order.
  /// </summary>
  public void StartHandling() {
    inputStack.StartHandling( this as IInputStateUpdater );
    inputStack.StartHandling( this as IActionButtonHandler );
    inputStack.StartHandling( this as ITargetPositionUpdater );
    inputStack.StartHandling( this as ITargetOrientationUpdater );
    inputStack.StartHandling( this as ICharacterRollPitchYaw );
    inputStack.StartHandling( this as ICharacterHeightUpdater );
    inputStack.StartHandling( this as ICharacterHeightOffsetBlendUpdater );
    inputStack.StartHandling( this as ICameraOffsetUpdater );
    inputStack.StartHandling( this as ICameraFOVUpdater );
  }

  public void StopHandling() {
    inputStack.StopHandling( this as IInputStateUpdater );
    inputStack.StopHandling( this as IActionButtonHandler );
    inputStack.StopHandling( this as ITargetPositionUpdater );
    inputStack.StopHandling( this as ITargetOrientationUpdater );
    inputStack.StopHandling( this as ICharacterRollPitchYaw );
    inputStack.StopHandling( this as ICharacterHeightUpdater );
    inputStack.StopHandling( this as ICharacterHeightOffsetBlendUpdater );
    inputStack.StopHandling( this as ICameraOffsetUpdater );
    inputStack.StopHandling( this as ICameraFOVUpdater );
  }

  /// <summary>
  /// Start runs again before StartHandling so inputStack and context are fetched and the audio
  /// sources reset before they are used.
  /// </summary>
  public void ReceiveTrigger( ITriggerContext triggerContext ) {
    // Reactivate the object in case we were retriggered
    this.gameObject.SetActive( true );

    // Make sure things settled in
    Start();

    StartHandling();

    player = triggerContext.Player;
    playerAnimator = player.GetComponent<Animator>();
    playerAnimator.SetTrigger( "Sled Grab" );

    sledAnimator.SetTrigger( "Grab" );

    // Set before the coroutine starts so the audio coroutine, started a frame later, waits through
    // the grab.
    jumping = true;
    controlsAvailable = false;
    // Passes the cached context field, not the trigger context.
    StartCoroutine( SledRideCoroutine( context ) );
  }

  /// <summary>
  /// D-pad and action button are enabled only during the slide phase; the back button stays
  /// disabled for the whole ride.
  /// </summary>
  public void UpdateInputState( IInputStateContext context ) {
    context.InputState.DPadInput.Enabled = sledding;
    context.InputState.ActionButtonInput.Enabled = sledding;
    context.InputState.BackButtonInput.Enabled = false;
  }

  /// <summary>
  /// Casts up to 1000 units along down and treats the sled as grounded when within 0.01 of the hit.
  /// On ground, normalForce cancels the weight's component along the surface normal,
  /// perpNormalForce is what remains along the slope, and friction shortens it by mu times
  /// |normalForce|. Example: weight 10 on a 30 degree slope with mu 0.1 gives a normal part of
  /// 8.66, a slope part of 5, friction 0.866 and a net force of about 4.13 downhill. On flat ground
  /// the slope part is zero, so the net force is zero.
  /// </summary>
  public Vector3 ComputeForce( Vector3 curPos, Vector3 down, float worldGravityMag, float coefficientOfFriction, float worldAirResistanceMag, float worldMass ) {
    var raycastHit = Utils.RaycastWorld( curPos, down, 1000.0f );

    if( raycastHit != null ) {

      touchingGround = (curPos - raycastHit.Value.point).magnitude < 0.01f;

      if( touchingGround ) {
        lastSurfaceNormal = raycastHit.Value.normal.normalized;
      }

      var weightForce = down * worldGravityMag * worldMass;
      Vector3 netForce = Vector3.zero;
      float debugDrawScaleFactor = 10.0f;

      if( touchingGround ) {
        var normalForce = -Vector3.Project( weightForce, raycastHit.Value.normal.normalized );
        var perpNormalForce = weightForce + normalForce;

        var frictionalForce = normalForce.magnitude * coefficientOfFriction;

        netForce = (perpNormalForce - (perpNormalForce.normalized * frictionalForce));

        if( Debug.isDebugBuild ) {
          Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + normalForce * debugDrawScaleFactor, Color.green );
          Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + raycastHit.Value.normal.normalized * debugDrawScaleFactor, Color.white );
          Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + perpNormalForce * debugDrawScaleFactor, Color.red );
        }

      } else {
        // In the air, drag is linear in speed and opposes velocity.
        var airResistanceForce = worldAirResistanceMag * -velocity;
        netForce = weightForce + airResistanceForce;

        if( Debug.isDebugBuild ) {
          Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + airResistanceForce * debugDrawScaleFactor, Color.red );
        }
      }

      if( Debug.isDebugBuild ) {
        Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + weightForce * debugDrawScaleFactor, Color.yellow );
        Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + netForce * debugDrawScaleFactor, Color.blue );
      }

      return netForce;
    } else {
      // With no surface within 1000 units the sled feels no force, and velocity is left unchanged.
      if( Debug.isDebugBuild ) {
        Debug.LogWarning( "Raycast hit failed for SledHandler::ComputeForce(), returning zero force" );
      }

      return Vector3.zero;
    }
  }


  /// <summary>
  /// One explicit Euler step: velocity is updated first, then the position. If the end point is
  /// still above ground it is returned directly. Otherwise a ray along the velocity finds the first
  /// obstacle, that part of the time slice is consumed, velocity is reprojected onto the hit
  /// surface, and the step recurses from the hit point with the remaining time. With the default of
  /// 5, at most 6 calls are made.
  /// </summary>
  public Vector3 SlideAlongGround( Vector3 curPos, Vector3 down, float timeSliceLeft, float worldGravityMag, float coefficientOfFriction, float worldAirResistanceMag, float worldMass, int maxIterations = 5 ) {

    var newForce = ComputeForce( curPos, down, worldGravityMag, coefficientOfFriction, worldAirResistanceMag, worldMass );
    var newAccel = newForce / worldMass;

    // F = ma == a = F / m
    velocity += newAccel * timeSliceLeft;

    // displacment to integrate at this acceleration
    Vector3 displacement = velocity * timeSliceLeft;

    // final position if we move this far without hitting anything on the way
    Vector3 newWorldPosition = curPos + displacement;

    // if final position is still above ground, return it now
    if( Utils.IsAboveGround( newWorldPosition, down, 10000.0f ) ) {
      return newWorldPosition;
    } else {

      const float overcastDistance = 0.00001f;
      var forward = velocity.normalized;

      // Lifts the ray origin a tiny distance up so a start point lying on the surface is less
      // likely to count as the hit.
      var forwardTestPoint = curPos + (Vector3.up * overcastDistance);
      var fullPathCheck = Utils.RaycastWorld( forwardTestPoint, forward, 0.0f, displacement.magnitude );

      if( fullPathCheck != null ) {

        var hitPoint = fullPathCheck.Value.point;

        // hit something crash into it
        var distanceTraveled = hitPoint - curPos;
        // Time spent reaching the hit. Example: displacement 2, hit 0.5 away, slice 0.02 gives
        // 0.005 elapsed and 0.015 left.
        var proportionalTimeElapsed = ( distanceTraveled.magnitude / displacement.magnitude) * timeSliceLeft;
        timeSliceLeft -= proportionalTimeElapsed;

        var newHeading = Vector3.ProjectOnPlane( velocity, fullPathCheck.Value.normal.normalized );

        velocity = Vector3.Lerp( velocity, newHeading, velocityReprojectionBlendFactor );

        // When the iterations run out, or the forward ray misses, control falls through to
        // snapping the end point down onto the ground.
        if( maxIterations >= 1 ) {
          return SlideAlongGround( fullPathCheck.Value.point, down, timeSliceLeft, worldGravityMag, coefficientOfFriction, worldAirResistanceMag, worldMass, maxIterations - 1 );
        }

      }

      const float iterationDownDistance = 1000.0f;
      var downCheck = Utils.RaycastWorld( newWorldPosition, down, iterationDownDistance );
      if( downCheck != null ) {
        return downCheck.Value.point;
      } else {

        // stuff hit up above and didn't hit anything towards the ground

        // there is something really wrong if this line is reached.

        Debug.LogWarning( "Slide raycast adjust down cast failed to hit" );

        return newWorldPosition;
      }
    }
  }

  /// <summary>
  /// Waits one frame, then eases quartically from start to end over duration seconds. Because
  /// factor is clamped, the last value written is exactly end.
  /// </summary>
  public IEnumerator AnimateFOV( float start, float end, float duration ) {
    float startTime = Time.time;

    yield return null;
    do {
      float factor = Mathf.Clamp01((Time.time - startTime) / duration);
      var easedFactor = Easing.EaseInOut( factor, EasingType.Quartic );

      cameraFOVDiff = Mathf.Lerp( start, end, easedFactor );
      if( factor == 1.0f ) {
        break;
      } else {
        yield return null;
      }
    } while( true );
  }

  /// <summary>
  /// Plays the grab sound, waits out the jump phase, runs ground/air loops while sledding, then
  /// plays the drop sound once sledding ends.
  /// </summary>
  public IEnumerator SledRideAudioCoroutine() {
    // Grab
    eventAudioSource.clip = sfxSnowDiscGrab;
    eventAudioSource.pitch = 1.0f;
    eventAudioSource.volume = 1.0f;
    eventAudioSource.Play();

    // Wait for grab wind up
    while( jumping ) {
      yield return null;
    }

    // Start in Ground mode
    loopAudioSource.clip = sfxSnowDiscGroundLoop;
    loopAudioSource.Play();

    yield return null;

    while( sledding ) {

      var sledSpeed = velocity.magnitude;
      // Speed maps to pitch 0.5 to 1. Example: speed 2 gives factor 0.2, pitchMod 0.8 clamped to
      // 0.5, so pitch is 0.5. Speed 8 gives pitch 0.8, and speed 10 or more gives 1.
      var speedFactor = Mathf.Clamp01( sledSpeed / 10 );

      var pitchMod = 1.0f - speedFactor;
      pitchMod = 1.0f - Mathf.Clamp( pitchMod, 0, 0.5f );
      loopAudioSource.pitch = pitchMod;

      // When the character enters the air, change the sled sound based on speed
      if( inAir && loopAudioSource.clip == sfxSnowDiscGroundLoop ) {
        loopAudioSource.Stop();
        loopAudioSource.clip = sfxSnowDiscAirLoop;
        loopAudioSource.Play();

        // Jump sound plays only above speed 5. Example: at speed 7.5 the volume is 0.45 and the
        // pitch 0.7.
        if( sledSpeed > 5.0f ) {
          eventAudioSource.volume = speedFactor * 0.6f;
          eventAudioSource.pitch = 1.0f - (speedFactor * 0.4f);
          
          eventAudioSource.clip = sfxSnowDiscJump;
          eventAudioSource.Play();
        }
      }

      // When the character returns from the air
      if( !inAir && loopAudioSource.clip == sfxSnowDiscAirLoop ) {
        loopAudioSource.Stop();
        loopAudioSource.clip = sfxSnowDiscGroundLoop;
        loopAudioSource.Play();

        eventAudioSource.volume = speedFactor;
        eventAudioSource.clip = sfxSnowDiscLand;
        eventAudioSource.Play();
      }
      
      yield return null;
    }

    // Quit out with the flourish
    loopAudioSource.Stop();
    eventAudioSource.clip = sfxSnowDiscDrop;
    eventAudioSource.volume = 1.0f;
    eventAudioSource.pitch = 1.0f;
    eventAudioSource.Play();

    yield return null;
  }

  /// <summary>
  /// Resets the ride state, then runs three phases: jump until SledMoveStart clears jumping, slide
  /// until the action button is pressed or the speed falls below stopVelocityThreshold, and drop
  /// until heightFactor reaches 0.
  /// </summary>
  public IEnumerator SledRideCoroutine(ICharacterUpdateContext context) {

    // Reset state to start values
    heightFactor = 0.0f;
    jumping = true;
    sledding = false;
    dropping = false;
    worldSpaceDelta = Vector3.zero;
    rotationDiff = Quaternion.identity;
    float jumpStart = Time.time;
    float fullHeight = 0.5f;

    StartCoroutine( AnimateFOV( 0.0f, fovChange, 1.0f ) );

    if( Debug.isDebugBuild ) {
      Debug.Log( "Starting SledRideCoroutine()" );
    }

    // The length of the transformed up vector is the target's scale. Gravity, air resistance and
    // mass are multiplied by it, so a scale of 2 doubles each.
    var scaleFactor = context.TargetTransform.TransformVector( Vector3.up ).magnitude;

    var worldGravityMag = scaleFactor * localScaleGravityMag;
    var worldAirResistanceMag = scaleFactor * localScaleAirResistanceMag;
    var worldMass = scaleFactor * localScaleMass;

    var down = Vector3.down;
    var up = -down;

    yield return null;

    StartCoroutine( SledRideAudioCoroutine() );

    while( jumping ) {
      
      // Jump phase: the target keeps walking forward on the move velocity while heightFactor rises
      // to 1 over 0.5 seconds.
      float moveAmount = context.TargetMoveVelocity.StepToTargetVelocityByScaling( 1.0f, context.TimeDelta );
      var displacementWorldSpace = context.TargetTransform.TransformVector( new Vector3( 0.0f, 0.0f, moveAmount ) );
      Vector3 newPosition = Utils.RaycastMoveWorldSpace( context.TargetTransform.position, displacementWorldSpace, down, 2 );
      worldSpaceDelta = newPosition - context.TargetTransform.position;

      float jumpEllapsed = Time.time - jumpStart;
      heightFactor = Mathf.Clamp01( jumpEllapsed / fullHeight );

      yield return null;
    }

    // The sledding trailer
    velocity = context.TargetTransform.forward.normalized * startingWorldVelocity;

    sledding = true;
    heightFactor = 1.0f;

    bool autobailed = false;
    // WasPressedThisFrame is the only way the player leaves the slide; HandleActionButton does not
    // consume it.
    while( !context.InputState.ActionButtonInput.WasPressedThisFrame ) {

      var curPos = context.TargetTransform.position;
      var newPos = SlideAlongGround( curPos, down, context.TimeDelta, worldGravityMag, coeffcientOfFriction, worldAirResistanceMag, worldMass );
      worldSpaceDelta = newPos - curPos;

      if( Debug.isDebugBuild ) {
        Debug.DrawLine( context.TargetTransform.position, context.TargetTransform.position + (velocity), Color.magenta );
      }

      // Apply friction on velocity
      velocity -= velocity.normalized * velocityDragPerSec * context.TimeDelta;

      // Too slow: ends the slide as an autobail, which skips the glide-out movement in the drop
      // phase.
      if( velocity.magnitude < stopVelocityThreshold ) {
        autobailed = true;
        break;
      }

      var newForward = velocity.normalized;

      if( touchingGround ) {
        targetRotation = Utils.LookRotationUpPriority(newForward, up);
      }

      var newRotation = Quaternion.Slerp(context.TargetTransform.rotation, targetRotation, rotationSlerpFactor * context.TimeDelta);
      // Relative rotation from the current orientation to the slerped one, consumed through
      // UpdateTargetOrientation.
      rotationDiff = Quaternion.Inverse(context.TargetTransform.rotation) * newRotation;

      yield return null;
    }

    // Drop phase: heightFactor falls from 1 to 0 over 35/60 seconds. Only a manual bail keeps
    // gliding, with velocity shrinking in step with heightFactor and movement flattened onto the
    // horizontal plane.
    sledding = false;
    dropping = true;

    float dropTime = Time.time;
    float heightOffsetStop = 35.0f / 60.0f;
    rotationDiff = Quaternion.identity;
    // Cleared so an autobail leaves the target still during the drop.
    worldSpaceDelta = Vector3.zero;

    context.TargetMoveVelocity.velocity = 0.0f;

    sledAnimator.Play( "Drop" );
    playerAnimator.Play(  "Sled Drop" );

    StartCoroutine( AnimateFOV( fovChange, 0.0f, 1.0f ) );

    var startVel = velocity;
    while(true) {

      
      float dropEllapsed = Time.time - dropTime;
      heightFactor = 1.0f - Mathf.Clamp01(dropEllapsed / heightOffsetStop);
      
      if( !autobailed ) {
        velocity = Vector3.Lerp(Vector3.zero, startVel, (heightFactor));

        var wsDeltaProjected = Vector3.ProjectOnPlane(velocity * Time.deltaTime, up);
        Vector3 newPosition = Utils.RaycastMoveWorldSpace( context.TargetTransform.position, wsDeltaProjected, down, 2 );
        worldSpaceDelta = newPosition - context.TargetTransform.position;
      }

      // The clamp guarantees heightFactor reaches exactly 0, so this exit is always hit.
      if( heightFactor == 0.0f ) {
        break;
      }
      yield return null;  
    }

    // Leaves the character standing still with no run blend once the ride ends.
    context.TargetMoveVelocity.velocity = 0.0f;
    context.RunBlend = 0.0f;

    if( Debug.isDebugBuild ) {
      Debug.Log( "SledRideCoroutine() Complete" );
    }
  }

  /// <summary>
  /// Returns the delta last written by the coroutine, which holds until the coroutine's next step.
  /// </summary>
  public Vector3 UpdateTargetPosition( ITargetTransformContext context ) {
    return worldSpaceDelta;
  }

  public Quaternion UpdateTargetOrientation( ITargetTransformContext context ) {
    return rotationDiff;
  }

  // Keep us aligned with the slanted ground, ignores input status on moving below the ground.
  public Vector3 UpdateCharacterRollPitchYaw( ICharacterUpdateContext context ) {
    // Moves the last ground normal into CameraDefaultTransform's local space and slerps the
    // character's local rotation toward tilting its up onto it. Outside the slide no tilt is
    // applied.
    if( sledding ) {
      Vector3 skyDomeSpace = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyVector( lastSurfaceNormal ).normalized;

      var localTargetRotation = Quaternion.FromToRotation( Vector3.up, skyDomeSpace );

      var interpRotation = Quaternion.Slerp( context.CharacterTransform.localRotation, localTargetRotation, diskRotationSlerpFactor * context.TimeDelta );

      return interpRotation.eulerAngles;
    } else {
      return Vector3.zero;
    }
  }

  public Vector3 UpdateCharacterHeight( ICharacterUpdateContext context ) {
    // Constant lift of characterHeightLift along up; the blend returned by
    // UpdateCharacterHeightOffsetBlend scales how much of it applies.
    return Vector3.up * characterHeightLift;
  }

  public float UpdateCharacterHeightOffsetBlend( ICharacterUpdateContext context ) {
    return heightFactor;
  }

  public Vector3 CameraOffsetUpdater( ICharacterUpdateContext context ) {
    // Only while the D-pad is enabled (during the slide): stick y sets pitch and x sets yaw, each
    // up to lookAroundMaxAngle. Example: y = 1 gives a target of -30 degrees.
    var lookAroundXMax = context.InputState.DPadInput.Enabled ? -context.InputState.DPadInput.Value.y * lookAroundMaxAngle : 0.0f;
    var lookAroundYMax = context.InputState.DPadInput.Enabled ? context.InputState.DPadInput.Value.x * lookAroundMaxAngle : 0.0f;

    // Update offset values
    if( Mathf.Abs( currentLookUpDown - lookAroundXMax ) <= 0.001f ) {
      currentLookUpDown = lookAroundXMax;
    } else {
      currentLookUpDown = Mathf.Lerp( currentLookUpDown, lookAroundXMax, Time.deltaTime * lookAroundLerpFactor );
    }
    if( Mathf.Abs( currentLookLeftRight - lookAroundYMax ) <= 0.001f ) {
      currentLookLeftRight = lookAroundYMax;
    } else {
      currentLookLeftRight = Mathf.Lerp( currentLookLeftRight, lookAroundYMax, Time.deltaTime * lookAroundLerpFactor );
    }

    // Get the current view direction of the camera
    var localForward = Vector3.zero; // Looking down -Z axis is our default for the camera when its at 0, 0, 0
    // Maps the camera's default origin into look-at space, rotates it by yaw then pitch around the
    // look-at point, and brings it back into the default camera's space. With both offsets at 0
    // the round trip returns the zero vector.
    var worldVectorToLocalForward = context.CameraDefaultTransform.TransformPoint( localForward );
    var cameraLookatSpace = context.CameraLookAtTransform.worldToLocalMatrix.MultiplyPoint( worldVectorToLocalForward );
    var lookatX = Quaternion.AngleAxis( currentLookLeftRight, Vector3.up );
    var lookatY = Quaternion.AngleAxis( currentLookUpDown, Vector3.right );
    var lookingUp = lookatX * lookatY * cameraLookatSpace;

    var worldSpaceMaxLookUp = context.CameraLookAtTransform.TransformPoint( lookingUp );
    var lookDirection = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint( worldSpaceMaxLookUp );

    return lookDirection;
  }

  // discard the input
  public bool HandleActionButton( ICharacterUpdateContext context, IButtonInput buttonInput ) {
    // The slide loop reads the action button directly from the input state, so nothing is consumed
    // here.
    return false;
  }

  public ActionButtonIcon UpdateActionButtonIcon( ICharacterUpdateContext context ) {
    return ActionButtonIcon.Bail;
  }

  public float CameraFOVUpdater( ICharacterUpdateContext context ) {
    return cameraFOVDiff;
  }
}
