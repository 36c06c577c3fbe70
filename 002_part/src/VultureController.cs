using UnityEngine;

public class VultureController : MonoBehaviour {

    public Transform mountain;
    public Transform targetDummy;
    public Transform player;
    public float minHeight = 0;

    public float radius = 25;
    public float angularSpeed = 45;
    public float desiredDistanceFromPlayer = 50;
    public float maxSpeed = 10;
    public float slowdownSpeed = 1;
    public float slowdownRadius = 10;
    public float heightVariation = 4;
    public float heightVariationSpeed = 1;

    private float currentTargetAngle = 0;


    /// <summary>
    /// circling follows a point orbiting the mountain; avoidingPlayer steers away while the player
    /// is within desiredDistanceFromPlayer.
    /// </summary>
    private enum States { circling, avoidingPlayer };
    private States _state = States.circling;


	void Start () {

        if (player == null)
        {
            player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
        }
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 target = UpdateTargetAroundMountain();


        // Points from the player to the vulture, so its normalized form is the direction away from
        // the player.
        Vector3 toPlayer = transform.position - player.position;
        float sqDistanceToPlayer = toPlayer.sqrMagnitude;



        switch (_state)
        {
            case States.circling:

                //Check to see if we are close to the player
                if (sqDistanceToPlayer > 0 && sqDistanceToPlayer < desiredDistanceFromPlayer * desiredDistanceFromPlayer)
                {
                    _state = States.avoidingPlayer;
                    return;
                }
                else
                {
                    //otherwise keep circling the mountain
                    MoveToTarget(target);
                }
                
                break;

            case States.avoidingPlayer:

                //Verify that we have full avoided the player
                if (sqDistanceToPlayer >= desiredDistanceFromPlayer * desiredDistanceFromPlayer)
                {
                    _state = States.circling;
                    return;
                }
                else
                {
                    //Lerp the target towards the player, If we go half way towards the player, we will be nearly at the avoided point, and will lerp out once we reach this point
                    Vector3 avoidedTarget = Vector3.Lerp(player.position + toPlayer.normalized * desiredDistanceFromPlayer, target, .2f);

                    MoveToTarget(avoidedTarget);
                }
                break;
        }

        // Faces using the orbit target, even while avoiding the player.
        UpdateRotation(target);
	}

    private Vector3 UpdateTargetAroundMountain()
    {
        // The angle wraps at 360 so it stays bounded; angularSpeed is in degrees per second.
        currentTargetAngle = (currentTargetAngle + (Time.deltaTime * angularSpeed)) % 360;

        Vector3 center = Vector3.zero;
        if (mountain != null)
        {
            center += mountain.position;
        }


        // Orbits radius around the mountain, or the world origin when no mountain is set, bobbing
        // by heightVariation.
        Vector3 result = center + Quaternion.AngleAxis(currentTargetAngle, Vector3.up) * Vector3.right * radius + Vector3.up * heightVariation * Mathf.Sin(Time.time * heightVariationSpeed);

        if (targetDummy != null)
        {
            targetDummy.position = result;
        }
        return result;
    }

    private void MoveToTarget(Vector3 target)
    {
        Vector3 toTarget = target - transform.position;

        float ratio = 1;
        float distance = toTarget.magnitude;
        float toTravel = maxSpeed * Time.deltaTime;
        if (distance < slowdownRadius)
        {
            // Within slowdownRadius speed drops linearly from maxSpeed at the edge to
            // slowdownSpeed at the target.
            float speed = Mathf.Lerp(maxSpeed, slowdownSpeed, (slowdownRadius - distance) / slowdownRadius);
            toTravel = speed * Time.deltaTime;
        }

        // Ratio stays 1 when the step would overshoot, so the vulture lands exactly on the target.
        if (distance > toTravel)
        {
            ratio = toTravel / distance;
        }

        
        Vector3 result = Vector3.Lerp(transform.position, target, ratio);
        // The vulture is never moved below minHeight.
        if (result.y < minHeight)
        {
            result.y = minHeight;
        }
        transform.position = result;
    }

    /// <summary>
    /// Update the transform rotation, such that it is always facing away from targetPosition
    /// </summary>
    /// <param name="targetPosition"></param>
    private void UpdateRotation(Vector3 targetPosition)
    {
        Vector3 vector = targetPosition - transform.position;
        Quaternion target = Quaternion.LookRotation(-vector.normalized, Vector3.up);

        // The angle still to turn, capped per frame at angularSpeed degrees.
        float angleDiff = Quaternion.Angle(transform.rotation, target);
        float ratio = 1;
        if (angleDiff > angularSpeed)
        {
            ratio = angularSpeed / angleDiff;
        }


        transform.rotation = Quaternion.Lerp(transform.rotation, target, ratio);
    }
}
