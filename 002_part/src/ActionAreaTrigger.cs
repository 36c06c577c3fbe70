/*
 * Lets the player fire a set of trigger receivers while standing inside this trigger volume. When
 * a collider tagged "Player" enters, Enter either fires at once (triggerOnEnter) or registers this
 * component on the input stack for both the primary and secondary action buttons. An action-button
 * press, a Tap or triggerOnEnter then reaches Trigger, which calls ReceiveTrigger on every
 * ITriggerReceiver component collected from triggerTarget and additionalTargets in Start.
 * TriggerActive gates all of this: OnEnable and OnDisable set it, switching it off drops input
 * handling, and switching it on while the player is still inside runs Enter again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionAreaTrigger : MonoBehaviour, IActionButtonHandler, ISecondaryActionButtonHandler, ITriggerContext, ITapable
{
	public GameObject player;
	public GameObject triggerTarget;
	public ActionButtonIcon icon;
	public bool handlingInput;
	public bool playerInArea;
	public bool triggerOnEnter = false;
	public bool removeHandlerOnTrigger;
	public bool disableOnTrigger;
	public bool vibrateOnEnter = true;

	public bool highlightWhenPlayerInArea = true;

	public GameObject[] additionalTargets;
	
	public IInputStack inputStack;
	
	/// <summary>
	/// Filled only by BuildReceiverList, which runs from Start, so receiver components added to the
	/// targets later are not picked up.
	/// </summary>
	private IList<ITriggerReceiver> receivers = new List<ITriggerReceiver>();
	
	/// <summary>
	/// Starts true, so the first OnEnable assignment of true is no change and does not run Enter;
	/// OnDisable's false is a real change and releases the input stack.
	/// </summary>
	private bool triggerActive = true;
	
	/// <summary>
	/// The setter acts only on a real change: false stops input handling, and true with the player
	/// still inside calls Enter with reactivated set, which suppresses the vibration.
	/// </summary>
	public bool TriggerActive
	{
		get { return triggerActive; }
		set
		{
			if(triggerActive != value)
			{
				triggerActive = value;
				if (!value)
				{
					if(handlingInput)
						StopHandlingInputs();
				}
				else if(playerInArea)
				{
					Enter(reactivated : true);
				}
			}
		}
	}

	public MeshRenderer[] highlightMeshes;
	public SkinnedMeshRenderer[] highlightSkinnedMeshes;
	public Material highlightMaterial;
	private Material[] previousMaterials;
	private Material[] previousSkinnedMaterials;

	public void SetHighlightState(bool highlight)
	{
	}
	
	/// <summary>
	/// If the same object appears twice, for example triggerTarget also listed in
	/// additionalTargets, its receivers are added twice and each one is triggered twice per
	/// Trigger.
	/// </summary>
	private void AddReceiversFromGameObject(GameObject obj)
	{
		Component[] components = obj.GetComponents<Component>();
		foreach(Component comp in components)
		{
			ITriggerReceiver receiver = comp as ITriggerReceiver;
			if(receiver != null) receivers.Add(receiver);
		}
	}
	
	private void BuildReceiverList()
	{
		receivers.Clear();
		
		AddReceiversFromGameObject(triggerTarget);
		
		for(int i=0; i<additionalTargets.Length; i++) AddReceiversFromGameObject(additionalTargets[i]);
	}

	public string trackingAtomType;
	public string trackingAtomLabel;
	public int trackingAtomValue;

	void OnEnable()
	{
		CustomEvents.CanTakeOverActionButtonChanged += CustomEvents_CanTakeOverActionButtonChanged;

		TriggerActive = true;
	}
	
	void OnDisable()
	{
		CustomEvents.CanTakeOverActionButtonChanged -= CustomEvents_CanTakeOverActionButtonChanged;

		TriggerActive = false;
	}

	public bool enterOnTakeOverActionButtonChanged = true;
	
	/// <summary>
	/// Enter does nothing while the stack cannot take over the action button, yet playerInArea
	/// stays true; this handler retries Enter once take-over becomes possible.
	/// </summary>
	void CustomEvents_CanTakeOverActionButtonChanged (bool canTakeOverActionButton)
	{
		if(playerInArea && canTakeOverActionButton && enterOnTakeOverActionButtonChanged)
		{
			Enter(reactivated : true);
		}
	}

	// Use this for initialization
	void Start () 
	{
		if(player == null)
			player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterAnimator.gameObject;
		
		if(triggerTarget == null)
			triggerTarget = this.gameObject;
		
		BuildReceiverList();
		
		inputStack = GlobalInterfaces.Instance.InputStack;
	}
	
	/// <summary>
	/// The handlingInput flag keeps these calls idempotent, and both button interfaces are always
	/// registered and removed together.
	/// </summary>
	private void StartHandlingInputs()
	{
		if(!handlingInput)
		{
			inputStack.StartHandling(this as IActionButtonHandler);
			inputStack.StartHandling(this as ISecondaryActionButtonHandler);
			handlingInput = true;
		}
	}
	
	private void StopHandlingInputs()
	{
		if(handlingInput)
		{
			inputStack.StopHandling(this as IActionButtonHandler);
			inputStack.StopHandling(this as ISecondaryActionButtonHandler);
			handlingInput = false;
		}
	}
	
	/// <summary>
	/// The input stack is fetched again on every entry; when take-over is blocked or the trigger is
	/// inactive, nothing happens and the player is not handled until a later retry.
	/// </summary>
	private void Enter(bool reactivated)
	{
		inputStack = GlobalInterfaces.Instance.InputStack;
		if(inputStack.CanTakeOverActionButton && TriggerActive)
		{
			if (triggerOnEnter)
			{
				Trigger();
			}
			else
			{
				StartHandlingInputs ();
			}

			if (highlightWhenPlayerInArea)
			{
				SetHighlightState(true);
			}

			// Stop double trigger happening for each the actionareatrigger is re-enabled
			if(vibrateOnEnter && !reactivated)
				Utils.CustomVibration( 100L );
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		// The playerInArea check lets only the first Player collider to enter count, until an exit
		// resets it.
		if(other.gameObject.CompareTag("Player") && this.enabled && !playerInArea)
		{
			playerInArea = true;
			Enter(false);
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if(other.gameObject.CompareTag("Player") && this.enabled && playerInArea)
		{
			playerInArea = false;
			StopHandlingInputs();

			if (highlightWhenPlayerInArea)
			{
				SetHighlightState(false);
			}
		}
	}
	
	void OnDestroy()
	{
		StopHandlingInputs();
	}
	
	/// <summary>
	/// Fires only on the frame an enabled button is pressed; the method returns true whether or not
	/// it fired.
	/// </summary>
	public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
	{		
		if(buttonInput.Enabled && buttonInput.WasPressedThisFrame)
			Trigger ();
		
		return true;
	}
	
	void Trigger()
	{
		// The warning for an empty receiver list does not stop the rest; disableOnTrigger flips
		// TriggerActive before the receivers run, which also stops input handling.
		if(removeHandlerOnTrigger) StopHandlingInputs();
		
		if(receivers.Count == 0)
			Debug.LogWarning("No action trigger receivers registered for: " + this.gameObject.name);
		
		if(this.enabled)
		{
			if(disableOnTrigger) TriggerActive = false;
			
			for(int i=0; i<receivers.Count; i++) receivers[i].ReceiveTrigger(this);
			
			if (highlightWhenPlayerInArea)
			{
				SetHighlightState(false);
			}
				
			// Tracking
			if(!string.IsNullOrEmpty(trackingAtomType) && !string.IsNullOrEmpty(trackingAtomLabel))
				CustomEvents.FireTrackingEvent("atom", trackingAtomType, trackingAtomLabel, trackingAtomValue);
		}
	}
	
	public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
	{		
		if(player != null && this.enabled)
		{
			return icon;
		}
		else
		{
			return ActionButtonIcon.NONE;
		}
	}
	
	public void HandleSecondaryActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
	{
		// While this trigger holds the input stack, it disables the secondary button input it is
		// given.
		if(handlingInput)
			buttonInput.Enabled = false;
	}

	public MonoBehaviour Behaviour {
		get {
			return this;
		}
	}

	public GameObject Player {
		get {
			return player;
		}
	}

	/// <summary>
	/// A tap skips the input stack's take-over check and needs only the player inside and the
	/// trigger active.
	/// </summary>
	public void Tap()
	{
		if (playerInArea && TriggerActive)
		{
			Trigger();
		}
	}
}
