/*
 * Sends a CustomEvents lock-on event toward waypointTransform, either when a trigger reaches this
 * object or when the chosen key is pressed. The Inspector flags choose whether the target position
 * and rotation are used and whether to wait for the camera.
 */
using UnityEngine;

public class WaypointTestController : MonoBehaviour, ITriggerReceiver {

    public Transform waypointTransform = null;
    public KeyCode activationKey = KeyCode.None;
    public bool useTargetPosition = true;
    public bool useTargetRotation = true;
    public bool waitForCamera = true;

    /// <summary>
    /// The lock-on source here is this GameObject, while the key path in Update uses the object
    /// tagged "Player".
    /// </summary>
    public void ReceiveTrigger(ITriggerContext context) {
        if (Debug.isDebugBuild) {
            Debug.Log("Sending lock on event");
        }
        CustomEvents.FireLockOn(this.gameObject, new LockTarget(
            waypointTransform,
            useTargetPosition,
            useTargetRotation,
            null,
            waitForCamera,
            true
            ));
    }

	// Use this for initialization
	void Start () {
	    	
	}
	
	// Update is called once per frame
	void Update () {
	    // KeyCode.None turns the key path off, leaving only triggers.
	    if (activationKey != KeyCode.None && Input.GetKeyDown(activationKey)) {
            CustomEvents.FireLockOn(GameObject.FindGameObjectWithTag("Player"), new LockTarget(
            waypointTransform,
            useTargetPosition,
            useTargetRotation,
            null,
            waitForCamera,
            true
            ));
        }

	}
}
