/*
 * Runs the player's jump as a coroutine. A press accepted by HandleActionButton starts
 * JumpCoroutine, which registers this component with the input stack for the whole jump and writes
 * a parabolic height into localDiff and the camera transforms each frame. The stack's per-frame
 * calls (UpdateCharacterHeight, the offset updaters, UpdateInputState) read those values back.
 * Ground jumps scale with how long the button is held. Landing on a collider tagged "Trampoline"
 * chains a trampoline jump whose strength depends on how near the trampoline's centre the player
 * landed.
 */
using UnityEngine;
using System.Collections;

public class DynamicHeightJumpHandler : MonoBehaviour, IActionButtonHandler, ICharacterHeightUpdater, ICameraOffsetUpdater, ILookAtOffsetUpdater, IInputStateUpdater, ICharacterHeightOffsetBlendUpdater, ICameraGoalSeeker, IMultiUpdater
{
	/// <summary>
	/// Seconds that must pass after the last airborne frame before HandleActionButton accepts
	/// another ground jump.
	/// </summary>
	public float cooldown = 0.8f;
	public float lookAtPercent = 0.8f;
	public float cameraRisePercent = 1.3f;

	/// <summary>
	/// Seconds over which holding the button raises power from 0 to 1. For example, releasing after
	/// 0.05 s gives power 0.5, a local height of Lerp(1, 4, 0.5) = 2.5 and an air time of Lerp(0.5,
	/// 1, 0.5) = 0.75 s.
	/// </summary>
	public float jumpPowerTime = 0.1f;

	public float minLocalHeight = 1.0f;
	public float maxLocalHeight = 4.0f;
	public float minJumpTime = 0.5f;
	public float maxJumpTime = 1.0f;
	/// <summary>
	/// Until this delay has passed, airTime01 stays 0 and a ground jump keeps its start height.
	/// </summary>
	public float timeToAirFromLaunch = 0.125f;
	public float timeToGroundFromLand = 0.25f;

	public float trampMinJumpHeight = 10.0f;
	public float trampMaxJumpHeight = 20.0f;

	public float trampMinJumpTime = 1.0f;
	public float trampMaxJumpTime = 1.5f;

	/// <summary>
	/// How long a chained trampoline jump keeps the character pinned to the trampoline bone before
	/// releasing it into the air.
	/// </summary>
	public float trampFollowTime = 0.0625f;
	public float trampTimeToAirFromLaunch = 0.0833333f;
	public float trampTimeToGroundFromLand = 0.458333f;

	public float trampDownTime = 0.0833333f;

	public float trampJumpPowerOffset = 0.4f; // make trampoline launch easier by automatically giving you a small power boost

	private IInputStack inputStack;
	private ICharacterUpdateContext context;

	private float currentHeightBlend; // allows the above updater to be active even when blending is not fully done

	private bool jumping = false;

	private Animator characterAnimator;

	public JumpDetails defaultJump;
	
	public AudioSource trampolineBounceAudioSource;
	public AudioSource jumpAudioSource;
	public AudioClip sfxJumpUp;
	public AudioClip sfxJumpLand;

	private float localToWorldScale;
	private float worldToLocalScale;

	private int trampsLayerId = -1;
	private int trampsLayerMask = -1;

	private float currentJumpFactor = 0;

	/// <summary>
	/// Set on landing on a trampoline and cleared when the chained jump's follow time ends. While
	/// it is set, UpdateCharacterHeight pins the character to the bounce bone.
	/// </summary>
	private bool trampDown = false;

	private float jumpHeightPercent;
	private float jumpHeightWS;
	private float jumpHeightLocal;

	private float cooldownTime = 0.0f;

	/// <summary>
	/// Vertical jump offset in the parent's space, with x and z kept at 0. JumpCoroutine writes it
	/// and UpdateCharacterHeight returns it.
	/// </summary>
	private Vector3 localDiff;

	private Vector3 startPositionWS;
	/// <summary>
	/// Captured only at the start of a ground jump, so chained trampoline jumps reuse the offsets
	/// from the jump that led onto the trampoline.
	/// </summary>
	private Vector3 startPositionLookAtWSOffset;
	private Vector3 startPositionCameraWSOffset;

	private GameObject[] trampolines;

	private Transform bounceJoinTransform;

