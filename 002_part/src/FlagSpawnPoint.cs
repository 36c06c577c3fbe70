/*
 * Brings a flag back to its spawn point or reveals it there when the player enters the trigger
 * without carrying anything.
 */
using UnityEngine;

public class FlagSpawnPoint : MonoBehaviour, ITriggerReceiver {

	public Transform flagRoot;
	public Animator flagAnimator;

	bool IsFlagAtSpawnPoint {
		get {
			// The flag root is at its spawn when its local position is within 0.0001 of zero.
			return flagRoot.localPosition.CloseToZero (0.0001f);
		}
	}

	#region ITriggerReceiver implementation

	public void ReceiveTrigger (ITriggerContext triggerContext)
	{
		if(!characterContext.IsCarryingItem) {

			// if the flag is here, set its position and pop it
			if(IsFlagAtSpawnPoint && !flagAnimator.gameObject.activeSelf) {
				flagAnimator.gameObject.SetActive(true);
				flagAnimator.SetTrigger("Popup");
			}
			else if(!IsFlagAtSpawnPoint){
				// A flag planted elsewhere is snapped back to its spawn with its rotation reset,
				// then popped up.
				flagRoot.localPosition = Vector3.zero;
				flagRoot.localRotation = Quaternion.identity;
				flagAnimator.SetTrigger("Popup");
			}
		}
	}

	#endregion

	private ICharacterUpdateContext characterContext;

	// Use this for initialization
	void Start () {
		characterContext = GlobalInterfaces.Instance.CharacterUpdateContext;
	}

}
