/*
 * Spins and bobs a pickup icon along bobAxis. When triggered it hides its rendering, collider and
 * shadow projector, and it shows them again when SledStopDone fires. The inUse flag makes only the
 * triggered icon react to that event.
 */
using UnityEngine;

public class SledIcon : MonoBehaviour, ITriggerReceiver {

  public Collider iconCollider;
  public Vector3 bobAxis = new Vector3( 0.0f, 0.0f, 1.0f );
  public float bobSpeed = 1.0f;
  public float bobMag = 1.0f;
  public float spinSpeed = 1.0f;
  private float rotation = 0.0f;
  private Projector shadowProjector;
  private bool inUse = false;

  // Use this for initialization
  void Start () {
    // Normalized so the bob swings exactly between -bobMag and +bobMag.
    bobAxis.Normalize();

    // Subscribed in Start and removed only in OnDestroy, so the icon still gets the event while
    // hidden or disabled.
    CustomEvents.SledStopDone += CustomEvents_SledStopDone;

    shadowProjector = GetComponentInChildren<Projector>();
  }

  void OnDestroy() {
    CustomEvents.SledStopDone -= CustomEvents_SledStopDone;
  }

  void OnEnable() {
  }

  void OnDisable() {
  }

  private void CustomEvents_SledStopDone( GameObject player ) {
    if( inUse ) {
      inUse = false;
      Utils.SetRenderingActive( transform, true );
      iconCollider.enabled = true;
      shadowProjector.enabled = true;
    }
  }

  void Update() {
    rotation += Time.deltaTime * spinSpeed;
    transform.localRotation = Quaternion.AngleAxis( rotation, bobAxis );
    float height = Mathf.Sin( Time.time * bobSpeed ) * bobMag;
    // Overwrites localPosition every frame, so any other local offset on this object is lost.
    transform.localPosition = bobAxis * height;
  }

  public void ReceiveTrigger( ITriggerContext context ) {
    inUse = true;
    Utils.SetRenderingActive( transform, false );
    iconCollider.enabled = false;
    shadowProjector.enabled = false;
  }
}
