using UnityEngine;

public class DefaultMoveHandler : MonoBehaviour, ICameraOffsetUpdater, IInputStateUpdater, ITargetPositionUpdater, ICameraGoalUpdater, ICameraGoalSeeker, ITargetOrientationUpdater, ICameraMinHeightUpdater, ICharacterOrientationUpdater, ICharacterSurfaceOffsetUpdater, ICharacterPositionUpdater, IMultiUpdater
{


    public SmoothApproachedValueWithDampen cameraHeightValue;




    bool moving = false;

    public float minCamGroundHeight = 1.0f;
    public int playerVisCheckIterations = 10;
    public float playerVisCheckStepSize = 1.0f;

    private Vector3 characterWorldSpaceForward = Vector3.forward;

    private Vector3 cameraOffsetVelocity = Vector3.zero;



    //Actual smoothing logic
    public float minDegPerSecond = 1.0f;
    public float maxDegPerSecond = 90.0f;
    public float minLocalMovePerSecond = 0.1f;
    public float angleDiffFactor = 10.0f;
    public float distanceVelocityFactor = 10.0f;

    public bool snapped = true;

    public float breakSnapDegrees = 5f;
    public float breakSnapLocalDist = 1.0f;








    #region Player Control

    public Quaternion UpdateTargetOrientation(ITargetTransformContext context)
    {



        if (!context.InputState.DPadInput.Enabled)
        {
            return Quaternion.identity;
        }

        var value = context.InputState.DPadInput.Value;

        float xValue = value.x;


        // The turn is in degrees for this frame. For example, full stick at 90 deg/s over 0.02 s
        // turns the target 1.8 degrees.
        float xDelta = xValue * context.TargetTurnDegreesPerSecond * context.TimeDelta;
        Vector3 worldUp = context.TargetTransform.TransformVector(Vector3.up);
        return Quaternion.AngleAxis(xDelta, worldUp);
    }


    public Vector3 UpdateTargetPosition(ITargetTransformContext context)
    {



        if (!context.InputState.DPadInput.Enabled)
        {
            return Vector3.zero;
        }


        float yMoveThisFrame = context.TargetMoveVelocity.StepToTargetVelocityByScaling(context.InputState.DPadInput.Value.y, context.TimeDelta);

        // Movement that is effectively zero returns early, which skips the collision queries
        // altogether.
        if (Mathf.Abs(yMoveThisFrame) < 0.00000001)
        {
            return Vector3.zero;
        }

        Vector3 moveOffsetLocal = new Vector3(0f, 0f, yMoveThisFrame);
        Vector3 moveOffset = context.TargetTransform.TransformVector(moveOffsetLocal);


        if (Debug.isDebugBuild && Input.GetKey(KeyCode.LeftShift))
        {
            moveOffset *= 10.0f;
        }

        //First, adjust for alignment of world and collider space.  Here, they will be equal unless a non-identity TargetTransfrom is set.
        Vector3 moveOffsetWSCollide = moveOffset;

        //Now, project into XZ plane for world space.
        Vector3 moveOffsetXZWorld = new Vector3(moveOffsetWSCollide.x, 0f, moveOffsetWSCollide.z);

        Vector3 xzPosWorld = new Vector3(context.TargetTransform.position.x, 0f, context.TargetTransform.position.z);




        Vector3 adjustedXZCollidePosition;

        // The up direction is the negated, normalized Y column of the target matrix. It is read
        // from the matrix now, before the move changes the target.
        Vector3 up = (-context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized);//do NOT use context.targetUpVector, because the target will change.


        if (context.NavigationScene != null)
        {
            //use different methods for moving around - one is for step-wise movement when we have navmesh data & layers.  Otherwise, simple raytrace.
            adjustedXZCollidePosition = context.NavigationScene.SafeMove(new MoveRequest(xzPosWorld, xzPosWorld + moveOffsetXZWorld, context.PlayerCollisionRadius), context);


            var hitClosest = Utils.RayCastWorldOrEnvObjects(adjustedXZCollidePosition, up, 1000f, float.MaxValue, 1.0f);
            if (hitClosest.HasValue)
            {
                adjustedXZCollidePosition.Set(adjustedXZCollidePosition.x, hitClosest.Value.point.y, adjustedXZCollidePosition.z);
            }
        }
        else
        {
            //If we don't have a navigation scene, we need to look straight ahead for obsticles.
            adjustedXZCollidePosition = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, moveOffsetWSCollide, up, 2, 0.001f);
        }


