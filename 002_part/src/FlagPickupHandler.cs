/*
 * Lets the player pick up a flag, carry it and plant it somewhere else. Entering the trigger
 * requests a lock-on. When the matching LockOnComplete arrives, the pickup coroutine parents the
 * flag to the player, plays animations and pushes input handlers onto the shared input stack.
 * Pressing the secondary action plants it at the player's position and pops those handlers. ToJSON
 * and ApplyJSON let FlagPersistance save the flag's pose and carried state, and restore a carried
 * flag straight into the carrying state.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class FlagPickupHandler : MonoBehaviour, ITriggerReceiver, ISecondaryActionButtonHandler, IInputStateUpdater, ICarryingStateUpdater {

	public ActionAreaTrigger trigger;

	public Transform lockOnTransform;

	// this handles the flag animations
	public Animator flagAnimator;

	public Transform playerAttachPoint;

	public GameObject bounds;

	public CapsuleCollider capsuleCollider;
	public CircleObstacleBounds navBounds;

	public string flagName;
	IInputStack inputStack;
	ICharacterUpdateContext context;

	bool holdingFlag = false;
	Transform lockOnSpawnParent;
	/// <summary>
	/// True during the pickup and plant animations; UpdateInputState uses it to block input.
	/// </summary>
	bool animating = false;

	public float pickupTime = 2.4583333f;
	public float plantTime = 2.3333333f;

	// Use this for initialization
	void Start () {

		if(lockOnTransform == null) {
			lockOnTransform = transform.parent;
		}

		if(trigger == null) {
			trigger = GetComponent<ActionAreaTrigger>();
		}

		// The null checks let ApplyJSON call Start early. When Unity runs Start later, the spawn
		// parent captured first is kept, even though the flag may now hang on the player.
		if(lockOnSpawnParent == null) {
			lockOnSpawnParent = lockOnTransform.parent;
		}

		inputStack = GlobalInterfaces.Instance.InputStack;
		context = GlobalInterfaces.Instance.CharacterUpdateContext;
	}

	void SetCollisionState(bool enabled) {
		capsuleCollider.enabled = enabled;
		navBounds.enabled = enabled;
	}

	void OnEnable() {
		CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
	}

	void OnDisable() {
		CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
	}

	public void ReceiveTrigger (ITriggerContext context)
	{
		CustomEvents.FireLockOn (gameObject, new LockTarget (lockOnTransform, true, true));
	}

	void CustomEvents_LockOnComplete (GameObject source, LockTarget lockTarget)
	{
		// LockOnComplete goes to every flag, so only the one that requested the lock reacts.
		if(source != gameObject) {
			return;
		}

		StartCoroutine (PickupFlagCoroutine ());
	}

	public void HandleSecondaryActionButton (ICharacterUpdateContext context, IButtonInput buttonInput)
	{
		if(buttonInput.Enabled && buttonInput.WasPressedThisFrame) {
			StartCoroutine(PlantFlagCoroutine());
		}
	}

	public void UpdateInputState (IInputStateContext context)
	{
		context.InputState.DPadInput.Enabled = !animating;
		context.InputState.ActionButtonInput.Enabled = !animating;
		// Planting is also blocked mid-jump, so the flag is only planted from the ground.
		context.InputState.SecondaryActionButtonInput.Enabled = !animating && !this.context.IsJumping;
	}

	IEnumerator PickupFlagCoroutine() {
		holdingFlag = true;
		trigger.enabled = false;
		animating = true;
		// The carrying handler goes on first and the secondary-button handler only after the
		// animation, so the flag can't be planted during the pickup.
		inputStack.StartHandling((ICarryingStateUpdater)this);

        SetCollisionState (false);

		lockOnTransform.parent = playerAttachPoint;
		// Fixed offset and angles that line the flag up with the hand for the carrying animation.
		lockOnTransform.localPosition = new Vector3 (-0.21f, 0.12f, 1.5f);
		lockOnTransform.localEulerAngles = new Vector3 (275, 140, 213);
		
		flagAnimator.SetTrigger ("Pickup");
		context.CharacterAnimator.SetTrigger ("Pickup Flag");

		inputStack.StartHandling((IInputStateUpdater)this);

		yield return new WaitForSeconds (pickupTime);

		inputStack.StartHandling((ISecondaryActionButtonHandler)this);

		animating = false;
	}

	IEnumerator PlantFlagCoroutine() {
		animating = true;
		lockOnTransform.parent = lockOnSpawnParent;
		// Keeps only the yaw, so the planted flag stands upright wherever it was held.
		lockOnTransform.localEulerAngles = new Vector3 (0, lockOnTransform.localEulerAngles.y, 0);
		lockOnTransform.position = context.CharacterTransform.position;

		flagAnimator.SetTrigger ("Plant");
		context.CharacterAnimator.SetTrigger ("Plant Flag");
		
		// Removed before the wait, so a second press can't start another plant.
		inputStack.StopHandling ((ISecondaryActionButtonHandler)this);

		yield return new WaitForSeconds (plantTime);

		// wait for plant animation

		inputStack.StopHandling((IInputStateUpdater)this);
		inputStack.StopHandling((ICarryingStateUpdater)this);
		holdingFlag = false;
		trigger.enabled = true;
		animating = false;
		SetCollisionState (true);
	}

	public JSONNode ToJSON() {
		
		// Saves the parent's pose, which is the lock-on transform when that was left unassigned;
		// rotation is stored as quaternion components.
		Vector3 pos = transform.parent.position;
		Quaternion rot = transform.parent.rotation;

		JSONClass node = new JSONClass ();
		node ["name"] = new JSONData (flagName);
		// A flag counts as discovered when its animated object is active.
		node ["discovered"] = new JSONData (flagAnimator.gameObject.activeSelf);
		node ["px"] = new JSONData (pos.x);
		node ["py"] = new JSONData (pos.y);
		node ["pz"] = new JSONData (pos.z);
		node ["rx"] = new JSONData (rot.x);
		node ["ry"] = new JSONData (rot.y);
		node ["rz"] = new JSONData (rot.z);
		node ["rw"] = new JSONData (rot.w);
		node ["attachedToPlayer"] = new JSONData (holdingFlag);

		return node;
	}

	public void ApplyJSON(JSONNode node) {

		if(node ["discovered"].AsBool) {
			flagAnimator.gameObject.SetActive(true);
			bounds.SetActive(true);
			flagAnimator.SetTrigger ("Popup");
		}
		else {
			bounds.SetActive(false);
			flagAnimator.gameObject.SetActive(false);
		}

		Vector3 pos = new Vector3 (node ["px"].AsFloat, node ["py"].AsFloat, node ["pz"].AsFloat);
		Quaternion rot = new Quaternion (node ["rx"].AsFloat, node ["ry"].AsFloat, node ["rz"].AsFloat, node ["rw"].AsFloat);

		transform.parent.position = pos;
		transform.parent.rotation = rot;

		// mark collider as off
		if(node ["attachedToPlayer"].AsBool) {
			// The persistence may load before this flag's Start has run.
			if(inputStack == null) {
				// Start fills in inputStack and the transform references that the carrying setup
				// below needs.
				Start();
			}
			SetCollisionState (false);
			holdingFlag = true;
			trigger.enabled = false;
			inputStack.StartHandling((ICarryingStateUpdater)this);
			inputStack.StartHandling((ISecondaryActionButtonHandler)this);
			inputStack.StartHandling((IInputStateUpdater)this);
			lockOnTransform.parent = playerAttachPoint;

			// Ugly hacky thing to make the animation work.
			lockOnTransform.localPosition = new Vector3 (-0.21f, 0.12f, 1.5f);
			lockOnTransform.localEulerAngles = new Vector3 (275, 140, 213);
			// Jumps to the held pose without playing the pickup animation.
			flagAnimator.SetTrigger ("Picked Up");
		}
	}
	
	#region ICarryingStateUpdater implementation

	public bool UpdateCarryingState (ICharacterUpdateContext context)
	{
		// Returns true every time it is called while this handler is on the input stack.
		return true;
	}

	#endregion
}
