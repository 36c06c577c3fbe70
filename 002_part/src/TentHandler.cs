/*
 * Plays a tent rest scene: ReceiveTrigger fires a lock-on for this object, and when LockOnComplete
 * returns with it as source, two coroutines start together. One steps the character and tent
 * animators through enter and exit triggers. The other holds the camera and input through
 * inputStack, orbits the camera once around lookAtPoint, and pushes the day-night control to
 * night, then morning. cameraPos and cameraRot carry each frame's pose to SeekCameraGoal.
 */
using System.Collections;
using UnityEngine;

public class TentHandler : MonoBehaviour, ITriggerReceiver, IInputStateUpdater, ICameraGoalSeeker {
	public Animator tentAnimator;
	public ICharacterUpdateContext context;
	IInputStack inputStack;
	/// <summary>
	/// The three durations add up to the camera orbit's length; with the defaults 2.2916667 + 2 +
	/// 4.4166665 ≈ 8.708 seconds.
	/// </summary>
	public float enterTentAnimationTime = 2.2916667f;
	public float exitTentAnimationTime = 4.4166665f;
	public float tentTime = 2f;
	public EasingType cameraEasingType;
	public float heightMod = -1f;
	public float panUpAmountDegrees = 15f;
	public Transform lookAtPoint;
	public AudioSource tentAudioSource;
	public AudioClip openClip;
	public AudioClip closeClip;
	Vector3 cameraPos;
	Quaternion cameraRot;
	IDayNighControl dayNightControl;
	public float morningTime = .2f;
	public float timeToNight = .1f;
	public float nightStart = .8f;

	// Use this for initialization
	void Start () {
		if(tentAnimator == null) {
			tentAnimator = GetComponent<Animator>();
		}
		if(tentAudioSource == null) {
			tentAudioSource = GetComponent<AudioSource>();
		}

		context = GlobalInterfaces.Instance.CharacterUpdateContext;
		inputStack = GlobalInterfaces.Instance.InputStack;
		dayNightControl = GlobalInterfaces.Instance.DayNightControl;
	}

	void OnEnable() {
		CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
		CustomEvents.PlayerEnterTent += CustomEvents_PlayerEnterTent;
		CustomEvents.PlayerExitTent += CustomEvents_PlayerExitTent;
	}
	void OnDisable() {
		CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
		CustomEvents.PlayerEnterTent -= CustomEvents_PlayerEnterTent;
		CustomEvents.PlayerExitTent -= CustomEvents_PlayerExitTent;

	}

	private void CustomEvents_PlayerEnterTent(GameObject player) {
		tentAudioSource.clip = openClip;
		tentAudioSource.Play();
	}
	private void CustomEvents_PlayerExitTent(GameObject player) {
		tentAudioSource.clip = closeClip;
		tentAudioSource.Play();
	}

	IEnumerator TentAnimationCoroutine() {

		context.CharacterAnimator.SetTrigger("Enter Tent");
		tentAnimator.SetTrigger("Enter Tent");
		yield return new WaitForSeconds(enterTentAnimationTime);
		yield return new WaitForSeconds(tentTime);
		context.CharacterAnimator.SetTrigger("Exit Tent");
		tentAnimator.SetTrigger("Exit Tent");
		yield return new WaitForSeconds(exitTentAnimationTime);
	}

	IEnumerator TentCameraCoroutine() {
		inputStack.StartHandling((ICameraGoalSeeker)this);
		inputStack.StartHandling((IInputStateUpdater)this);

		float duration = enterTentAnimationTime + tentTime + exitTentAnimationTime;
		float startTime = Time.time;
		float endTime = startTime + duration;

		Matrix4x4 startMatrix = context.CameraObject.transform.localToWorldMatrix;

		Matrix4x4 m1 = Matrix4x4.identity;
		m1.SetColumn(3, new Vector4(-lookAtPoint.position.x, -lookAtPoint.position.y, -lookAtPoint.position.z, 1));
		Matrix4x4 m2 = Matrix4x4.identity;
		m2.SetColumn(3, new Vector4(lookAtPoint.position.x, lookAtPoint.position.y, lookAtPoint.position.z, 1));
		// m1 moves lookAtPoint to the origin and m2 moves it back, so m2 * r * m1Start rotates the
		// starting camera frame about lookAtPoint; its column 3 is the position and columns 0, 1
		// and 2 are the right, up and forward axes.
		Matrix4x4 m1Start = m1 * startMatrix;
		Vector3 up = Vector3.up;

		float prevDaysPerSecond = dayNightControl.DaysPerSecond;
		float nightReachTime = startTime + timeToNight;
		bool triggeredNightScan = false;
		dayNightControl.AdvanceToTime(nightStart, timeToNight, prevDaysPerSecond);

		while(true) {
			float percentDone = Mathf.Clamp01((Time.time - startTime) / duration);
			// Triangle ramp from 0 up to 1 at the midpoint and back to 0: percentDone 0.25 and
			// 0.75 both give 0.5, so the height offset and tilt peak halfway through.
			float halfPercent = percentDone < .5f ? percentDone * 2 : 1 - ((percentDone - .5f) * 2);
			float pEased = Easing.EaseInOut(percentDone, EasingType.Cubic);
			float halfPercentEased = Easing.EaseInOut(halfPercent, EasingType.Cubic);

			Matrix4x4 r = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(pEased * 360, up), Vector3.one);
			Matrix4x4 m = m2 * r * m1Start;
			cameraPos = m.GetColumn(3) + new Vector4(0, 1, 0, 0) * heightMod * halfPercentEased;
			cameraRot = Quaternion.AngleAxis(-panUpAmountDegrees * halfPercentEased, m.GetColumn(0)) * Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
			// Once timeToNight seconds have passed, the second request targets morningTime over
			// the seconds left, about 8.608 s with the defaults.
			if(!triggeredNightScan && Time.time > nightReachTime) {
				float left = endTime - Time.time;
				dayNightControl.AdvanceToTime(morningTime, left, prevDaysPerSecond);
				triggeredNightScan = true;
			}

			// Clamp01 returns exactly 1 once duration has elapsed, so this comparison ends the
			// loop.
			if(percentDone == 1) {
				break;
			}

			yield return null;
		}

		// Releasing both handlers and restoring the saved DaysPerSecond returns camera, input and
		// time speed to how they were before the tent.
		inputStack.StopHandling((ICameraGoalSeeker)this);
		inputStack.StopHandling((IInputStateUpdater)this);
		dayNightControl.DaysPerSecond = prevDaysPerSecond;
	}
	void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget) {
		if(source == this.gameObject) {
			StartCoroutine(TentAnimationCoroutine());
			StartCoroutine(TentCameraCoroutine());
		}
	}

	public void ReceiveTrigger(ITriggerContext context) {
		CustomEvents.FireLockOn(this.gameObject, new LockTarget(transform));
	}
	public bool SeekCameraGoal(ICharacterUpdateContext context, Transform goal, Transform camera) {
		camera.position = cameraPos;
		camera.rotation = cameraRot;
		return true;
	}
	/// <summary>
	/// Runs while this handler is on the input stack, turning off D-pad, action and back input for
	/// the whole sequence.
	/// </summary>
	public void UpdateInputState(IInputStateContext context) {
		context.InputState.DPadInput.Enabled = false;
		context.InputState.ActionButtonInput.Enabled = false;
		context.InputState.BackButtonInput.Enabled = false;
	}
}
