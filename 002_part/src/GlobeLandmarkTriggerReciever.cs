/*
 * When triggered, locks onto this landmark, starts shrinking the character with an eased scale
 * coroutine and at once requests loading levelToLoad. The load request does not wait for the
 * coroutine to finish.
 */
using UnityEngine;

public class GlobeLandmarkTriggerReciever : MonoBehaviour, ITriggerReceiver
{

	public string levelToLoad;

	public void ReceiveTrigger(ITriggerContext context) {

		Debug.Log ("GlobleLandMark Trigger Reciever");
		CustomEvents.FireLockOn(gameObject, new LockTarget(transform, true, false, null, false, true));

		StartCoroutine(Utils.ScaleOverTimeCoroutine(GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform, new EaseInController(1.0f, 0.0f, EasingType.Back), 1f));

		CustomEvents.FireLevelLoadRequest(levelToLoad, false, false, 0.0f);
	}

}
