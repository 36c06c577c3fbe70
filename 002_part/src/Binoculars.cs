/*
 * Binoculars that lead into a photosphere. A trigger stores the player and requests a lock-on onto
 * this object. When that lock-on completes, it plays the grab animation and an optional delayed
 * sound, records the photosphere in GameState as a binocular load, and enters the photosphere at
 * the character's position.
 */
using UnityEngine;

public class Binoculars : MonoBehaviour, ITriggerReceiver {
    public string photosphere;
    private GameObject player;

    private void OnEnable() {
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
    }

    private void OnDisable() {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
    }

    private void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget) {
        // Only lock-ons started from this object count; player is set in ReceiveTrigger, which
        // runs before the lock-on is requested.
        if (source == gameObject) {
            player.GetComponent<Animator>().SetTrigger("Grab Binoculars");
            AudioSource audioSource = GetComponent<AudioSource>();
            if (audioSource != null) {
                StartCoroutine(Utils.PlaySoundAfterDelay(audioSource, 10f, 24f));
            }
            GameState.Instance.photosphereToLoad = photosphere;
            GameState.Instance.loadRequestWasFromBinoculars = true;
            FindObjectOfType<PhotosphereController>().Enter(photosphere, GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position);
        }
    }

    public void ReceiveTrigger(ITriggerContext context) {
        player = context.Player;
        CustomEvents.FireLockOn(gameObject, new LockTarget(transform, true, true, null, false, true));
    }
}