	void	Start()
	{
		// The trampoline objects are collected once here, so SetTramp2DObstacleState only toggles
		// trampolines that exist at Start.
		trampsLayerId = LayerMask.NameToLayer("Trampolines");
		trampsLayerMask = 1 << trampsLayerId;
		trampolines = GameObject.FindGameObjectsWithTag ("Trampoline");
	
		inputStack = GlobalInterfaces.Instance.InputStack;
		context = GlobalInterfaces.Instance.CharacterUpdateContext;
		characterAnimator = context.CharacterAnimator;
	}
	
	/// <summary>
	/// Counts up from the reset that happens on every airborne frame and is clamped at cooldown,
	/// where IsCoolingDown turns false.
	/// </summary>
	void Update()
	{
		cooldownTime += Time.deltaTime;
		cooldownTime = Mathf.Clamp (cooldownTime, 0, cooldown);
	}

	void SetTramp2DObstacleState(bool disabled)
	{
		for (int i = 0; i < trampolines.Length; i++) 
		{
			trampolines[i].GetComponent<CircleObstacleBounds>().disable = disabled;
		}
	}

	void OnEnable()
	{
		CustomEvents.TrampJumpAirStart += CustomEvents_TrampJumpAirStart;
	}

	void OnDisable()
	{
		CustomEvents.TrampJumpAirStart -= CustomEvents_TrampJumpAirStart;
	}


	void CustomEvents_TrampJumpAirStart (GameObject player)
	{
	}

