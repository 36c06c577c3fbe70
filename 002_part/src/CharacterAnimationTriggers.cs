/*
 * Estimates speed each physics step from how far the transform moved since the previous step. It
 * sets the Animator's "Moving" flag and a "RunBlend" value from that speed.
 */
using UnityEngine;

[RequireComponent( typeof( Animator ) )]
public class CharacterAnimationTriggers : MonoBehaviour {
    
    private Vector3 lastPosition;

    private Animator animator;

    public float maxSpeed = 10.0f;
    public float runStartSpeed = 5.0f;

    void Start()
    {
        animator = GetComponent<Animator>();

        lastPosition = transform.position;
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        Vector3 currentVelocity = (transform.position - lastPosition);
        float currentSpeed = currentVelocity.magnitude / dt;

        float runSpeed = maxSpeed - runStartSpeed;

        if( currentSpeed > 0.1 )
        {
            // With defaults, a speed of 7.5 gives (7.5 - 5) / 5 = 0.5. Speeds at or below 5 give
            // 0, and speeds at or above 10 give 1.
            float runNorm = Mathf.Clamp( ( currentSpeed - runStartSpeed ), 0, runSpeed ) / runSpeed;
            animator.SetBool( "Moving", true );
            animator.SetFloat("RunBlend", runNorm);
        }
        else
        {
            animator.SetBool( "Moving", false );
        }

        lastPosition = transform.position;
    }
}
