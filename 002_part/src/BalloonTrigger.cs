/*
 * Balloon-side half of the ride. A trigger requests a lock-on to lockTarget, and BalloonRide then
 * raises ride events. Each handler acts only when the event's BalloonObject is this GameObject. On
 * grab completion the balloon is reattached to the character and the placed prefab is destroyed.
 * On pop the balloon is detached, a burst sprite and sound play, and the rest is hidden. When the
 * ride ends, the balloon root is destroyed.
 */
using UnityEngine;
using System.Collections;

public class BalloonTrigger : MonoBehaviour, ITriggerReceiver {
    public bool attached = false;
    public Transform balloonRoot;
    public Transform lockTarget;
    public Transform prefabRoot;
    public Animator animator;
    public GameObject burstSprite;
    public AudioSource popSource;

    public float attachThreshold = 0.1f;

    // Use this for initialization
    void Start () {
    
    }

    private void OnEnable() {
        CustomEvents.BalloonRideBegin += CustomEvents_BalloonRideBegin;
        CustomEvents.BalloonRideGrabComplete += CustomEvents_BalloonRideGrabComplete;
        CustomEvents.BalloonRidePop += CustomEvents_BalloonRidePop;
        CustomEvents.BalloonRideEnd += CustomEvents_BalloonRideEnd;
    }
    private void OnDisable() {
        CustomEvents.BalloonRideBegin -= CustomEvents_BalloonRideBegin;
        CustomEvents.BalloonRideGrabComplete -= CustomEvents_BalloonRideGrabComplete;
        CustomEvents.BalloonRidePop -= CustomEvents_BalloonRidePop;
        CustomEvents.BalloonRideEnd -= CustomEvents_BalloonRideEnd;
    }

    private void CustomEvents_BalloonRideBegin(IBalloonRideContext details) {
        // Every balloon in the scene receives these events, so each one filters for its own ride.
        if (details.BalloonObject == gameObject) {
            attached = true;
            animator.SetTrigger("Grab");
        }
    }

    private void CustomEvents_BalloonRideGrabComplete(IBalloonRideContext details) {
        if (details.BalloonObject == gameObject) {
            LongLatPosition longLatPosition = balloonRoot.GetComponent<LongLatPosition>();
            // Each placement or facing component is optional; disabling them stops them fighting
            // the new parent.
            if (longLatPosition != null) { balloonRoot.GetComponent<LongLatPosition>().enabled = false; }
            FaceCamera faceCamera = balloonRoot.GetComponent<FaceCamera>();
            if (faceCamera != null) { balloonRoot.GetComponent<FaceCamera>().enabled = false; }
            FaceTarget faceTarget = balloonRoot.GetComponent<FaceTarget>();
            if (faceTarget != null) { balloonRoot.GetComponent<FaceTarget>().enabled = false; }

            // Reparenting and then zeroing the local pose makes the balloon ride exactly on the
            // character's transform.
            balloonRoot.transform.parent = details.CharacterUpdateContext.CharacterTransform;
            balloonRoot.transform.localRotation = Quaternion.identity;
            balloonRoot.transform.localPosition = Vector3.zero;

            Destroy(prefabRoot.gameObject);
        }
    }

    private IEnumerator CleanUpBurst() {
        // Gives the burst animation one second to play before removing the sprite.
        yield return new WaitForSeconds(1f);
        Destroy(burstSprite);
        burstSprite = null;
    }

    private void CustomEvents_BalloonRidePop(IBalloonRideContext details) {
        if (details.BalloonObject == gameObject) {
            balloonRoot.transform.parent = null;
            burstSprite.GetComponent<SpriteRenderer>().enabled = true;
            burstSprite.GetComponent<Animator>().SetTrigger("Burst");
            // The burst is detached so it is no longer under the hierarchy hidden on the next
            // lines and keeps playing where the pop happened.
            burstSprite.transform.parent = null;
            StartCoroutine(CleanUpBurst());

            Utils.SetRenderingActive(transform.parent.transform, false);
            popSource.Play();
        }
    }

    private void CustomEvents_BalloonRideEnd(IBalloonRideContext details) {
        if (details.BalloonObject == gameObject) {
            Destroy(balloonRoot.gameObject);
        }
    }

    public void ReceiveTrigger(ITriggerContext context) {
        CustomEvents.FireLockOn(gameObject, new LockTarget(lockTarget, true, true, null, false, true));
    }
}