	/// <summary>
	/// Runs one jump from launch to landing. trampJump selects the trampoline arc and
	/// trampJumpFactor (0 to 1) sets its strength. A landing on a trampoline ends with this
	/// coroutine starting another instance of itself, so a bounce sequence is a chain of these
	/// coroutines.
	/// </summary>
	private IEnumerator JumpCoroutine (JumpDetails details, IButtonInput buttonInput, bool trampJump = false, float trampJumpFactor = 1)
	{
		if (trampJump) {
			currentJumpFactor = trampJumpFactor;
		} else {
			currentJumpFactor = 0;
		}
		
		jumping = true;
		
		// Trampoline jumps also take over the look-at, camera offset and camera goal. Every
		// registration made here is undone after landing.
		inputStack.StartHandling (this as ICharacterHeightUpdater);
		inputStack.StartHandling (this as ICharacterHeightOffsetBlendUpdater);
		inputStack.StartHandling (this as IInputStateUpdater);

		if (trampJump) {
			Debug.Log ("Tramp Jump Factor: " + trampJumpFactor);
			inputStack.StartHandling (this as ILookAtOffsetUpdater);
			inputStack.StartHandling (this as ICameraOffsetUpdater);
			inputStack.StartHandling (this as ICameraGoalSeeker);
		}

		bool disabledObstacles = false;
		// A chained jump begins while trampDown is still set, so obstacles are disabled at once
		// instead of after a fifth of the air time.
		if (trampDown) {
			SetTramp2DObstacleState (true);
			disabledObstacles = true;
		}
		
		CustomEvents.FireJumpBegin (this.gameObject, details);
		
		// play launch sfx
		jumpAudioSource.clip = sfxJumpUp;
		jumpAudioSource.Play ();
		
		// Power only builds if the button was already down at launch; otherwise jumpPower01 stays
		// 0 and the jump is the minimum one.
		bool jumpButtonHeldDown = buttonInput.IsPressed;
		
		bool jumpPowerCalculated = false;
		
		bool inAir = false;
		bool landed = false;

		bool rising = false;
		bool triggeredLanding = false;

		bool landedOnTrampoline = false;

		float startTime = Time.time;
		
		float jumpPower01 = 0;

		float landPercent = 0;
		float landPercentTramp = 0;

		float ellapsed = 0;
		
		float airEllapsed = 0;
		float airTime01 = 0;
		float jumpAirTimeTotal = minJumpTime;
		float airStartTime = 0;
		
		jumpHeightLocal = 0;
		jumpHeightWS = 0;
		jumpHeightPercent = 0;
		localToWorldScale = Utils.GetLocalToWorldScale (context.CharacterTransform);
		worldToLocalScale = Utils.GetLocalToWorldScale (context.CharacterTransform);
		startPositionWS = context.CharacterTransform.position;

		if (!trampJump) {
			startPositionLookAtWSOffset = context.CameraLookAtTransform.position - context.CharacterTransform.position;
			startPositionCameraWSOffset = context.CameraOffsetTransform.position - context.CharacterTransform.position;
		}
		
		Vector3 up = Vector3.up;

		if (trampJump) {
			trampolineBounceAudioSource.Play ();
			characterAnimator.SetTrigger ("Tramp Jump Up");

			// Waits trampFollowTime while the character rides the bone. It then re-reads the arc's
			// start position and sets inAir directly, so the timeToAirFromLaunch check never
			// applies to trampoline jumps.
			while (!inAir) {
				if (trampDown) {
					float percent = Mathf.Clamp01 ((Time.time - startTime) / trampFollowTime);
					if (percent == 1) {
						Debug.Log ("Release trampoline bone follow");
						inAir = true;
						rising = true;
						trampDown = false;
						airStartTime = Time.time;

						startPositionWS = context.CharacterTransform.position;
						break;
					}
				}
				yield return null;
			}
		} else {
			characterAnimator.SetTrigger("Jump");
		}

		
		while (true)
		{
			ellapsed = Time.time - startTime;
			
			if (!inAir && ellapsed >= timeToAirFromLaunch)
			{
				inAir = true;
				airStartTime = Time.time;
				context.CharacterAnimator.SetBool("In Air", true);
			}
			
			if (inAir) {
				airEllapsed = Time.time - airStartTime;
			}
			
			currentHeightBlend = 1.0f;
			
			// Power is locked at full power, on release, or once jumpPowerTime passes if the
			// button was not held. Until it is locked, the height and air time below grow each
			// frame, so the arc stretches while the button is held.
			if (!jumpPowerCalculated)
			{
				if (jumpButtonHeldDown)
				{
					if (buttonInput.IsPressed)
					{
						jumpPower01 = Mathf.Clamp01 (ellapsed / jumpPowerTime);
						
						if (jumpPower01 == 1.0f)
						{
							Debug.Log ("Calculated Jump Power (max out): " + jumpPower01);
							jumpPowerCalculated = true;
						}
					}
					else
					{
						jumpButtonHeldDown = false;
						jumpPowerCalculated = true;
						Debug.Log ("Calculated Jump Power (release early): " + jumpPower01);
					}
				}
				else if (ellapsed > jumpPowerTime)
				{
					jumpPowerCalculated = true;
					Debug.Log ("Calculated Jump Power (times up): " + jumpPower01);
				}
			}
			
			if (!trampJump) {
				jumpHeightLocal = Mathf.Lerp (minLocalHeight, maxLocalHeight, jumpPower01);
			} else {
				jumpHeightLocal = Mathf.Lerp (trampMinJumpHeight, trampMaxJumpHeight, trampJumpFactor);
			}

			jumpHeightWS = jumpHeightLocal * localToWorldScale;
			

			if (!trampJump) {
				jumpAirTimeTotal = Mathf.Lerp (minJumpTime, maxJumpTime, jumpPower01);
			} else {
				jumpAirTimeTotal = Mathf.Lerp (trampMinJumpTime, trampMaxJumpTime, trampJumpFactor);
			}
						
			landPercent = timeToGroundFromLand / jumpAirTimeTotal;
			landPercentTramp = trampTimeToGroundFromLand / jumpAirTimeTotal;

			airTime01 = airEllapsed / jumpAirTimeTotal;
			
			if (airTime01 < 0)
			{
				airTime01 = 0;
			}

			rising = airTime01 < 0.5f;
			
			if (airTime01 > 0.2 && !disabledObstacles)
			{
				disabledObstacles = true;
				SetTramp2DObstacleState(true);
			}

			// t runs from -1 at take-off to 1 at the end of the air time, and 1 - t² peaks at 1
			// halfway. For example, airTime01 0.75 gives t 0.5 and 0.75 of jumpHeightWS. After the
			// full air time the percentage turns negative, which lets the character drop onto
			// lower ground.
			float t = airTime01 * 2 - 1;
			
			jumpHeightPercent = 1 - Mathf.Abs (t * t);
			
			CalculateLookAtOffset (context);
			CalculateCameraOffset (context);
			
			if (inAir) {
				// With no hit, nothing lands this frame and the arc keeps extending.
				RaycastHit? hit = Utils.RaycastWorldAndMask (context.CharacterTransform.position, Vector3.down, trampsLayerMask, 1000f, 1000000f);
				if (hit != null) {
					bool hitWasTramp = hit.Value.collider.CompareTag("Trampoline");
					
					// convert the percent back to the position Y, then convert to t-space.
					
					
					Debug.DrawLine (context.CharacterTransform.position, hit.Value.point, Color.cyan);
					Debug.DrawLine (startPositionWS, hit.Value.point, Color.cyan);
					Debug.DrawLine (startPositionWS, context.CharacterTransform.position, Color.cyan);
					
						
					
					// trigger land animation
					
					float groundP = (hit.Value.point.y - startPositionWS.y) / jumpHeightWS;
					// Inverts the parabola: the ground's height fraction groundP is reached where
					// 1 - t² = groundP. Ground level with the start gives groundP 0 and groundT 1.
					float groundT = Mathf.Sqrt (1 - groundP);
					
					// The lead time is doubled because t spans 2 per unit of airTime01. For the
					// minimum jump (0.5 s, landPercent 0.5), triggerT is 0, so the land animation
					// starts at the apex. For the maximum jump (1.0 s, 0.25), it is 0.5, a quarter
					// second before touchdown.
					float triggerT = groundT - landPercent * 2;
					if (hitWasTramp) {
						triggerT = groundT - landPercentTramp * 2;
					}
					
					if (t > triggerT && !triggeredLanding) {
						if (!hitWasTramp) {
							context.CharacterAnimator.SetTrigger ("Jump Land");
						} else {
							context.CharacterAnimator.SetTrigger ("Tramp Jump Land");
						}

						Debug.Log ("Raycast Jump Land Trigger");
						triggeredLanding = true;
						
					}
					
					// Landing needs both contact and the descending half of the arc, so touching
					// ground while rising does not end the jump. If the timed trigger never fired,
					// the animation trigger is sent here.
					if (context.CharacterTransform.position.y <= hit.Value.point.y + 0.001f && !rising) {
						if (!triggeredLanding) {
							if (!hitWasTramp) {
								context.CharacterAnimator.SetTrigger ("Jump Land");
							} else {
								context.CharacterAnimator.SetTrigger ("Tramp Jump Land");
							}
							
							Debug.LogWarning ("Raycast Jump Land Trigger, already hit ground...fallback trigger");
							triggeredLanding = true;
						}

						landed = true;
						inAir = false;

						context.CharacterAnimator.SetBool("In Air", false);
						
						// if we hit the tramp, prepare the bounce
						if (hit.Value.collider.gameObject.CompareTag("Trampoline")) {
							bounceJoinTransform = hit.Value.collider.gameObject.GetComponent<TransformToFollow>().transformToFollow;
							
							landedOnTrampoline = true;
							Debug.Log ("Landed on Trampoline!");

							Vector3 trampPosProjected = Vector3.ProjectOnPlane(hit.Value.collider.gameObject.transform.position, Vector3.up);
							Vector3 charPosProjected = Vector3.ProjectOnPlane(context.CharacterTransform.position, Vector3.up);
							float distToCenter = (charPosProjected - trampPosProjected).magnitude;

							
							// Power falls linearly over 2 units from the trampoline's centre, then
							// the offset is added. For example, landing 1 unit out gives factor
							// 0.9, so the next jump rises Lerp(10, 20, 0.9) = 19 over 1.45 s.
							// Landing 2 or more units out still gives 0.4.
							float rawPower = 1.0f - Mathf.Clamp01( distToCenter / 2.0f);
							float scaledPower = Mathf.Clamp01(rawPower + trampJumpPowerOffset);
							trampJumpFactor = scaledPower;

							Animator trampAnimator = hit.Value.collider.gameObject.transform.parent.GetComponent<Animator>();
							trampAnimator.SetTrigger("Bounce");
						}
					}
				}

				cooldownTime = 0;
			}

			// Only y matters: the point is taken at the parent's own x and z, so the horizontal
			// terms cancel in local space.
			Vector3 wsPos = jumpHeightPercent * jumpHeightWS * up + startPositionWS;

			localDiff = context.CharacterTransform.parent.worldToLocalMatrix.MultiplyPoint (new Vector3 (context.CharacterTransform.parent.position.x, wsPos.y, context.CharacterTransform.parent.position.z));
			localDiff.Set (0, localDiff.y, 0);
			
			if (landed) {
				break;
			}

			yield return null;
		}


		if (landedOnTrampoline) {
			float downStart = Time.time;
			trampDown = true;
			
			while (true) {
				float percent = Mathf.Clamp01 ((Time.time - downStart) / trampDownTime);
				
				if (percent == 1) {

					break;
				}
				
				yield return null;
			}
		}

		// The chained jump disables the obstacles again at once, because trampDown is still set.
		SetTramp2DObstacleState (false);

		// The chained jump starts after this pass stops handling; jumping stays true across
		// bounces so no new ground jump can begin.
		if (!landedOnTrampoline) {
			jumping = false;
		}
		
		inputStack.StopHandling (this as ICharacterHeightUpdater);
		inputStack.StopHandling (this as ICharacterHeightOffsetBlendUpdater);
		inputStack.StopHandling( this as IInputStateUpdater);
		
		if (trampJump) {
			inputStack.StopHandling (this as ILookAtOffsetUpdater);
			inputStack.StopHandling (this as ICameraOffsetUpdater);
			inputStack.StopHandling (this as ICameraGoalSeeker);
		}
		
		CustomEvents.FireJumpEnd (this.gameObject, details);
		
		// play landing sfx
		jumpAudioSource.clip = sfxJumpLand;
		jumpAudioSource.Play ();

		if (landedOnTrampoline) {
			// Passes the factor computed at landing, not the one this jump used.
			StartCoroutine (JumpCoroutine (defaultJump, buttonInput, true, trampJumpFactor));
		}
	}

