/*
 * While a collider is inside this trigger, or after EnableTrigger, registers as camera goal
 * updater. It supplies cameraPosition turned toward cameraLookAt, and both default to this
 * object's own transform when unset.
 */
using UnityEngine;

public class CameraOverrideArea : MonoBehaviour, ICameraGoalUpdater {

	public Transform cameraPosition;
	public Transform cameraLookAt;

	IInputStack inputStack;
	
	bool handling = true;
	
	void Start () {
		if (cameraPosition == null) {
			cameraPosition = transform;
		}
		
		if (cameraLookAt == null) {
			cameraLookAt = transform;
		}
		
		inputStack = GlobalInterfaces.Instance.InputStack;
	}
	
	void OnTriggerEnter (Collider collider) {
		StartHandlingCameraUpdate();
	}
	
	void OnTriggerExit (Collider collider) {
		StopHandlingCameraUpdate();
	}

	public void EnableTrigger() {
		GetComponent<Collider>().enabled = true;
		StartHandlingCameraUpdate();
	}
	
	public void DisableTrigger() {
		GetComponent<Collider>().enabled = false;
		StopHandlingCameraUpdate();
	}
	
	private void StartHandlingCameraUpdate() {
		if (inputStack != null) {
			handling = true;
			inputStack.StartHandling((ICameraGoalUpdater)this);
		}
	}
	
	private void StopHandlingCameraUpdate() {
		// The handling flag stops a second exit or disable from unregistering again.
		if (handling && inputStack != null) {
			inputStack.StopHandling((ICameraGoalUpdater)this);
			handling = false;
		}
	}

	public Transform UpdateCameraGoal (ICharacterUpdateContext context) {
		// Re-aimed on every call, so the view still follows a cameraLookAt that moves.
		cameraPosition.LookAt(cameraLookAt);
		return cameraPosition;
	}
}
