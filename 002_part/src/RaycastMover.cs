/*
 * Makes an animated creature flee from playerTarget over ground on the "World" layer. Update
 * measures the distance to the player and speeds up or slows down. UpdatePositionAndOrientation
 * then casts rays down ahead of the creature, snaps it to the centre hit and tilts it to the
 * averaged ground normal while turning it away from the player. Moving copies the running state
 * into the animator's "Moving" bool, and the scare sound plays when a still creature is startled.
 */
using System;
using UnityEngine;

public class RaycastMover : MonoBehaviour
{
    /// <summary>
    /// Only a change of value reaches the animator, so setting this every frame does not resend the
    /// bool.
    /// </summary>
    public bool Moving
    {
        get { return moving; }
        set
        {
            if(moving != value)
            {
                moving = value;
                animator.SetBool("Moving", value);
            }
        }
    }
    /// <summary>
    /// A still creature starts only inside scareRadius, but a running one keeps accelerating until
    /// it is outside settleRadius, so between 600 and 700 units each keeps its current state.
    /// </summary>
    public float scareRadius = 600f;
    public float settleRadius = 700f;
    public float turnSpeed = 180f;

    public float acceleration = 6000f;
    public float maxSpeed = 700f;
    public float curSpeed;

    public GameObject playerTarget;
    public Animator animator;

    public AudioSource scareAudioSource;

    Vector3 currentDirection = Vector3.zero;
    Vector3 directionAwayFromPlayerN;

    public float originOffset = 50f;
    public float rayLength = 200f;

    int worldLayerId = -1;

    int rayCastMask;

    Vector3 rayOrigin;
    RaycastHit rayHitInfo;

    Vector3 rayOriginFront;
    RaycastHit rayHitInfoFront;

    public float frontBackOffset = 2f;
    Vector3 rayOriginBack;
    RaycastHit rayHitInfoBack;
    Vector3 up;

    bool moving = false;

    /// <summary>
    /// With acceleration 6000 and a 0.016 s frame, speed rises by 96 per frame and reaches maxSpeed
    /// 700 on the eighth frame.
    /// </summary>
    void Accelerate()
    {
        curSpeed += acceleration * Time.deltaTime;
        curSpeed = Mathf.Clamp(curSpeed, 0f, maxSpeed);
        if(curSpeed > 0f) Moving = true;
    }

    void Decelerate()
    {
        curSpeed -= acceleration * Time.deltaTime;
        curSpeed = Mathf.Clamp(curSpeed, 0f, maxSpeed);
        // Tiny leftovers are snapped to zero so the creature comes to a full stop and clears
        // Moving.
        if(curSpeed < .0001f) curSpeed = 0;
        if(curSpeed == 0) Moving = false;
    }

    void CalculateUpAndPosition()
    {
        // Uses the rayOrigin that UpdatePositionAndOrientation sets just before this call. The
        // front and back rays add their normals only when the centre ray hits; on a miss, position
        // and up keep their last values.
        bool hitSomething = Physics.Raycast(rayOrigin, Vector3.down, out rayHitInfo, rayLength, rayCastMask);
        rayOriginFront = transform.position + directionAwayFromPlayerN * frontBackOffset + Vector3.up * originOffset;
        rayOriginBack = transform.position + directionAwayFromPlayerN * -frontBackOffset + Vector3.up * originOffset;
        if(hitSomething)
        {
            up = rayHitInfo.normal;
            hitSomething = Physics.Raycast(rayOriginFront, Vector3.down, out rayHitInfoFront, rayLength, rayCastMask);
            if(hitSomething)
                up += rayHitInfoFront.normal;
            hitSomething = Physics.Raycast(rayOriginBack, Vector3.down, out rayHitInfoBack, rayLength, rayCastMask);
            if(hitSomething)
                up += rayHitInfoBack.normal;

            // normalize this up (which is the average normals of the raycasts to the ground
            up.Normalize();
            transform.position = rayHitInfo.point;
        }
    }

    void UpdatePositionAndOrientation()
    {
        // ray cast to calculate position
        Vector3 projectedNewPoint = directionAwayFromPlayerN * curSpeed * Time.deltaTime;
        // The ray starts originOffset above the next predicted position, so with defaults it finds
        // ground from about 50 units above to 150 below the current height.
        rayOrigin = transform.position + Vector3.up*originOffset + projectedNewPoint;

        CalculateUpAndPosition(); 

        // if we're moving, continue to update our direction (forward) and our up
        if(moving)
        {
            // Turns at most turnSpeed degrees per second toward the flee direction. The model is
            // aimed along the negated direction, which matches Start seeding currentDirection from
            // the negated local Z axis.
            currentDirection =  Vector3.RotateTowards(currentDirection, directionAwayFromPlayerN, turnSpeed * Mathf.Deg2Rad * Time.deltaTime, 1);
            this.transform.rotation = Utils.LookRotationUpPriority(-currentDirection, up);
        }
    }

    // Use this for initialization
    void Start()
    {
        worldLayerId = LayerMask.NameToLayer("World");
        // The ground rays only hit colliders on the "World" layer.
        rayCastMask = 1 << worldLayerId;
        if(animator == null)
        {
            animator = GetComponent<Animator>();
        }
        currentDirection = -transform.localToWorldMatrix.GetColumn(2);
        if(scareAudioSource == null)
        {
            scareAudioSource = GetComponent<AudioSource>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 difference = transform.position - playerTarget.transform.position;
        float distance = difference.magnitude;
        // If the player stands exactly on this position, the normalized vector is zero and the
        // projected step is zero.
        directionAwayFromPlayerN = difference.normalized;
        if(moving)
        {
            bool shouldSettle = distance < (settleRadius);
            if(shouldSettle)
            {
                Accelerate();
            }
            else
            {
                Decelerate();
            }
        }
        else
        {
            bool shouldScare = distance < (scareRadius);
            if(shouldScare)
            {
                if(scareAudioSource != null && ! scareAudioSource.isPlaying ) scareAudioSource.Play();
                Accelerate();
            }
            else
            {
                Decelerate();
            }
        }

        UpdatePositionAndOrientation();
    }

    /// <summary>
    /// The hit gizmos show the most recent raycast results; before any hit they sit at the world
    /// origin.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, scareRadius);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, settleRadius);

        Gizmos.DrawRay(rayOrigin, Vector3.down * rayLength);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(rayHitInfo.point, 1f);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(rayHitInfo.point, rayHitInfo.point + rayHitInfo.normal * 2f);

        Gizmos.DrawRay(rayOriginFront, Vector3.down * rayLength);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(rayHitInfoFront.point, 1f);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(rayHitInfoFront.point, rayHitInfoFront.point + rayHitInfoFront.normal * 2f);

        Gizmos.DrawRay(rayOriginBack, Vector3.down * rayLength);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(rayHitInfoBack.point, 1f);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(rayHitInfoBack.point, rayHitInfoBack.point + rayHitInfoBack.normal * 2f);

    }
}
