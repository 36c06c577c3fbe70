/*
 * Flies a child object in a circle around the planet by rotating this pivot. The child keeps a
 * radial offset of EarthSize plus a sinusoidally varying height, and turns to face against its
 * motion with up pointing radially. sharedProperties must be assigned.
 */
using UnityEngine;

public class FlyByRotationScript : MonoBehaviour {
  
  public    SharedProperties sharedProperties = null;
  public    GameObject child;
  public    float baseHeight = 200.0f;
  public    float heightVariation = 30.0f;
  public    float heightVariationSpeed = 100.0f;
  public    Vector3 rotationAxis = Vector3.forward;
  public    float angularVelocity = 20.0f;
  private   Vector3 lastPosition;

  void Start () 
  {
    if(child == null)
      child = transform.GetChild(0).gameObject;

    lastPosition = child.transform.position;
  }

  void Update () 
  {
    // A larger heightVariationSpeed gives a slower height oscillation, because time is divided by
    // it.
    child.transform.localPosition = new Vector3(0.0f, sharedProperties.EarthSize + baseHeight + heightVariation * Mathf.Sin(Time.time/heightVariationSpeed));
    transform.Rotate(rotationAxis, angularVelocity * Time.deltaTime);

    Vector3 pos = child.transform.position;
    Vector3 diff = pos - lastPosition;
    // When the child did not move, diff is zero and normalized returns zero.
    child.transform.rotation = Quaternion.LookRotation(-diff.normalized, pos.normalized);

    lastPosition = pos;
  }
}
