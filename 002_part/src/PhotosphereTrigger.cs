/*
 * Makes this object a jump point that sends the player down a tube and then loads a photosphere
 * level. A lock-on is requested in one of three ways: ShouldTargetJump finds the player within
 * jumpDistance, the player enters the trigger while autoTrigger is set, or ReceiveTrigger is
 * called. Once the lock-on for this object completes, a targeted jump toward jumpTarget begins.
 * The first of two jump events to pass its threshold, air progress or closing distance, plays the
 * down-tube mesh animation. If triggerOn is set, that same event stores photosphereToLoad in the
 * game state and requests levelToLoad.
 */
using UnityEngine;

public class PhotosphereTrigger : MonoBehaviour, ITriggerReceiver
{
	public Transform jumpStart;
	public Transform jumpTarget;
	public bool slowDownOnTrigger;
	public bool autoTrigger;
	public bool triggerOn = true;

	/// <summary>
	/// Closing distance below which the targeted jump starts the tube animation and the level load.
	/// </summary>
	public float targetDistanceAnimationTrigger = 1f;
	public float targetJumpPercentToTrigger = 0.7f;
	public string pc2Name = "tube";
	/// <summary>
	/// Set by whichever jump event fires first, so the animation and load request happen at most
	/// once; nothing in this class clears it.
	/// </summary>
	bool animationTrigger = false;
	Mesh mesh;
	bool visible = true;
	PC2MeshAnimator meshAnimator = new PC2MeshAnimator();
	public string levelToLoad = GameState.PhotosphereLevel;
	public string photosphereToLoad = string.Empty;

	AnimationDef downTubeAnimation = new AnimationDef {start = 1, end = 40, loop = false, speed = 1f};
	AnimationDef idle = new AnimationDef {start = 1, end = 1, loop = false, speed = 1f};

	void Start()
	{
		mesh = GetComponent<MeshFilter>().mesh;
		meshAnimator = new PC2MeshAnimator();
		// Loads the vertex animation named by pc2Name onto this mesh at a 1/1000 scale, then holds
		// it on frame 1 until a jump fires.
		meshAnimator.Load(pc2Name, mesh, 1f/1000f);
		meshAnimator.ResetToAnimation(idle, null);
	}

	void meshAnimator_AnimationComplete (AnimationDef complete, AnimationDef next, bool hideWhenComplete)
	{
		if(complete == downTubeAnimation && triggerOn) {
			GameState.Instance.photosphereToLoad = photosphereToLoad;
			CustomEvents.FireLevelLoadRequest(levelToLoad, true, false, 0);
		}
	}
	
	void Update()
	{

		meshAnimator.Update(mesh, GetComponent<Renderer>(), visible);
	}

	void OnEnable() {	
		CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
		CustomEvents.JumpAirProgress += CustomEvents_JumpAirProgress;
		CustomEvents.TargetedJumpClose += CustomEvents_TargetedJumpClose;
	}

	void OnDisable() {
		CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
		CustomEvents.JumpAirProgress -= CustomEvents_JumpAirProgress;
		CustomEvents.TargetedJumpClose -= CustomEvents_TargetedJumpClose;
	}

	void CustomEvents_LockOnComplete (GameObject source, LockTarget lockTarget)
	{
		// The lock-on event is broadcast, so only the one raised for this object starts a jump.
		if(source == gameObject) {
			CustomEvents.FireTargetedJumpBegin(gameObject, new JumpTarget(new LockTarget(this.transform, jumpTarget.localPosition), 0.3f, true));
		}
	}

	void CustomEvents_JumpAirProgress (GameObject source, JumpDetails details)
	{
		if(details.IsTargetedJump && details.source == gameObject && details.airTimeNormalized>targetJumpPercentToTrigger && !animationTrigger) {
			animationTrigger = true;
			meshAnimator.ResetToAnimation(downTubeAnimation, null);
			if(triggerOn) {
				GameState.Instance.photosphereToLoad = photosphereToLoad;
				CustomEvents.FireLevelLoadRequest(levelToLoad, true, false, 0);
			}
		}
	}

	void CustomEvents_TargetedJumpClose (GameObject source, JumpTarget target, float distance)
	{
		if(source == gameObject && distance < targetDistanceAnimationTrigger && !animationTrigger) {
			animationTrigger = true;
			meshAnimator.ResetToAnimation(downTubeAnimation, null);
			if(triggerOn) {
				// Like the air-progress path, this one sets
				// GameState.Instance.photosphereToLoad before requesting the load.
				GameState.Instance.photosphereToLoad = photosphereToLoad;
				CustomEvents.FireLevelLoadRequest(levelToLoad, true, false, 0);
			}
		}
	}

	public float jumpDistance = 10;

	/// <summary>
	/// Called with the player object; within jumpDistance it requests the lock-on and returns true,
	/// otherwise it returns false with no side effects. With the default of 10, a player 8 units
	/// away gives true.
	/// </summary>
	public bool ShouldTargetJump(GameObject player) {
		if(Vector3.Distance(player.transform.position, transform.position) < jumpDistance) {
			// This sets the global Time.timeScale to 0.1, which slows every time-scaled system,
			// not just this object.
			if(slowDownOnTrigger)
				Time.timeScale = 0.1f;
			CustomEvents.FireLockOn(gameObject, new LockTarget(this.transform, jumpStart.localPosition));
			return true;
		}
		return false;
	}

	void OnDrawGizmos() {
		Gizmos.DrawWireSphere(transform.position, jumpDistance);
	}

	bool controlling = false;
	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.CompareTag("Player"))
		{
			if(autoTrigger && !controlling) {
				controlling = true;
				if(slowDownOnTrigger)
					Time.timeScale = 0.1f;
				CustomEvents.FireLockOn(gameObject, new LockTarget(this.transform, jumpStart.localPosition));
			}
		}
	}
	
	public void ReceiveTrigger(ITriggerContext context) {
		controlling = true;
		if(slowDownOnTrigger)
			Time.timeScale = 0.1f;
		CustomEvents.FireLockOn(gameObject, new LockTarget(this.transform, jumpStart.localPosition));
	}
}
