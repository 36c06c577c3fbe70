/*
 * Drives a yak NPC on top of FrontBackMoverBase by running a state machine of Idle, Roam and
 * Drinking states whenever the base mover asks for a direction. States write MoveDir and
 * MoveSpeed, which UpdateVelocityDir and UpdateSpeed hand back to the base class. State changes
 * come from one ProbalisticMatrixTransition built in Awake from per-state probability rows that
 * switch when the player is within playerRadius. Sound is split three ways: a delayed idle grunt
 * played from Update, a one-shot drink clip, and a looping walk clip. The walk loop is started and
 * stopped by movement events for this yak's own mover.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class YakController : FrontBackMoverBase {
    /// <summary>
    /// Row tables are built lazily on first use and shared by every yak through these static
    /// fields.
    /// </summary>
    static float[][] idleProbabilities;
    static float[][] roamProbabilities;
    static float[][] drinkingProbabilities;

    public class YakStates {
        public static readonly string Idle = "Idle";
        public static readonly string Drinking = "Drinking";
        public static readonly string Roam = "Roam";
    }

    public class IdleState : IState<YakController> {
        public string State { get { return YakStates.Idle; } }

        public void Enter(string previousState, IStateMachineContext<YakController> stateContext) {
            stateContext.ContextData.NPCAnimator.SetBool("Moving", false);
            stateContext.ContextData.MoveSpeed = 0f;
            // GruntSfx only schedules a grunt; Update plays it once the scheduled time passes.
            stateContext.ContextData.GruntSfx();
        }

        public void Leave(string newState, IStateMachineContext<YakController> stateContext) {}

        public void Update(float time, IStateMachineContext<YakController> stateContext) {
            stateContext.ContextData.MoveSpeed = 0;
        }
    }

    public class DrinkingState : IState<YakController> {
        public string State { get { return YakStates.Drinking; } }

        public void Enter(string previousState, IStateMachineContext<YakController> stateContext) {
            stateContext.ContextData.NPCAnimator.SetBool("Moving", false);
            stateContext.ContextData.NPCAnimator.SetTrigger("Drinking");
            stateContext.ContextData.MoveSpeed = 0f;
            stateContext.ContextData.DrinkSfx();
        }

        public void Leave(string newState, IStateMachineContext<YakController> stateContext) {}

        public void Update(float time, IStateMachineContext<YakController> stateContext) {
            stateContext.ContextData.MoveSpeed = 0;
        }
    }

    public class RoamState : IState<YakController> {
        protected ITimeToStayInState timeToStayInState;
        private float timestamp;
        protected float maxInclineAngle = 15;

        public RoamState(ITimeToStayInState timeToStayInState, float maxInclineAngle) {
            this.timeToStayInState = timeToStayInState;
            this.maxInclineAngle = maxInclineAngle;
        }

        public virtual string State { get { return YakStates.Roam; } }

        public virtual void Enter(string previousState, IStateMachineContext<YakController> stateContext) {
            timestamp = Time.time;

            stateContext.ContextData.NPCAnimator.SetBool("Moving", true);

            // With no destination, turns a random 35 to 90 degrees left or right of the current
            // forward; a roll of 50 with sign -1 gives a -50 degree yaw.
            if (stateContext.ContextData.targetDestination == null) {
                float angle = UnityEngine.Random.Range(35f, 90f);
                float sign = 1;
                if (UnityEngine.Random.value < 0.5f) {
                    sign = -1;
                }

                angle *= sign;
                stateContext.ContextData.MoveDir = Quaternion.Euler(0, angle, 0) * stateContext.ContextData.transform.forward;
            } else {
                // Aims straight at the destination; the vector is not normalized and keeps any
                // height difference.
                stateContext.ContextData.MoveDir = stateContext.ContextData.targetDestination.position - stateContext.ContextData.mover.transform.position;
            }

            stateContext.ContextData.MoveSpeed = stateContext.ContextData.WalkSpeed;
        }

        public void Leave(string newState, IStateMachineContext<YakController> stateContext) {
            // Replaces the roam direction with the facing the mover has actually reached, so the
            // next state does not keep turning toward the old target.
            stateContext.ContextData.MoveDir = stateContext.ContextData.mover.rotationTracker.current * Vector3.forward;
        }

        public void Update(float time, IStateMachineContext<YakController> stateContext) {
            stateContext.ContextData.MoveSpeed = stateContext.ContextData.WalkSpeed;

            // frontHit and backHit must both hold values here; the vector runs from the back
            // ground contact to the front one.
            Vector3 up = stateContext.ContextData.frontHit.Value.point - stateContext.ContextData.backHit.Value.point;
            // Coincident hits give no slope to measure.
            if (Utils.CloseToZeroFast(up, 1e-06f)) {
                return;
            }

            Vector3 forwardProjected = Vector3.ProjectOnPlane(up, Vector3.up);

            // Normalized in there making retrieving a normalized angle unnecessary
            float angle = Vector3.Angle(up, forwardProjected);
            if (up.y > 0f && angle > maxInclineAngle) {
                // Only a steep uphill cuts the roam short by zeroing the remaining time in state;
                // downhill slopes of any steepness are walked.
                timeToStayInState.TimeToStayInCurrentState = 0;
            }
        }
    }

    public Transform playerTransform;
    public Transform targetDestination;

    public float playerRadius = 5f;
    public float maxInclineAngle = 15f;
    public float runSpeed = 10;
    public float walkSpeed = 3;

    StateMachine<YakController> stateMachine = new StateMachine<YakController>();

    Vector3 moveDir = Vector3.forward;
    float moveSpeed;
    AudioSource audioSource;

    public AudioClip drinkSfx;
    public AudioClip idleGrunt1;
    public AudioClip idleGrunt2;
    public AudioClip walk;
    /// <summary>
    /// -1 marks no grunt pending; otherwise it is the Time.time at which Update plays one.
    /// </summary>
    float gruntTime = -1f;

    ProbalisticMatrixTransition<YakController> probabilisticMatrixTransition;

    public Transform NPCTransform { get { return mover.transform; } }
    public Animator NPCAnimator { get { return mover.animator; } }
    public Vector3 MoveDir { get { return moveDir; } set { moveDir = value; } }
    public float MoveSpeed { get { return moveSpeed; } set { moveSpeed = value; } }

    public float RunSpeed { get { return runSpeed; } }
    public float WalkSpeed { get { return walkSpeed; } }
    
    static bool IsPlayerClose(IStateMachineContext<YakController> context) {
        YakController controller = context.ContextData;
        // Full 3D distance, strictly under playerRadius.
        return Vector3.Distance(controller.mover.transform.position, controller.playerTransform.position) < controller.playerRadius;
    }

    static float[] IdleProbabilities(IStateMachineContext<YakController> context) {
        if (idleProbabilities == null) {
            // Each row sums to 1 and has three entries, one per entry in the states list built in
            // Awake. The first row is used normally, the second when the player is close.
            idleProbabilities = new float[][] {
                new float[]{ 0.33f, 0.33f, 0.34f },
                new float[]{ 0.25f, 0.75f, 0.0f }
            };
        }

        // If the player gets close, don't ever do drinking.
	    float[] idleState = idleProbabilities[0];
        if (IsPlayerClose(context)) {
            idleState = idleProbabilities[1];
        }

        return idleState;
    }

    static float[] RoamProbabilities(IStateMachineContext<YakController> context) {
        if (roamProbabilities == null) {
            roamProbabilities = new float[][] {
                new float[]{ 0.25f, 0.0f, 0.75f },
                new float[]{ 0.25f, 0.75f, 0.0f }
            };
        }

        // If the player gets close, don't ever do drinking.
	    float[] roamState = roamProbabilities[0];
        if (IsPlayerClose(context)) {
            roamState = roamProbabilities[1];
        }

        return roamState;
    }

    static float[] DrinkingProbabilities(IStateMachineContext<YakController> context) {
        if (drinkingProbabilities == null) {
            drinkingProbabilities = new float[][] {
				new float[]{ 0.5f,  0.5f, 0.0f },
                new float[]{ 0.25f, 0.75f, 0.0f }
            };
        }

        // If the player gets close, don't ever do drinking.
	    float[] drinkingState = drinkingProbabilities[0];
        if (IsPlayerClose(context)) {
            drinkingState = drinkingProbabilities[1];
        }

        return drinkingState;
    }

    void Awake() {
	    List<string> states = new List<string>();
        states.Add(YakStates.Idle);
        states.Add(YakStates.Roam);
        states.Add(YakStates.Drinking);

        // The probability functions are listed in the same order as the states list, and each
        // float array has one entry per state.
        probabilisticMatrixTransition = new ProbalisticMatrixTransition<YakController>(
            states,
            new Func<IStateMachineContext<YakController>, float[]>[]{ IdleProbabilities, RoamProbabilities, DrinkingProbabilities },
            new float[]{ 1.0f, 5.0f, 5.5f },
            new float[]{ 3.0f, 8.0f, 7.5f });

        stateMachine.RegisterState(new IdleState(), false);
        // maxInclineAngle is copied once here, so changing the field after Awake does not reach
        // the roam state; the transition object also serves as its time-to-stay source.
        stateMachine.RegisterState(new RoamState(probabilisticMatrixTransition, maxInclineAngle), false);
        stateMachine.RegisterState(new DrinkingState(), true);

        stateMachine.RegisterTransition(probabilisticMatrixTransition);
	}

	void OnEnable () {
        CustomEvents.AnimalStartedMoving += CustomEvents_AnimalStartingMoving;
        CustomEvents.AnimalStoppedMoving += CustomEvents_AnimalStoppedMoving;
    }

    void OnDisable () {
        CustomEvents.AnimalStartedMoving -= CustomEvents_AnimalStartingMoving;
        CustomEvents.AnimalStoppedMoving -= CustomEvents_AnimalStoppedMoving;
    }

    void CustomEvents_AnimalStartingMoving(NPCMover animal) {
        // Movement events are raised with the moving animal, so only this yak's own mover triggers
        // its sounds.
        if(animal == mover) {
            WalkSfx();
        }
    }

    void CustomEvents_AnimalStoppedMoving(NPCMover animal) {
        if(animal == mover) {
            StopSfx();
        }
    }

    protected override void Start() {
        base.Start();

        // Lets the yak work with mover fields left unset, using this object's own transform and
        // Animator.
        if (mover.transform == null) {
            mover.transform = transform;
        }

        if (mover.animator == null) {
            mover.animator = GetComponent<Animator>();
        }

        moveDir = mover.transform.forward;

        moveSpeed = 0;

        if (playerTransform == null) { 
            // Falls back to the global character transform when no player is assigned.
            playerTransform= GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
        }

        audioSource = GetComponent<AudioSource>();
    }

    protected override void Update () {
        base.Update();

        // When the scheduled time passes, the schedule is cleared first so the grunt plays once,
        // the walk loop is turned off, and one of two clips is picked with equal odds.
        if(gruntTime != -1f && Time.time >= gruntTime) {
            gruntTime = -1;
            audioSource.Stop();
            audioSource.loop = false;

            if (UnityEngine.Random.value < 0.5f) {
                audioSource.clip = idleGrunt1;
            } else {
                audioSource.clip = idleGrunt2;
            }

            audioSource.Play();
        }
    }

    protected override Vector3 UpdateVelocityDir() {
        // The state machine advances here, at the pace the base mover asks for a direction, not in
        // this class's Update.
        stateMachine.Update(Time.time, this);

        // Rotation is done via the Mover logic.
        return moveDir;
    }

    protected override float UpdateSpeed() {
        return moveSpeed;
    }

    public void DrinkSfx() {
        // Cancels any pending grunt so it cannot cut off the drink sound.
        gruntTime = -1f;
        audioSource.Stop();
        audioSource.clip = drinkSfx;
        audioSource.loop = false;
        audioSource.Play();
    }

    public void GruntSfx() {
        audioSource.Stop();
        // Random.Range with ints excludes the maximum, so the delay is 3, 4 or 5 seconds.
        gruntTime = Time.time + UnityEngine.Random.Range(3, 6);
    }

    public void WalkSfx() {
        gruntTime = -1f;
        // Restarts the walk loop only when another clip is loaded or playback has stopped, so
        // repeated start events do not restart it.
        if (audioSource.clip != walk || !audioSource.isPlaying) {
            audioSource.Stop();
            audioSource.clip = walk;
            audioSource.loop = true;
            audioSource.Play();
        }
    }

    public void StopSfx() {
        // Also cancels a pending grunt, so a stop leaves the yak silent.
        gruntTime = -1f;
        audioSource.Stop();
    }
}
