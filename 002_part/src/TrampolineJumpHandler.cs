/*
 * Runs a parabolic jump as a coroutine, started by a trigger or restarted by a trampoline landing.
 * For the whole jump the component registers itself on the input stack as the height, height
 * blend, look-at and camera offset updater. Those callbacks read the fields the coroutine updates
 * each frame. After takeoff, a downward raycast against the trampoline layer decides when and
 * where the character lands. A trampoline landing holds the character on the trampoline's bounce
 * joint, then starts the next jump with a power based on how near the center it landed.
 */
using UnityEngine;
using System.Collections;

public class TrampolineJumpHandler : MonoBehaviour, ITriggerReceiver, ICharacterHeightUpdater, ICameraOffsetUpdater, ILookAtOffsetUpdater, ICharacterHeightOffsetBlendUpdater {

	public bool jumping = false;
	public bool inAir = false;
	public bool rising = false;
	public float airProgress = 0f;
	public float heightPercent = 0f;
	public float maxTrampDown = 0f;
	public float currentJumpFactor = 0f;

	/// <summary>
	/// Arc parameter running from -1 at takeoff to 1 at the end of the arc; height is 1 - t², so
	/// the peak is at t = 0.
	/// </summary>
	public float t = -1f;

	public float maxHeight = 10f;
	public float powerOffset = 0.5f;
	public float maxJumpTime = 3f;
	public float airStartTime = 0.083333336f;
	public float landingTriggerToGroundTime = 0.45833334f;
	public float delayFactor = 0.5f;
	public float trampDownTime = 0.083333336f;
	public float lookAtPercent = 0.5f;
	public float cameraRisePercent = 0.5f;
	public float nonTrampJumpFactor = 0.5f;
	public float startTimebackup = 0.1f;

	int trampsLayerId = -1;
	int trampsLayerMask = -1;
	Vector3 jumpStartPositionWS = Vector3.zero;

	float maxHeightWS = 0f;
	float localToWorldScale = 0f;
	float worldToLocalScale = 0f;
	/// <summary>
	/// Set while the character rides a pressed trampoline and still set when a bounce starts the
	/// next jump, which then disables obstacles at once and takes off by timeout.
	/// </summary>
	bool trampDown = false;
	Transform bounceJoinTransform = null;

	IInputStack inputStack = null;
	ICharacterUpdateContext context = null;
	GameObject[] trampolines = null;


	// Use this for initialization
	void Start () {
		trampsLayerId = LayerMask.NameToLayer( "Trampolines" );
		// Single-layer mask for the downward landing raycast.
		trampsLayerMask = 1 << trampsLayerId;

		inputStack = GlobalInterfaces.Instance.InputStack;
		context = GlobalInterfaces.Instance.CharacterUpdateContext;

		trampolines = GameObject.FindGameObjectsWithTag("Trampoline");
	}

	/// <summary>
	/// Every object tagged Trampoline must carry a CircleObstacleBounds, or GetComponent returns
	/// null and this throws.
	/// </summary>
	void SetTramp2DObstacleState(bool disabled) {
		for ( int i = 0; i < trampolines.Length; i++ ) {
			trampolines[i].GetComponent<CircleObstacleBounds>().disable = disabled;
		}
	}

	void OnEnable() {
		CustomEvents.TrampJumpAirStart += new CustomEvents.PlayerAnimationEventDelegate(CustomEvents_TrampJumpAirStart);
	}

	void OnDisable() {
		CustomEvents.TrampJumpAirStart -= new CustomEvents.PlayerAnimationEventDelegate(CustomEvents_TrampJumpAirStart);
	}

	/// <summary>
	/// Animation event that ends the takeoff wait for jumps not started from a pressed trampoline.
	/// </summary>
	void CustomEvents_TrampJumpAirStart(GameObject player) {
		inAir = true;
		rising = true;
	}


	IEnumerator TrampJumpCoroutine(float jumpFactor) {

		if ( Debug.isDebugBuild ) {
			Debug.Log("SuperJumpCoroutine() started");
		}

		bool disabledObstacles = false;
		if ( trampDown ) {
			SetTramp2DObstacleState(true);
			disabledObstacles = true;
		}

		currentJumpFactor = jumpFactor;

		// Example: maxHeight 10, world scale 1 and jumpFactor 0.5 give a 5-unit peak and, with
		// maxJumpTime 3, a 1.5 s jump.
		jumpStartPositionWS = context.CharacterTransform.position;
		localToWorldScale = Utils.GetLocalToWorldScale(context.CharacterTransform);
		worldToLocalScale = Utils.GetWorldToLocalScale(context.CharacterTransform);
		maxHeightWS = maxHeight * localToWorldScale;
		maxHeightWS = maxHeightWS * jumpFactor;

		float jumpTime = jumpFactor * maxJumpTime;

		context.CharacterAnimator.SetTrigger("Tramp Jump Up");
		inputStack.StartHandling((ICharacterHeightUpdater)this);
		inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);
		inputStack.StartHandling((ILookAtOffsetUpdater)this);
		inputStack.StartHandling((ICameraOffsetUpdater)this);

