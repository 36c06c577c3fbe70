/*
 * Drives an animal's movement through a string-keyed state machine whose states write moveDir and
 * speed. UpdateVelocityDir advances the machine before it returns moveDir, and UpdateSpeed returns
 * the speed the states left behind. Scared is entered whenever scareTransform comes within
 * scareRadius and is left toward LookAtPlayer only beyond a slightly larger radius. Idle, Roam and
 * LookAtPlayer are otherwise switched by a probability-matrix transition.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArgaliController : FrontBackMoverBase
{
	public Transform scareTransform;
	public Transform targetDestination;
	
	public float scareRadius = 10f;
	public float scareSettleRadiusPercent = 1.1f;
	
	public float walkSpeed = 1f;
	public bool scared = false;
	
	public Vector3 moveDir = Vector3.forward;
	
	public float speed = 0f;
	
	private AudioSource audioSource;
	private StateMachine<ArgaliController> stateMachine = new StateMachine<ArgaliController>();
	private float gruntTime = -1f;
	
	protected override void Start ()
	{	
		base.Start();
		
		if(mover.transform == null) {
			mover.transform = this.transform;
		}		
		if(mover.animator == null) {
			mover.animator = this.GetComponent<Animator>();
		}
		
		// The scare source defaults to the player character's transform.
		if(scareTransform == null) {
			scareTransform = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
		}
		
		mover.rotationTracker.current = mover.transform.rotation;
		moveDir = mover.transform.forward;
		
		stateMachine.RegisterState(new IdleState(),true);
		stateMachine.RegisterState(new RoamState(),false);
		stateMachine.RegisterState(new ScaredState(),false);
		stateMachine.RegisterState(new LookAtPlayerState(),false);
		
		// The list holds three of the four states, matching the three-by-three matrix and the two
		// three-entry arrays below; Scared is absent, and each matrix row sums to 1.
		List<string> states = new List<string>();
		states.Add(ArgaliStates.Idle);
		states.Add(ArgaliStates.Roam);
		states.Add(ArgaliStates.LookAtPlayer);
		
		ProbalisticMatrixTransition<ArgaliController> idleTrans = new ProbalisticMatrixTransition<ArgaliController>(states,			
			new float[][]
				{
				new float[] {0.5f,0.5f,0f},
				new float[] {0.5f,0.5f,0f},
				new float[] {0.45f,0.45f,0.1f},
				},
			new float[] {2f,3f,2f},
			new float[] {5f,6f,6f}
		);
		
		stateMachine.RegisterTransition(new ToScareTransition());
		stateMachine.RegisterTransition(new ScaredOutTransition());
		
		stateMachine.RegisterTransition(idleTrans);
		
		audioSource = this.GetComponent<AudioSource>();
	}
	
	public class ToScareTransition : IStateTransition<ArgaliController>
	{
		public string SourceState {
			get {
				return null;
			}
		}
		
		/// <summary>
		/// Fires from any state but Scared once the mover is closer than scareRadius, for example
		/// at 9.5 with the default 10.
		/// </summary>
		public bool Check (IStateMachineContext<ArgaliController> stateContext, out string gotoState)
		{
			gotoState = null;
			
			if(stateContext.CurrentStateName != ArgaliStates.Scared) {
				float distance = Vector3.Distance(stateContext.ContextData.mover.transform.position,stateContext.ContextData.scareTransform.position);
				if(distance < stateContext.ContextData.scareRadius) {
					gotoState = ArgaliStates.Scared;
					return true;					
				}
			}
			
			return false;
		}
	}
	
	public class ScaredOutTransition : IStateTransition<ArgaliController>
	{
		public string SourceState {
			get {
				return ArgaliStates.Scared;
			}
		}
		
		public bool Check (IStateMachineContext<ArgaliController> stateContext, out string gotoState)
		{
			gotoState = null;
			if(stateContext.CurrentStateName == ArgaliStates.Scared) {
				float distance = Vector3.Distance(stateContext.ContextData.mover.transform.position,stateContext.ContextData.scareTransform.position);				
				// With the defaults the exit radius is 10 * 1.1 = 11, so between 10 and 11 the
				// animal stays Scared instead of flickering in and out at the edge.
				if(distance > stateContext.ContextData.scareRadius*stateContext.ContextData.scareSettleRadiusPercent) {
					gotoState = ArgaliStates.LookAtPlayer;
					return true;					
				}
			}
 			return false;			
		}
	}
	
	public class ScaredState : IState<ArgaliController>
	{
		public string State {
			get {
				return ArgaliStates.Scared;
			}
		}
		
		public void Enter (string previousState, IStateMachineContext<ArgaliController> stateContext)
		{
			// The flee direction points from the scare source to the mover, and the grunt plays
			// once on each entry into Scared.
			Vector3 scareDir = stateContext.ContextData.mover.transform.position - stateContext.ContextData.scareTransform.position;
			stateContext.ContextData.moveDir = scareDir.normalized;
			
			stateContext.ContextData.GruntSfx();
		}
		
		public void Leave (string newState, IStateMachineContext<ArgaliController> stateContext)
		{
		}
		
		public void Update (float time, IStateMachineContext<ArgaliController> stateContext)
		{
			Vector3 scareDir = stateContext.ContextData.mover.transform.position - stateContext.ContextData.scareTransform.position;
			
			// Holds the plain distance, not its square; zeroToOne falls from 1 at the source to 0
			// at scareRadius.
			float sqrDistance = scareDir.magnitude;
			float zeroToOne = 1f - Mathf.Clamp01(sqrDistance/stateContext.ContextData.scareRadius);
			// Squaring eases the speed: at distance 5 of radius 10, 0.5 becomes 0.25 of maxSpeed.
			// At or beyond the radius, the clamp holds the speed at minSpeed + 0.01.
			float speedPercent = Mathf.Pow(zeroToOne,2f);
			
			stateContext.ContextData.moveDir = scareDir.normalized;
			stateContext.ContextData.speed = Mathf.Clamp( stateContext.ContextData.mover.maxSpeed*speedPercent, stateContext.ContextData.mover.minSpeed + 0.01f, stateContext.ContextData.mover.maxSpeed);
		}
	}
	
	public class RoamState : IState<ArgaliController>
	{
		public string State {
			get {
				return ArgaliStates.Roam;
			}
		}
		
		public void Enter (string previousState, IStateMachineContext<ArgaliController> stateContext)
		{
			if(stateContext.ContextData.targetDestination == null) {
				// With no target, the animal turns 35 to 90 degrees left or right of this
				// transform's forward; with a target, it heads at the target using an unnormalised
				// vector.
				float randomAngle = UnityEngine.Random.Range(35f,90f);
				float randomSign = 1f;
				if(UnityEngine.Random.value < 0.5f) {
					randomSign = -1f;
				}
				randomAngle *= randomSign;
				stateContext.ContextData.moveDir = Quaternion.Euler(0f,randomAngle,0f)*stateContext.ContextData.transform.forward;
			}
			else {
				stateContext.ContextData.moveDir = stateContext.ContextData.targetDestination.position-stateContext.ContextData.mover.transform.position;
			}
			stateContext.ContextData.speed = stateContext.ContextData.walkSpeed;
		}
		
		public void Leave (string newState, IStateMachineContext<ArgaliController> stateContext)
		{
		}
		
		public void Update (float time, IStateMachineContext<ArgaliController> stateContext)
		{
		}
	}
	
	public class IdleState : IState<ArgaliController>
	{
		public string State {
			get {
				return ArgaliStates.Idle;
			}
		}
		
		public void Enter (string previousState, IStateMachineContext<ArgaliController> stateContext)
		{
			stateContext.ContextData.speed = 0f;
		}
		
		public void Leave (string newState, IStateMachineContext<ArgaliController> stateContext)
		{
		}
		
		public void Update (float time, IStateMachineContext<ArgaliController> stateContext)
		{
		}
	}
	
	public class LookAtPlayerState : IState<ArgaliController>
	{
		public string State {
			get {
				return ArgaliStates.LookAtPlayer;
			}
		}
		
		public void Enter (string previousState, IStateMachineContext<ArgaliController> stateContext)
		{
			Vector3 playerDiff = stateContext.ContextData.scareTransform.position - stateContext.ContextData.mover.transform.position;
			float lookAtPlayerRad = stateContext.ContextData.scareRadius*2;
			
			// The player is faced and the animal stops only within twice scareRadius; farther
			// away, the previous direction and speed carry over.
			if(playerDiff.sqrMagnitude < lookAtPlayerRad*lookAtPlayerRad) {
				stateContext.ContextData.moveDir = playerDiff.normalized;
				
				stateContext.ContextData.speed = 0f;
			}
			
		}
		
		public void Leave (string newState, IStateMachineContext<ArgaliController> stateContext)
		{
		}
		
		/// <summary>
		/// Keeps turning toward the scare source on each update at any distance, leaving the speed
		/// untouched.
		/// </summary>
		public void Update (float time, IStateMachineContext<ArgaliController> stateContext)
		{
			Vector3 playerDiff = stateContext.ContextData.scareTransform.position - stateContext.ContextData.mover.transform.position;
			stateContext.ContextData.moveDir = playerDiff.normalized;
		}
	}
	
	public class ArgaliStates {
		public static readonly string Idle = "Idle";
		public static readonly string Scared = "Scared";
		public static readonly string Roam = "Roam";
		public static readonly string LookAtPlayer = "LookAtPlayer";
	}
	
	protected override Vector3 UpdateVelocityDir() {
		stateMachine.Update(Time.time,this);
		return moveDir;
	}
	
	protected override float UpdateSpeed() {
		return speed;
	}
	
	/// <summary>
	/// Uses the AudioSource fetched from this object in Start.
	/// </summary>
	public void GruntSfx()
	{
		audioSource.Play();
	}
}