	private bool IsCoolingDown()
	{
		return cooldownTime < cooldown;
	}

	/// <summary>
	/// Starts a ground jump only when no jump is running, the button is enabled and pressed, and
	/// the cooldown has ended. It returns true whether or not a jump started.
	/// </summary>
	public bool HandleActionButton (ICharacterUpdateContext context, IButtonInput buttonInput)
	{
		if (!jumping)
		{
			if (buttonInput.Enabled && buttonInput.IsPressed && !IsCoolingDown())
			{
				StartCoroutine (JumpCoroutine (defaultJump, buttonInput));
			}
		}
		
		return true;
	}
	
	public ActionButtonIcon UpdateActionButtonIcon (ICharacterUpdateContext context)
	{
		return ActionButtonIcon.Jump;
	}
	
	public Vector3 UpdateCharacterHeight (ICharacterUpdateContext context)
	{
		// Normally returns localDiff, clamped so the character never goes below its parent. While
		// trampDown is set, it moves the height transform's world y onto the bounce bone and
		// returns the resulting local position, so the stack leaves the transform there.
		if (!trampDown) {
			if (localDiff.y <= 0) {
				localDiff.y = 0;
			}
			return localDiff;
		} else {
			// position = position of the tramp
			context.CharacterHeightTransform.position = new Vector3(context.CharacterHeightTransform.position.x, bounceJoinTransform.position.y, context.CharacterHeightTransform.position.z);
		}
		return context.CharacterHeightTransform.localPosition;
	}

