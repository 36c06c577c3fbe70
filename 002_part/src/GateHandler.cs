/*
 * Gate state machine with CLOSED, OPENING, OPEN and CLOSING states. Open only queues a request;
 * Update starts the open sound and animation once the player is outside this object's trigger
 * collider. GateEvent finishes a transition: it swaps the open and closed collider sets and fires
 * GateStateChanged. A tap or trigger on a closed gate fires LockOn toward playerWalkTo and takes
 * the camera goal. When LockOnComplete comes back for this object, OpenCoroutine holds input
 * disabled until the gate is OPEN, releasing the camera and then input after their delays. Any
 * water valve change, or a finished opening, disables firstTimeTriggers.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Networking.Data.Structures;
public class GateHandler : MonoBehaviour, ITriggerReceiver, IInputStateUpdater, ICameraGoalUpdater, ITapable
{
    /// <summary>
    /// currentState is what the gate is doing now; targetState is where it is heading, and Open
    /// leaves it unchanged until ImmediateOpen runs.
    /// </summary>
    GateState currentState = GateState.CLOSED;
    public GateState CurrentState { get { return currentState; } }

    GateState targetState = GateState.CLOSED;
    public GateState TargetState { get { return targetState; } }

    public CameraOverrideArea cameraOverride;
    public Transform playerWalkTo;
    public Transform cameraGoal;

    public float cameraReleaseDelay = 1;
    public float cameraReturnDelay = 1;

    public Animator gateAnimator;
    public bool openOnStart = true;

    public AudioSource gateAudioSource;
    public AudioClip sfxGateOpen;
    public AudioClip sfxGateClose;

    public GameObject[] gateClosedBounds;
    /// <summary>
    /// Every entry must be non-null, since SetActive does not skip nulls.
    /// </summary>
    public GameObject[] gateOpenBounds;

    public ActionAreaTrigger[] firstTimeTriggers;

    void OnEnable()
    {
        CustomEvents.LockOnComplete += new CustomEvents.LockOnCompleteDelegate(CustomEvents_LockOnComplete);
        CustomEvents.WaterValveStateChange += new CustomEvents.WaterValveStateChangeDelegate(CustomEvents_WaterValveStateChange);
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= new CustomEvents.LockOnCompleteDelegate(CustomEvents_LockOnComplete);
        CustomEvents.WaterValveStateChange -= new CustomEvents.WaterValveStateChangeDelegate(CustomEvents_WaterValveStateChange);

    }

    void CustomEvents_WaterValveStateChange(bool valveState)
    {
        for (int i = 0; i < firstTimeTriggers.Length; i++)
        {
            if (firstTimeTriggers[i] != null)
            {
                firstTimeTriggers[i].TriggerActive = false;
            }
        }
    }

    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget)
    {
        if (source == gameObject)
        {
            StartCoroutine(OpenCoroutine());
        }
    }

    void Start()
    {
        if (gateAnimator == null)
        {
            gateAnimator = GetComponent<Animator>();
        }
        inputStack = GlobalInterfaces.Instance.InputStack;

        // Forces the closed colliders and a CLOSED event at start, whatever the scene's initial
        // setup; openOnStart then queues an opening.
        CloseComplete();

        if (openOnStart)
        {
            Open();
        }
    }

    void SetActive(GameObject[] gameObjects, bool active)
    {
        for (int i = 0; i < gameObjects.Length; i++)
        {
            gameObjects[i].SetActive(active);
        }

    }

    public void OpenComplete()
    {
        currentState = GateState.OPEN;
        SetActive(gateOpenBounds, true);
        SetActive(gateClosedBounds, false);

        CustomEvents.FireGateStateChanged(gameObject, currentState);

        // Open Complete means we won't need first time triggers ever      
        for (int i = 0; i < firstTimeTriggers.Length; i++)
        {
            if (firstTimeTriggers[i] != null)
            {
                firstTimeTriggers[i].TriggerActive = false;
            } 
        }
    }

    public void CloseComplete()
    {
        currentState = GateState.CLOSED;
        SetActive(gateOpenBounds, false);
        SetActive(gateClosedBounds, true);
        CustomEvents.FireGateStateChanged(gameObject, currentState);
    }

    bool playerInGateArea;
    bool openPending;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            playerInGateArea = true;
        }
    }
        
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            playerInGateArea = false;
        }
    }

    public void Open()
    {
        // Deferred: Update consumes the flag, and repeated calls before then still open only once.
        openPending = true;
    }

    public void ImmediateOpen()
    {
        targetState = GateState.OPEN;
        // Stays OPENING until GateEvent receives "OpenComplete".
        currentState = GateState.OPENING;
        gateAudioSource.clip = sfxGateOpen;
        gateAudioSource.Play();
        gateAnimator.SetTrigger("Open");
        CustomEvents.FireGateStateChanged(gameObject, currentState);
    }

    public void Close()
    {
        targetState = GateState.CLOSED;
        currentState = GateState.CLOSING;
        gateAudioSource.clip = sfxGateClose;
        gateAudioSource.Play();
        gateAnimator.SetTrigger("Close");
        CustomEvents.FireGateStateChanged(gameObject, currentState);
    }

    public void Toggle()
    {
        // Chooses by target state, so a gate already opening is told to close.
        if (targetState == GateState.OPEN)
        {
            Close();
        } else
        {
            Open();
        }
    }

    IInputStack inputStack;

    IEnumerator OpenCoroutine()
    {
        // The casts pick which interface is registered. Input blocking starts here, while camera
        // control was taken in RequestDoorOpen. With the 1-second defaults, the camera is released
        // at 1 s and input at 2 s.
        inputStack.StartHandling((IInputStateUpdater)this);
        Open();
        yield return new WaitForSeconds(cameraReleaseDelay);
        inputStack.StopHandling((ICameraGoalUpdater)this);
        yield return new WaitForSeconds(cameraReturnDelay);
        inputStack.StopHandling((IInputStateUpdater)this);
        while (currentState != GateState.OPEN)
        {
            yield return null;
        }
    }

    public void UpdateInputState(IInputStateContext context)
    {
        // While registered, the action button and D-pad stay disabled until the gate is fully
        // OPEN.
        if (currentState != GateState.OPEN)
        {
            context.InputState.ActionButtonInput.Enabled = false;
            context.InputState.DPadInput.Enabled = false;
        } else
        {
            context.InputState.ActionButtonInput.Enabled = true;
            context.InputState.DPadInput.Enabled = true;
        }
    }

    void GateEvent(string eventName)
    {
        switch (eventName)
        {
            case "OpenComplete":
                OpenComplete();
                break;
            case "CloseComplete":
                CloseComplete();
                break;
        }
    }

    void Update()
    {
        // Opening waits until the player is outside the gate's trigger area.
        if (openPending && !playerInGateArea)
        {
            ImmediateOpen();
            openPending = false;
        }
    }

    void RequestDoorOpen()
    {
        // Acts only while the gate is meant to be closed. The camera goal stays taken until
        // OpenCoroutine releases it.
        if (targetState == GateState.CLOSED)
        {
            CustomEvents.FireLockOn(gameObject, new LockTarget(playerWalkTo, true, true));
            inputStack.StartHandling((ICameraGoalUpdater)this);
        }
    }


    public void ReceiveTrigger(ITriggerContext context)
    {
        RequestDoorOpen();
    }

    public void Tap()
    {
        RequestDoorOpen();
    }

    public Transform UpdateCameraGoal(ICharacterUpdateContext context)
    {
        return cameraGoal;
    }
}
