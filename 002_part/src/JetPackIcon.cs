/*
 * A spinning, bobbing pickup icon that hides while its jetpack ride is in use and comes back when
 * the ride lands. A trigger plays the scale-down animation, turns off the shadow and, after a
 * short wait, hides rendering and colliders; JetPackLandDone undoes all of that, but only when a
 * trigger has set inUse first.
 */
using UnityEngine;

public class JetPackIcon : MonoBehaviour, ITriggerReceiver {
    public float spinSpeed = 1.0f;
    public float bobSpeed = 1.0f;
    public float bobMag = 1.0f;
    public Animator iconAnimator;

    float rotation;

    bool inUse = false;

    Collider[] colliders;
    Projector shadow;

    // Use this for initialization
    void Start() {
        CustomEvents.JetPackLandDone += CustomEvents_JetPackLandDone;

        colliders = GetComponentsInChildren<Collider>();
        shadow = GetComponentInChildren<Projector>();
    }

    void OnDestroy() {
        CustomEvents.JetPackLandDone -= CustomEvents_JetPackLandDone;
    }

    void OnEnable() {
    }

    void OnDisable() {
    }

    private void CustomEvents_JetPackLandDone(GameObject player) {
        if (inUse) {
            iconAnimator.SetTrigger("Reset");
            inUse = false;
            Utils.SetRenderingActive(transform, true);
            for (int i = 0; i < colliders.Length; ++i) {
                colliders[i].enabled = true;
            }
            shadow.enabled = true;
        }
    }

    // Update is called once per frame
    void Update() {
        // rotation accumulates spinSpeed degrees per second; localPosition is overwritten every
        // frame, so the icon bobs about its parent's origin, e.g. bobMag 1 gives heights from -1
        // to 1.
        rotation += Time.deltaTime * spinSpeed;
        transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.up);

        float height = Mathf.Sin(Time.time * bobSpeed) * bobMag;
        transform.localPosition = Vector3.up * height;
    }

    public void ReceiveTrigger(ITriggerContext context) {

        iconAnimator.SetTrigger("Scale Down");
        inUse = true;
        shadow.enabled = false;
        StartCoroutine(WaitForResetToBeDone());

    }

    System.Collections.IEnumerator WaitForResetToBeDone() {
        // Waits 25/60, about 0.42 seconds, letting the Scale Down trigger play before rendering
        // and colliders are switched off.
        yield return new WaitForSeconds(25.0f / 60.0f);
        Utils.SetRenderingActive(transform, false);
        for (int i = 0; i < colliders.Length; ++i) {
            colliders[i].enabled = false;
        }
    }
}
