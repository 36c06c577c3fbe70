/*
 * Keeps this object's up axis facing world up each frame. It toggles its Trail's emission from the
 * height above the world hit straight below.
 */
using UnityEngine;

public class ForceUp : MonoBehaviour {

  public float distanceThreshold = 0.1f;
  public bool disableByDistance = true;
  public PigeonCoopToolkit.Effects.Trails.Trail trail;

  void Start () {
    trail = this.GetComponent<PigeonCoopToolkit.Effects.Trails.Trail>();
  }

  void Update () {

    transform.rotation = Utils.LookRotationUpPriority(transform.forward, Vector3.up);

    RaycastHit? hitResult = Utils.RaycastWorld(transform.position, Vector3.down, 1000, 1000000);

    if(hitResult != null)
    {
      float dist = transform.position.y - hitResult.Value.point.y;

      // The two thresholds give hysteresis. With a threshold of 0.1, emission stops above 0.1 and
      // resumes below 0.08, so between them the current state is kept.
      if(trail.Emit && dist > distanceThreshold)
      {
        trail.Emit = false;
      }

      if(!trail.Emit && dist < distanceThreshold * 0.8f)
      {
        trail.Emit = true;
      }
    }
  }
}