	public float UpdateCharacterHeightOffsetBlend (ICharacterUpdateContext context)
	{
		return currentHeightBlend;
	}
	
	public void SetInputStack (IInputStack inputStack)
	{
		this.inputStack = inputStack;
	}

	private Vector3 lookAtOffset;
	private Vector3 cameraOffset;

	private void CalculateLookAtOffset (ICharacterUpdateContext context)
	{
		// Raises the look-at target by lookAtPercent of the current height. For example, at the
		// apex of a 4-unit world jump, 0.8 puts it 3.2 above its start.
		float heightWSy = startPositionWS.y + startPositionLookAtWSOffset.y + jumpHeightPercent * jumpHeightWS * lookAtPercent;
		
		Vector3 gapWS = context.CameraLookAtTransform.position;
		gapWS.y = heightWSy;
		
		context.CameraLookAtTransform.position = gapWS;

		lookAtOffset = context.CameraLookAtTransform.localPosition;
	}

	private void CalculateCameraOffset (ICharacterUpdateContext context)
	{
		// Uses cameraRisePercent, so at 1.3 the camera climbs further than the character.
		float heightWSy = startPositionWS.y + startPositionCameraWSOffset.y + jumpHeightPercent * jumpHeightWS * cameraRisePercent;
		
		Vector3 gapWS = context.CameraOffsetTransform.position;
		gapWS.y = heightWSy;
		
		context.CameraOffsetTransform.position = gapWS;
		cameraOffset = context.CameraOffsetTransform.localPosition;
	}

	public Vector3 LookAtOffsetUpdater (ICharacterUpdateContext context)
	{
		return lookAtOffset;
	}

	public Vector3 CameraOffsetUpdater (ICharacterUpdateContext context)
	{
		return cameraOffset;
	}

	/// <summary>
	/// Snaps the camera to the goal on each call, with no smoothing.
	/// </summary>
	public bool SeekCameraGoal (ICharacterUpdateContext context, Transform goal, Transform camera)
	{
		camera.position = goal.position;
		camera.rotation = goal.rotation;
		
		return true;
	}

	/// <summary>
	/// Because jumping stays true across a bounce chain, background drag stays off for every
	/// chained trampoline jump as well.
	/// </summary>
	public void UpdateInputState (IInputStateContext context)
	{
		context.InputState.BackgroundDrag.Enabled = !this.jumping;
	}

}