		inAir = false;
		rising = false;
		jumping = true;
		airProgress = 0f;
		t = -1f;
		heightPercent = 0f;
		float startTime = Time.time;

		// Waits for the air-start animation event; after a bounce it instead takes off once
		// airStartTime has passed.
		while ( !inAir ) {			
			if ( trampDown ) {
				float percent = Mathf.Clamp01( (Time.time - startTime) / airStartTime );
				if ( percent == 1f ) {
					if ( Debug.isDebugBuild ) {
						Debug.Log("Release trampoline bone follow");
					}
					
					inAir = true;
					rising = true;
					trampDown = false;

					break;
				}
			}
			
			yield return null;
		}
		
		// Backdating by startTimebackup means that, for a 1.5 s jump, the first frame already has
		// airProgress 0.1/1.5 ≈ 0.067, so t ≈ -0.87.
		float jumpStart = Time.time - startTimebackup; 
		// Landing animation lead as a fraction of the jump: 0.458/1.5 ≈ 0.31 of the arc, which is
		// 0.61 in t units.
		float landPercent = landingTriggerToGroundTime / jumpTime;

		bool triggeredLanding = false;
		bool landedOnTrampoline = false;
		float trampJumpPower = 1f;
		trampDown = false;

		while ( inAir ) {			
			airProgress = (Time.time - jumpStart) / jumpTime;
			t = (airProgress * 2f) - 1f;
			heightPercent = 1f - Mathf.Abs((t*t));
			rising = airProgress < 0.5f;

			// Past 20% of the arc, obstacle bounds on every trampoline are switched off if a
			// bounce has not already done so.
			if ( airProgress > 0.2 && !disabledObstacles ) {
				disabledObstacles = true;
				SetTramp2DObstacleState(true);
			}

			RaycastHit? hit = Utils.RaycastWorldAndMask(context.CharacterTransform.position, Vector3.down, trampsLayerMask, 1000f, 1e+06f);

			if ( hit.HasValue ) {
				Debug.DrawLine( context.CharacterTransform.position, hit.Value.point, Color.cyan );
				Debug.DrawLine( jumpStartPositionWS, hit.Value.point, Color.cyan );
				Debug.DrawLine( jumpStartPositionWS, context.CharacterTransform.position, Color.cyan );

				// Ground height as a fraction of peak height; solving 1 - t² = groundP on the
				// falling side gives groundT. Ground level with the start gives groundP 0 and
				// groundT 1, and for a 1.5 s jump startT ≈ 0.39.
				float groundP = (hit.Value.point.y - jumpStartPositionWS.y) / maxHeightWS;
				float groundT = Mathf.Sqrt(1f - groundP);
				float startT = groundT - (landPercent * 2f);

				{
					if ( t > startT && !triggeredLanding ) {				
						context.CharacterAnimator.SetTrigger("Tramp Jump Land");
					
						if ( Debug.isDebugBuild ) {
							Debug.Log("Raycast Land Trigger");
						}
						triggeredLanding = true;
					}	
				}

				if ( t >= groundT ) {
					inAir = false;

					// Only a collider tagged Trampoline bounces; it needs a TransformToFollow, and
					// its parent needs an Animator.
					if ( hit.Value.collider.gameObject.CompareTag( "Trampoline" ) ) {
						bounceJoinTransform = hit.Value.collider.gameObject.GetComponent<TransformToFollow>().transformToFollow;

						landedOnTrampoline = true;
						if ( Debug.isDebugBuild ) {
							Debug.Log("Landed on Trampoline!");
						}

						Vector3 trampPosProjected = Vector3.ProjectOnPlane(hit.Value.collider.gameObject.transform.position,Vector3.up);
						Vector3 charPosProjected = Vector3.ProjectOnPlane(context.CharacterTransform.position,Vector3.up);
						float distToCenter = (charPosProjected - trampPosProjected).magnitude;
						// Power falls from 1 at the center to 0 at 2 units out, then powerOffset
						// lifts it: 1 unit out gives 0.5 + 0.5 = 1, and 2 or more units gives 0.5.
						float rawPower = 1f - Mathf.Clamp01(distToCenter / 2f);
						float scaledPower = Mathf.Clamp01( rawPower + powerOffset );
						trampJumpPower = scaledPower;

						Animator trampAnimator = hit.Value.collider.gameObject.transform.parent.GetComponent<Animator>();
						trampAnimator.SetTrigger("Bounce");
					}				
				}

			}

			// With no trampoline below, the jump ends when the full arc is done, back at start
			// height.
			if ( !hit.HasValue && t >= 1f ) {
				inAir = false;
			}

			yield return null;
		}
		
