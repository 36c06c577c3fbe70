/*
 * Moves the player's target point over ground on the "World" layer from input, turning it about
 * world up and projecting each step onto the ground with downward raycasts. It also reacts to
 * CustomEvents: LockOn glides it to a lock target, targeted jumps carry it in a straight line from
 * lift-off to the landing point while input is ignored, and level-state events save or restore its
 * position and rotation. HandleInput is the InputStateListener entry point, and speed built up
 * through UpdateSpeed sets how far each call moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaycastPlayerTarget : MonoBehaviour, InputStateListener
{

    public float accelerationRate = 1.0f;
    public float decelerationRate = -2.0f;
    public float maxSpeed = 3.0f;
    public float rotateSpeed = 1.0f;
    float forwardSpeed = 0.0f;
    /// <summary>
    /// Moves shorter than this end AdjustPosition's recast loop early.
    /// </summary>
    public float distanceIterationCutoff = 0.0001f;//used in recursion to early out

    public bool lockingOn = false;
    bool ignoreInputs = false;
    private int worldLayerId = -1;
    private int rayCastMask = -1;
    public float verticalRayOffset = 100;
    public float rayLength = 200;
    /// <summary>
    /// The number of passes AdjustPosition makes per move; each pass re-projects the step onto the
    /// ground.
    /// </summary>
    public int moveDistanceRecasts = 1;
    public float deadzoneSize = 0.1f;

    Vector3 jumpStartPosition = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        worldLayerId = LayerMask.NameToLayer("World");
        rayCastMask = 1 << worldLayerId;
    }

    /// <summary>
    /// Each subscription is removed again in OnDisable, so a disabled component receives no events.
    /// </summary>
    void OnEnable()
    {
        CustomEvents.LockOn             += CustomEvents_LockOn;
        CustomEvents.JumpBegin          += CustomEvents_JumpBegin;
        CustomEvents.JumpLiftOff        += CustomEvents_JumpLiftOff;
        CustomEvents.JumpAirProgress    += CustomEvents_JumpAirProgress;
        CustomEvents.JumpLand           += CustomEvents_JumpLand;
        CustomEvents.JumpEnd            += CustomEvents_JumpEnd;
        CustomEvents.StoreLevelState    += CustomEvents_StoreLevelState;
        CustomEvents.ApplyLevelState    += CustomEvents_ApplyLevelState;
    }

    void OnDisable()
    {
        CustomEvents.LockOn             -= CustomEvents_LockOn;
        CustomEvents.JumpBegin          -= CustomEvents_JumpBegin;
        CustomEvents.JumpLiftOff        -= CustomEvents_JumpLiftOff;
        CustomEvents.JumpAirProgress    -= CustomEvents_JumpAirProgress;
        CustomEvents.JumpLand           -= CustomEvents_JumpLand;
        CustomEvents.JumpEnd            -= CustomEvents_JumpEnd;
        CustomEvents.StoreLevelState    -= CustomEvents_StoreLevelState;
        CustomEvents.ApplyLevelState    -= CustomEvents_ApplyLevelState;
    }

    IEnumerator LockOnCoroutine(GameObject source, LockTarget lockTarget)
    {
        lockingOn = true;
        // Movement begins on the frame after the event.
        yield return null;
        while(true)
        {
            // distance between current position and target lock on
            Vector3 diff = lockTarget.Position - transform.position;
            // we want distance on x/z plane only
            diff.y = 0;
            float distance = diff.magnitude;
            // if we are within a pixel, quit
            if(distance <= .01f)
                break;
            // speed = distance / time
            // maxSpeed = distanceToMove / Time.deltaTime
            // distanceToMove = maxSpeed * Time.deltaTime
            float distanceToMove = maxSpeed * Time.deltaTime;
            // Example: maxSpeed 3 at 0.02 s per frame moves 0.06 per frame; with 0.05 left, the
            // clamp moves exactly 0.05, so the glide never overshoots. Height is not changed
            // during the glide.
            distanceToMove = Mathf.Clamp(distanceToMove, 0, distance);
            transform.position += diff.normalized * distanceToMove;
            yield return null;
        }
        // set position exact at the end
        transform.position = lockTarget.Position;
        lockingOn = false;
        CustomEvents.FireLockOnComplete(source, lockTarget);
    }

    void CustomEvents_LockOn(GameObject source, LockTarget lockTarget)
    {
        StartCoroutine(LockOnCoroutine(source, lockTarget));
    }

    void CustomEvents_JumpBegin(GameObject source, JumpDetails details)
    {
        // Only targeted jumps block input, but JumpEnd clears the flag after any jump.
        if(details.IsTargetedJump)
        {
            ignoreInputs = true;
        }
    }

    void CustomEvents_JumpLiftOff(GameObject source, JumpDetails details)
    {
        if(details.IsTargetedJump)
        {
            // AirProgress lerps from this point, so lift-off must fire before air progress for the
            // path to begin at the take-off position.
            jumpStartPosition = transform.position;
        }
    }

    void CustomEvents_JumpAirProgress(GameObject source, JumpDetails details)
    {
        if(details.IsTargetedJump)
        {
            // airTimeNormalized 0 gives the lift-off point and 1 gives the target; Lerp clamps
            // values outside that range.
            Vector3 newPosition = Vector3.Lerp(jumpStartPosition, details.targetPosition.Position, details.airTimeNormalized);
            transform.position = newPosition;
        }
    }

    void CustomEvents_JumpLand(GameObject source, JumpDetails details)
    {
        if(details.IsTargetedJump)
        {
            transform.position = details.targetPosition.Position;
        }
    }

    void CustomEvents_JumpEnd(GameObject source, JumpDetails details)
    {
        ignoreInputs = false;
    }

    void CustomEvents_ApplyLevelState(LevelState level)
    {
        RaycastHit hit;
        // Casting down from verticalRayOffset above the stored point puts the target back on the
        // ground; on a miss the stored point is used as it is.
        if(Physics.Raycast(level.targetPosition + Vector3.up * verticalRayOffset, Vector3.down, out hit, rayLength, rayCastMask))
        {
            transform.position = hit.point;
        }
        else transform.position = level.targetPosition;
        transform.rotation = level.targetOrientation;
    }

    void CustomEvents_StoreLevelState(LevelState level)
    {
        // store player target data
        Vector3 newTargetPosition = transform.TransformPoint(new Vector3(0, 0, -10));
        level.targetPosition = newTargetPosition;
        level.targetOrientation = transform.rotation;
    }

    public void UpdateSpeed(float amount)
    {
        // Inside the deadzone, speed falls by decelerationRate per second and is clamped at zero.
        // Outside it, speed rises by accelerationRate times the input size, clamped to plus or
        // minus maxSpeed; input 0.5, rate 1 and 0.02 s add 0.01. The sign of the input is applied
        // later, in MoveDirection.
        if(Mathf.Abs(amount) < deadzoneSize)
        {
            // decelerate
            float amountToAdd = Time.deltaTime * decelerationRate;
            forwardSpeed += amountToAdd;
            forwardSpeed = Mathf.Clamp(forwardSpeed, 0, maxSpeed);
        }
        else
        {
            float amountToAdd = Time.deltaTime * accelerationRate * Mathf.Abs(amount);
            forwardSpeed += amountToAdd;

            forwardSpeed = Mathf.Clamp(forwardSpeed, -maxSpeed, maxSpeed);
        }
    }

    /// <summary>
    /// Keeps the step near desiredDistance on slopes. Each pass aims from the current position
    /// toward the last hit, casts down from a point desiredDistance along that direction and keeps
    /// the new hit. It stops when the point has barely moved or when a cast misses, and returns the
    /// last good point.
    /// </summary>
    Vector3 AdjustPosition(Vector3 newPosition, float desiredDistance, int iterations = 1)
    {
        for(int i = 0; i < iterations; i++)
        {
            Vector3 difference = newPosition - transform.position;
            float currentDistance = difference.magnitude;
            if(currentDistance < distanceIterationCutoff)
            {
                break;
            }
            Vector3 directionN = difference.normalized;
            // raycast
            Vector3 raycastPosition = transform.position + directionN * Mathf.Abs(desiredDistance);
            RaycastHit rah;
            if(Physics.Raycast(raycastPosition + Vector3.up * verticalRayOffset, Vector3.down, out rah, rayLength, rayCastMask))
            {
                newPosition = rah.point;
            }
            else
            {
                // the cast was useless in this case because we missed the 'ground' and wouldn't want to use it
                // so we exit this
                break;
            }
        }
        return newPosition;
    }

    /// <summary>
    /// TurnRightLeft and Rotate do the same rotation, and both are skipped during a targeted jump.
    /// </summary>
    public void TurnRightLeft(float amount)
    {
        if(! ignoreInputs)
        {
            transform.Rotate(Vector3.up, amount * rotateSpeed * Time.deltaTime, Space.World);
        }
    }

    void MoveDirection(float amount, Vector3 localDirection)
    {
        if(!ignoreInputs)
        {
            RaycastHit rah;
            // distance takes the input's sign, so negative input moves opposite to localDirection;
            // its size is also the desired step length for AdjustPosition.
            float distance = amount * forwardSpeed * Time.deltaTime;
            Vector3 newPosition = transform.position + transform.TransformDirection(localDirection) * distance;
            // With defaults the ray starts 100 units above the new point and reaches 100 below it;
            // a miss leaves the target where it is.
            bool hitSomething = Physics.Raycast(newPosition + Vector3.up * verticalRayOffset, Vector3.down, out rah, rayLength, rayCastMask);
            if(hitSomething)
            {
                transform.position = AdjustPosition(rah.point, distance, moveDistanceRecasts);
            }
            else
                Debug.LogError("RaycastTarget missed initial ray cast, no movement applied");
        }
    }

    public void MoveForward(float amount)
    {
        UpdateSpeed(amount);
        MoveDirection(amount, Vector3.forward);
    }

    public void Rotate(float amount)
    {
        if(!ignoreInputs)
        {
            transform.Rotate(Vector3.up, amount * rotateSpeed * Time.deltaTime, Space.World);
        }
    }

    public void MoveSideways(float amount)
    {
        // Positive input moves along local -X at a rate set by forwardSpeed, so there is no
        // sideways motion until forward speed has built up.
        MoveDirection(amount, Vector3.left);
    }

    public void HandleInput(InputState inputState)
    {
        // MoveForward also calls UpdateSpeed, so each HandleInput applies the speed step twice
        // before moving.
        UpdateSpeed(inputState.moveForwardBackward);
        MoveForward(inputState.moveForwardBackward);
        Rotate(inputState.rotateLeftRight);
    }
}
