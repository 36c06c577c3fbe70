/*
 * Pops a bubble on tap, trigger or Pop call, plays its burst and text, hides it, and brings it
 * back after respawnTime. canPop blocks new pops from the first frame of a pop until the bubble is
 * touchable again. Unless a balloon ride is in progress, the bubble pushes itself as the action
 * button handler during the first part of the pop, which disables the button meanwhile. Later
 * waits are measured from startTime, so each one subtracts the time already spent.
 */
using UnityEngine;
using System.Collections;

public class TranslateBubble : MonoBehaviour, ITriggerReceiver, IActionButtonHandler, ITapable {

	public Animator bubbleAnimator;
	public Animator textAnimator;
	public Animator spriteAnimator;

	public AudioSource popSource;
	public AudioSource talkSource;

	public SphereCollider sphereCollider;

	public float respawnTime = 3f;
	public float bubbleTouchableTime = 0.41666666f;
	public float popSpriteDelay = 0.20833333f;
	public float textInDelay = 0.41666666f;
	public float spriteHideTime = 1.5f;
	public float textHideTime = 1.75f;

	ActionAreaTrigger actionAreaTrigger;
	IInputStack inputStack;
	bool onBalloon = false;

	bool canPop = true;

	IEnumerator PopCoroutine() {
		// Remembered so the handler is only removed if it was added.
		bool claimedButton = !onBalloon;
		if ( claimedButton ) {
			inputStack.StartHandling((IActionButtonHandler)this);
		}

		yield return null;

		actionAreaTrigger.TriggerActive = false;

		float startTime = Time.time;

		canPop = false;

		bubbleAnimator.gameObject.SetActive(true);
		textAnimator.gameObject.SetActive(true);
		bubbleAnimator.SetTrigger("Pop");
		yield return new WaitForSeconds(popSpriteDelay);
		if ( claimedButton ) {
			inputStack.StopHandling((IActionButtonHandler)this);
		}
		bubbleAnimator.gameObject.SetActive(false);
		spriteAnimator.gameObject.SetActive(true);
		spriteAnimator.SetTrigger("Burst");
		popSource.Play();

		// Example: textInDelay 0.4167 minus popSpriteDelay 0.2083 leaves about 0.21 s more to
		// wait; a negative remainder skips the wait.
		float left = (startTime + textInDelay) - Time.time;
		if ( left > 0 ) {
			yield return new WaitForSeconds( left );
		}

		textAnimator.SetTrigger("Pop");
		talkSource.Play();
		

		left = (startTime + spriteHideTime) - Time.time;
		if ( left > 0 ) {
			yield return new WaitForSeconds( left );
		}

		spriteAnimator.gameObject.SetActive(false);
		
		// With the defaults, the sprite goes at 1.5 s and the text 0.25 s later.
		left = (startTime + textHideTime) - Time.time;
		if ( left > 0 ) {
			yield return new WaitForSeconds( left );
		}
	
		textAnimator.gameObject.SetActive(false);
		// The collider stays off while the bubble is hidden, for respawnTime seconds.
		sphereCollider.enabled = false;

		yield return new WaitForSeconds( respawnTime );

		bubbleAnimator.gameObject.SetActive(true);
		bubbleAnimator.SetTrigger("In");
		sphereCollider.enabled = true;

		yield return new WaitForSeconds( bubbleTouchableTime );

		// The trigger area comes back bubbleTouchableTime after the In animation starts.
		actionAreaTrigger.TriggerActive = true;

		canPop = true;
	}

	public void Pop() {
		if ( canPop ) {
			StartCoroutine(PopCoroutine());		
		}
	}

	void Start() {
		if ( popSource == null ) {
			popSource = GetComponent<AudioSource>();
		}

		if ( sphereCollider == null ) {
			sphereCollider = GetComponent<SphereCollider>();
		}

		if ( actionAreaTrigger == null ) {
			actionAreaTrigger = GetComponent<ActionAreaTrigger>();
		}
		
		inputStack = GlobalInterfaces.Instance.InputStack;
	}

	void OnEnable() {
		CustomEvents.BalloonRideBegin += CustomEvents_BalloonRideBegin;
		CustomEvents.BalloonRideEnd += CustomEvents_BalloonRideEnd;
	}

	void CustomEvents_BalloonRideBegin(IBalloonRideContext details) {
		onBalloon = true;
	}
	
	void CustomEvents_BalloonRideEnd(IBalloonRideContext details) {
		onBalloon = false;
	}

	public void Tap() {
		Pop();
	}

	public void ReceiveTrigger( ITriggerContext context ) {
		Pop();
	}

	public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
		// Disables the button input it is given and returns true.
		buttonInput.Enabled = false;
		return true;
	}
	
	public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
		return ActionButtonIcon.NONE;
	}
}
