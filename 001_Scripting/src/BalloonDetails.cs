/*
 * Per-ride state for a character lifted by a balloon, advanced by each Update call using Time.time
 * measured from startTime, which Start resets. Elapsed time runs through a grab phase, then a
 * rise, then, after a pop, a fall that fires the Fall and Land animator triggers; Update returns
 * false once height reaches zero.
 */
using UnityEngine;

public class BalloonDetails {

	public float startTime = Time.time;
	public float grabAnimationTime = 1.5f;
	public float landAnimationTime = 1.5f;
	public float risingStartTime = 1.5f;
	
	public float maxHeight = 2500f;
	public float popHeight = 2500f;
	public float popHeightPercent = 1f;
	public float popTime;

	public float riseSpeed = 300f;
	public float fallAcceleration = 300f;
	public float maxfallSpeed = 600f;
	public float fallSpeed;

	public bool balloonGrabbed;

	public bool rising;
	public bool falling;
	public bool landingAnimationTriggered;

	public bool done = false;

	public float heightPercent = 0f;
	public float height = 0f;

	public GameObject balloonObject;
	public GameObject characterObject;

	public IController cameraFOVController = new ConstantController (60f);
	public IController cameraHeightController = new ConstantController (0f);

	public BalloonDetails(GameObject characterObject, GameObject balloonObject) {
		this.characterObject = characterObject;
		this.balloonObject = balloonObject;
	}

	public bool Update (float time, bool pop)
	{
		// Height the current fall speed would cover during the landing animation, e.g. 600 × 1.5 =
		// 900, so Land fires that far above the ground.
		float landFallSpeed = fallSpeed * landAnimationTime;
		float dur = Time.time - startTime;
		float durRising = Time.time - startTime - risingStartTime;

		if (dur <= grabAnimationTime) {
			balloonGrabbed = false;
		} else {
			if (!balloonGrabbed) {
				balloonGrabbed = true;
				rising = true; 
			}
			if (rising) {
				// Height grows linearly from risingStartTime, e.g. 2 s × 300 = 600, and is capped
				// at maxHeight 2500 after about 8.3 s.
				height =
					Mathf.Clamp(riseSpeed * durRising, 0f, maxHeight);
			} else {
				fallSpeed += fallAcceleration * Time.deltaTime;
				fallSpeed = Mathf.Clamp (fallSpeed, 0f, maxfallSpeed);
				height -= Mathf.Clamp(fallSpeed * Time.deltaTime, 0f, maxHeight);
			}
			heightPercent = height / maxHeight;

			// A pop counts only while rising; it records the pop point and switches to falling.
			if (rising && pop) {
				popHeight = height;
				popTime = Time.time;
				popHeightPercent = heightPercent;
				rising = false;
				falling = true;
				characterObject.GetComponent<Animator> ().SetTrigger ("Fall");
			}

			if (falling && !landingAnimationTriggered && height <= landFallSpeed) {
				landingAnimationTriggered = true;
				characterObject.GetComponent<Animator> ().SetTrigger ("Land");
			}

			if (falling && height <= 0) {
				done = true;
				height = 0;
				heightPercent = 0;
				return false;
			}
		}

		return true;
	}

	public void Start(float time) {
		startTime = time;
	}
}