		// Keeps trampDown set for trampDownTime so UpdateCharacterHeight follows the bounce joint.
		if ( landedOnTrampoline ) {
			float downStart = Time.time;
			trampDown = true;

			while(true) {
				float percent = Mathf.Clamp01( (Time.time - downStart) / trampDownTime );
				if ( percent == 1f ) {
					break;
				}

				yield return null;
			}
		}

		inputStack.StopHandling((ICharacterHeightUpdater)this);
		inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);
		inputStack.StopHandling((ILookAtOffsetUpdater)this);
		inputStack.StopHandling((ICameraOffsetUpdater)this);

		inAir = false;
		rising = false;
		jumping = false;

		if ( Debug.isDebugBuild ) {
			Debug.Log("SuperJumpCoroutine() ended");
		}

		SetTramp2DObstacleState(false);

		if ( landedOnTrampoline ) {
			// The follow-up jump uses the landing power as its jumpFactor, so its height and
			// duration scale with it.
			StartCoroutine(TrampJumpCoroutine( trampJumpPower ));
		}
	}


	// --- CHARACTER HEIGHT ---
	public Vector3 UpdateCharacterHeight( ICharacterUpdateContext context ) {
		// In the air, the target world height is moved into the parent's space, and only its y
		// value, floored at zero, is returned.
		if ( !trampDown ) {
			Vector3 updatedLocal;
			
			Transform parent = context.CharacterTransform.parent;
			Matrix4x4 worldToLocalMatrix = parent.worldToLocalMatrix;
			updatedLocal = worldToLocalMatrix.MultiplyPoint(new Vector3(parent.position.x, (jumpStartPositionWS.y + (heightPercent*maxHeightWS)), parent.position.z));

			if ( updatedLocal.y < 0f ) {
				updatedLocal.y = 0f;
			}
			
			return Vector3.up * updatedLocal.y;

		} else {
			// On a pressed trampoline, the offset follows the bounce joint's height above the
			// parent, in local units, scaled by the jump factor.
			Transform parent = context.CharacterTransform.parent;
			float trampPosY = bounceJoinTransform.position.y - parent.position.y;
			return Vector3.up * trampPosY * worldToLocalScale * currentJumpFactor;
		}
	}


	// --- CHARACTER BLEND ---
	public float UpdateCharacterHeightOffsetBlend( ICharacterUpdateContext context ) {
		return 1f;
	}

	// --- ITriggerReceiver ---

	public void ReceiveTrigger( ITriggerContext context ) {
		// A trigger during a jump is ignored; otherwise it starts the weaker non-trampoline jump.
		if ( !jumping ) {
			StartCoroutine(TrampJumpCoroutine( nonTrampJumpFactor ));
		}
	}


	// --- CHARACTER LOOK OFFSET ---
	public Vector3 LookAtOffsetUpdater( ICharacterUpdateContext context ) {
		// maxHeightWS already holds one jumpFactor, so the rise scales with its fourth power:
		// factor 0.5 gives 0.0625 of the scaled maxHeight times lookAtPercent.
		float trueWorldY = (jumpStartPositionWS.y + (heightPercent*maxHeightWS * lookAtPercent * currentJumpFactor * currentJumpFactor * currentJumpFactor));
		
		Transform parent = context.CharacterTransform.parent;
		Vector3 updatedLocal;
		Matrix4x4 worldToLocalMatrix = parent.worldToLocalMatrix;
		updatedLocal = worldToLocalMatrix.MultiplyPoint(new Vector3(parent.position.x, trueWorldY, parent.position.z));
		
		return Vector3.up * updatedLocal.y;		
	}


	public Vector3 CameraOffsetUpdater( ICharacterUpdateContext context ) {
		// Recomputed from t in local units, without the world scale. At the peak with factor 0.5:
		// 10 × 1 × 0.5 × 0.125 = 0.625.
		float heightPercent = 1f - Mathf.Abs((t*t));
		return Vector3.up * (maxHeight * heightPercent * cameraRisePercent * currentJumpFactor * currentJumpFactor * currentJumpFactor);
	}
}