        // Returns the movement delta relative to the current position, not an absolute position.
        Vector3 adjustedMoveLocal = adjustedXZCollidePosition - context.TargetTransform.position;
        return adjustedMoveLocal;
    }

    #endregion

    public Vector3 UpdateCharacterPosition(ICharacterUpdateContext context)
    {

        Vector3 offsetXZ = context.TargetTransform.position - context.CharacterSurfaceTransform.position;



        // When the offset is below 0.0001 it is cleared to zero. The facing direction is only
        // refreshed when the horizontal part of the offset is larger than 0.001.
        Vector3 localXZOffset = context.CharacterSurfaceTransform.InverseTransformVector(offsetXZ);

        if (localXZOffset.magnitude < 0.0001f)
        {//too small, don't set the values above because that will blow out of precision.
            localXZOffset = Vector3.zero;
        }
        else
        {
            //only set forward if we really need to, since it will reset the time.
            var forward = Vector3.ProjectOnPlane(offsetXZ, context.CharacterUpVector);
            if (forward.magnitude > 0.001f)
            {
                characterWorldSpaceForward = forward.normalized;
            }

        }

        //trackers will now handle the smoothing themselves, so there is no need to delegate out.  Just set the values.
        context.CharacterPositionTracker.Update(localXZOffset, context.TimeDelta, context.CharacterUpVector);


        float moveRange = context.WalkAnimationSpeeds.RunningSpeed - context.WalkAnimationSpeeds.WalkingSpeed;

        bool moveFlag;
        float runVal;

        if (context.CharacterPositionTracker.velocityMag <= context.WalkAnimationSpeeds.NotWalkingSpeed)
        {
            moveFlag = false;
            runVal = 0f;
            context.CharacterAnimator.SetBool("Moving", false);
            context.CharacterAnimator.SetFloat("RunBlend", runVal);
        }
        else if (context.CharacterPositionTracker.velocityMag <= context.WalkAnimationSpeeds.WalkingSpeed)
        {
            moveFlag = true;
            runVal = 0f;
            context.CharacterAnimator.SetBool("Moving", true);
            context.CharacterAnimator.SetFloat("RunBlend", runVal);
        }
        else
        {
            moveFlag = true;
            // Subtracting WalkingSpeed before dividing by the run-walk gap keeps the blend between
            // 0 and 1. For example, walk 2 and run 6 at full speed give (6 - 2) / 4 = 1. This branch
            // leaves the Moving flag to the state-change check below.
            runVal = (Mathf.Clamp(context.CharacterPositionTracker.velocityMag, context.WalkAnimationSpeeds.WalkingSpeed, context.WalkAnimationSpeeds.RunningSpeed) - context.WalkAnimationSpeeds.WalkingSpeed) / moveRange;

            context.CharacterAnimator.SetFloat("RunBlend", runVal);

        }
        context.RunBlend = runVal;

        // The event and animator flag change only when the moving state flips, not on every frame.
        if (moving != moveFlag)
        {

            moving = moveFlag;
            CustomEvents.FirePlayerMovingStateChange(moving);
            context.CharacterAnimator.SetBool("Moving", moving);

        }


        return offsetXZ;

    }


    public Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context)
    {
        Vector3 goalForward = Vector3.zero;
        if (context.CharacterPositionTracker.IsMoving)
        {
            goalForward = characterWorldSpaceForward;
        }
        else
        {
            goalForward = context.TargetTransform.localToWorldMatrix.GetColumn(2).normalized;
        }




        Quaternion lookRot = Utils.LookRotationUpPriority(goalForward, context.CharacterUpVector);
        // This uses Time.deltaTime rather than context.TimeDelta, unlike the position tracker.
        context.CharacterRotationTracker.Update(lookRot, Time.deltaTime);

        return context.CharacterRotationTracker.current;
    }


    public void UpdateInputState(IInputStateContext context)
    {
        context.InputState.BackButtonInput.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;

        context.InputState.DPadInput.Enabled = true;
        context.InputState.ActionButtonInput.Enabled = true;
        context.InputState.BackgroundDrag.Enabled = true;
    }

    public void SetInputStack(IInputStack stack)
    {
        //don't care.
    }

    //used for swimming bobbing
    public float UpdateCharacterSurfaceOffset(ICharacterUpdateContext context)
    {

        // Almost all land or ice forces the swimming state off and cancels the surface offset.
        if (context.CharacterAreaSurfaceType.Land > 0.99f || context.CharacterAreaSurfaceType.Ice > 0.99f //character area being almost entirely land or ice ends the swimming state.
        )
        {
            if (context.WaterParameters.inWater)
            {//just left the water, so update the animation and fire the event.
                context.WaterParameters.inWater = false;
                context.CharacterAnimator.SetBool("InWater", false);
                CustomEvents.FirePlayerWaterStateChange(context.WaterParameters.inWater);
            }
            return 0f;
        }
        else if (context.CharacterAreaSurfaceType.Water > 0.5f)
        {

            float waterMod = context.CharacterAreaSurfaceType.WaterDepthRatio;


            // Depth is normalised into the range 0 to 1 against waterDepthMaxOut, which must not
            // be zero.
            waterMod = Mathf.Clamp(waterMod, 0f, context.WaterParameters.waterDepthMaxOut) / context.WaterParameters.waterDepthMaxOut;

            //apply bobbing
            if (waterMod > 0.99 && Mathf.Abs(context.TargetMoveVelocity.velocity) > 0.00001f)
            {
                var bob = Mathf.Sin(Time.time * context.WaterParameters.waterBobSpeed) * context.WaterParameters.waterBobHeightPercent;
                // The bob sits at or below full depth: the sine term minus its own amplitude
                // ranges from -2 times the height down to 0.
                waterMod += bob - context.WaterParameters.waterBobHeightPercent;

            }

            var camOffsetY = -waterMod * context.WaterParameters.waterDepthScale;

            //anim state
            if (context.WaterParameters.inWater)
            {
                // Entering and leaving use separate thresholds, so with landThresholdEnter below
                // landThresholdLeave the state does not flicker near a single depth.
                if (waterMod < context.WaterParameters.landThresholdEnter)
                {
                    context.WaterParameters.inWater = false;
                    context.CharacterAnimator.SetBool("InWater", false);
                    CustomEvents.FirePlayerWaterStateChange(context.WaterParameters.inWater);

                }
            }
            else
            {
                if (waterMod > context.WaterParameters.landThresholdLeave)
                {
                    context.WaterParameters.inWater = true;
                    context.CharacterAnimator.SetBool("InWater", true);
                    CustomEvents.FirePlayerWaterStateChange(context.WaterParameters.inWater);
                }

            }
            context.CharacterAnimator.SetFloat("SwimBlend", waterMod);
            return camOffsetY;
        }

        return 0f;





    }






    //CAMERA MOTION


    bool CanSeePlayerLocal(Vector3 localPos, ICharacterUpdateContext context)
    {

        //use context.cameraDefaultTransform instead of camera.transform, since we want actual default local positions set on
        //gameobject editor.
        var position = context.CameraDefaultTransform.TransformPoint(localPos);
        return CanSeePlayer(position, context);
    }


    bool CanSeePlayer(Vector3 wsPos, ICharacterUpdateContext context)
    {
        //this target is set, slightly above the character, look at the character transform instead: context.CharacterTransform.position;
        Vector3 direction = (context.CharacterVisibleTargetTransform.position - wsPos).normalized;
        bool canSee = Utils.CanSeePlayer(wsPos, direction);
        return canSee;
    }


    public Vector3 SearchForOptimalCamHeight(int maxSteps, float localMaxStepSize, Vector3 localStartPos, float minY, ICharacterUpdateContext context)
    {



        Vector3 bestPosition = localStartPos;

        Vector3 currentPosition = localStartPos;
        bool canSeeStart = CanSeePlayerLocal(localStartPos, context);

        // When the start height already sees the player, the first step goes downward (negative).
        // When it does not, the first step goes upward. On each reversal the step size is halved,
        // which narrows in on the edge of the cover.
        var inverted = !canSeeStart;
        var invertValue = inverted ? localMaxStepSize : -localMaxStepSize;


        currentPosition.y += invertValue;

        for (int i = 0; i < maxSteps; i++)
        {

            var canSee = CanSeePlayerLocal(currentPosition, context);



            if (canSeeStart)
            {


                //If we can see at the start (while sitting low), then we are sitting behind cover, and need to rise.

                if (canSee)
                {

                    //We are still behind cover in some way or another, so we need to keep going up by the step size.
                    //We are in the process of finding a position where we are clear of cover.


                    currentPosition.y += invertValue;
                }
                else
                {
                    //We see the player now, and originally there was cover.  So we need to rewind a little since we have gone 1 step above the top of cover.
                    //Downsample to a lower size to get closer.
                    //invert the current value, since it was in the direction of cover (upwards);
                    invertValue *= 0.5f;

                    currentPosition.y -= invertValue;


                }


            }
            else
            {

                //if right away we can't see the player, then either we are, or aren't overlapping behind cover (terrain or object)
                //If we aren't / couldn't find a better layer, then we need to return back toward the player using the initially
                //found cover layer.


                if (canSee)
                {

                    //we are still overlapping, so downsample by reducing the stepsize....
                    invertValue *= 0.5f;
                    currentPosition.y -= invertValue;
                }

                else
                {
                    //we aren't overlapping with cover, so keep stepping away from the terrain cover
                    currentPosition.y += invertValue;
                }

            }


            // Clamping to minY ends the search early, so the returned height never falls below the
            // ground offset. bestPosition is not returned; the last probed position is.
            if (currentPosition.y < minY)
            {
                currentPosition.y = minY;
                break;
            }


            bestPosition = currentPosition;
        }



        return currentPosition;

    }



    /// <summary>
    /// This function will look to the updated camera offset and smoothly move it back to zero.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
    {
        //Use close to zero... it's a pretty easy early out check, don't want to recalc these SmoothDamps every frame if we can help it.  (imprecision offers this opportunity) (SmoothDamps run on idle otherwise).
        if (Utils.CloseToZeroFast(context.CameraOffsetTransform.localPosition, 0.0001f))
        {
            return Vector3.zero;
        }

        // Eases the offset back to zero over about 0.5 s, moving at most 10 units per second.
        // cameraOffsetVelocity carries the damping state from frame to frame.
        return Vector3.SmoothDamp(context.CameraOffsetTransform.localPosition, Vector3.zero, ref cameraOffsetVelocity, 0.5f, 10f, Time.deltaTime);

    }


    /// <summary>
    /// This function will probe downward to find the ground below the camera.  If nothing is there to block our
    /// view of the player, we just keep the camera at least the minCamGroundHeight above the ground.
    /// If there is something that blocks our view of the player, then we search vertically for a height,
    /// as determined by multiple line traces, that has a clear line of sight to the player.
    /// The resulting height is smoothed through cameraHeightValue.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public Vector3 UpdateCameraMinHeight(ICharacterUpdateContext context)
    {
        RaycastHit? hit = Utils.RaycastWorld(context.CameraOffsetTransform.position, Vector3.down);
        if (!hit.HasValue)
        {
            return Vector3.zero;
        }


        //we need this so that we define 1 localspace unit our "ground height" that we need to stay off of.
        Vector3 localSpace = context.CameraDefaultTransform.localToWorldMatrix.MultiplyVector(new Vector3(0f, minCamGroundHeight, 0f));


        //offset hit point so that size scaling of components obtains local space units (scene is then arbitrarily "small" rather than "big").
        Vector3 hitPoint = hit.Value.point + localSpace;

        //convert that point to camera local space, for comparisions later against local camera space points.
        //WorldToLocalMatrix * wsgPos = local space g
        Vector3 localSpaceHitPoint = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint(hitPoint);
        float hitHeight = localSpaceHitPoint.y;

        // Only the height is kept, so this is the camera rig origin raised to the clearance
        // height, with no horizontal offset.
        Vector3 cameraLocalPercievedPosition = context.CameraDefaultTransform.localToWorldMatrix.MultiplyPoint(Vector3.up * hitHeight);
        bool canSeePlayerUp = CanSeePlayer(cameraLocalPercievedPosition, context);



        //tweaking adjsutment of min cam height:
        cameraHeightValue.minValue = hitHeight;



        //visible player in view
        if (canSeePlayerUp)
        {


            //The parent update method will call smoothValue themselves, so they will interpolate toward the returned value...
            //we don't want this, we just want the current value.
            cameraHeightValue.Update(hitHeight, context.TimeDelta);



            return new Vector3(0f, cameraHeightValue.currentValue, 0f);
        }
        else
        {




            //too close for comfort, we have an object to find in the way behind a physically modeled
            //terrain or object type.  So we search for a height that has a clear line of sight to the player.

            Vector3 start =
                context.CameraOffsetTransform.localPosition;

            // The search never starts below the ground-offset height, which is also the search's
            // lower bound.
            if (start.y < hitHeight)
            {
                start.y = hitHeight;
            }



            Vector3 newLocalPosition = SearchForOptimalCamHeight(
                playerVisCheckIterations, playerVisCheckStepSize,
                start,
                hitHeight,
                context);



            //use the outer lerp methods... so we can smooth out to the fixed offset.
            cameraHeightValue.Update(newLocalPosition.y, context.TimeDelta);
            newLocalPosition.y = cameraHeightValue.currentValue;


            return newLocalPosition;
        }


    }


    public Transform UpdateCameraGoal(ICharacterUpdateContext context)
    {
        return context.CameraOffsetTransform;
    }

    private float VelocityFromDistance(float distance, float minVelocity)
    {
        return Mathf.Max(distance * distanceVelocityFactor, minVelocity);
    }

    private float AngularVelocityFromDegrees(float angleDegs)
    {
        return angleDegs * angleDiffFactor;
    }
    /// <summary>
    /// Seek the camera to this transform.  This is intended to be used with limited smoothing values to maintain a "first person" view
    /// of the game.  So we basically just want to match coordinates, not move world space values.  The units to move the camera in
    /// each direction here are assumed to be in local space.
    /// </summary>
    /// <param name="context">The context to provide insight into the character calling back.</param>
    /// <param name="goal">The transform to seek by</param>
    /// <param name="camera">The camera transform to move</param>
    public bool SeekCameraGoal(ICharacterUpdateContext context, Transform goal, Transform camera)
    {
        var wasSnapped = snapped;

        //the local to world scales most affect the positional lin movement.
        float ltwScale = Utils.GetLocalToWorldScale(transform);
        // Both thresholds are in local units, so they are scaled by this object's world scale
        // before being compared with world-space distances.
        float localMinLinMove = minLocalMovePerSecond * ltwScale;
        float localMinSnapMove = breakSnapLocalDist * ltwScale;

        //determine if position has changed as of the latest goal change.
        //if so, we need to interact with the snap value.


        bool changedGoal =
        (!Utils.CloseToZeroFast(context.LastCameraGoalPositionDiff, 0.000001f));



        Vector3 posDiff = goal.position - camera.position;
        float posMag = posDiff.magnitude;
        float rotDiff = Quaternion.Angle(goal.rotation, camera.rotation);

        // Speed grows with distance and never drops below the minimum. For example, with
        // distanceVelocityFactor 10, a 0.5 unit gap and a minimum of 0.1 give 5 units per second,
        // about 0.083 per frame at 60 fps.
        float linSpeed = VelocityFromDistance(posMag, localMinLinMove) * Time.deltaTime;
        float rotSpeed = AngularVelocityFromDegrees(rotDiff) * Time.deltaTime;



        if (posMag < localMinSnapMove && rotDiff < breakSnapDegrees)
        {


            // posMag is not zero here: when the camera already sits exactly on the goal, posMag is
            // zero and the division gives NaN components in the offset.
            Vector3 cameraMotionOffset = posDiff / posMag;

            if (changedGoal)
            {
                Vector3 axis;
                float axisAngle;

                //prevent snapping against the angle of movement is crazy different... keep that in mind.
                linSpeed = Mathf.Max(context.LastCameraGoalPositionDiff.magnitude, linSpeed);
                // The angle from ToAngleAxis is in degrees, the same unit RotateTowards takes as
                // its step, so it can be compared with rotSpeed directly.
                context.LastCameraGoalRotationDiff.ToAngleAxis(out axisAngle, out axis);
                rotSpeed = Mathf.Max(axisAngle, rotSpeed);
            }



            snapped = true;


            // The event fires only on the frame the camera enters the snapped state, not on every
            // frame it stays snapped.
            if (snapped != wasSnapped)
            {

                CustomEvents.FireCameraSnapped(context.CameraObject, goal);
            }


            // Once the step would carry the camera past the goal, it is set onto the goal exactly,
            // so it never overshoots or oscillates around it.
            if (posMag > linSpeed)
            {
                camera.transform.position += cameraMotionOffset * linSpeed;
            }
            else
            {
                camera.transform.position = goal.position;
            }

            if (rotDiff > rotSpeed)
            {
                camera.transform.rotation = Quaternion.RotateTowards(camera.rotation, goal.rotation, rotSpeed);
            }
            else
            {
                camera.transform.rotation = goal.rotation;
            }






            return true;
        }
        else
        {

            //Step-wise movement


            snapped = false;
            if (posMag > linSpeed)
            {
                camera.transform.position += posDiff / posMag * linSpeed;
            }
            else
            {
                camera.transform.position = goal.position;
            }

            if (rotDiff > rotSpeed)
            {
                camera.transform.rotation = Quaternion.RotateTowards(camera.rotation, goal.rotation, rotSpeed);
            }
            else
            {
                camera.transform.rotation = goal.rotation;
            }




            // snapped is always false in this branch, so only the unsnap event can fire here, and
            // only when the camera was snapped before.
            if (snapped != wasSnapped)
            {

                if (snapped)
                {
                    CustomEvents.FireCameraSnapped(context.CameraObject, goal);
                }
                else
                {
                    CustomEvents.FireCameraUnsnapped(context.CameraObject, goal);
                }
            }
            return snapped;

        }
    }
}
