/*
 * Plays a step sound when a tracked transform, such as a foot, comes within a threshold of the
 * ground. The parallel lists are indexed per transform and padded each frame to match transforms.
 * A sound needs a new contact, plus both a per-transform cooldown and a shared cooldown to have
 * elapsed.
 */
using UnityEngine;
using System.Collections.Generic;

public class FootStepsByRaycast : MonoBehaviour
{
  [SerializeField]
  public    SharedProperties sharedProperties = null;
  public    List<Transform> transforms = new List<Transform>();
  public    List<float> offsets = new List<float>();
  public    AudioSource stepAudioSource = null;
  public    float minDistanceToTrigger = 0.0f;
  public    float lastTriggerTime = 0.0f;
  public    List<float> lastTriggerTimes = new List<float>();
  public    List<Vector3> hitPoints = new List<Vector3>();
  public    List<bool> touching = new List<bool>();
  public    float minRepeatTime = 0.5f;
            private int worldLayerId = -1;
  private   int rayCastMask = -1;

  float DistanceToGround(Transform xform, ref Vector3 hitPoint)
  {
    // With shared properties present, the ground is a sphere of radius EarthSize at the origin.
    // The hit point is the radial projection, and the distance is the altitude, negative when
    // below the surface.
    if(sharedProperties!= null)
    {
      hitPoint = xform.position.normalized * sharedProperties.EarthSize;

      return xform.position.magnitude - sharedProperties.EarthSize;    
    }

    RaycastHit hit = new RaycastHit();

    // Without shared properties, a downward ray of up to 100 units is cast on the World layer. A
    // miss reports 100, which counts as far above the ground.
    bool hitResult = Physics.Raycast (xform.position, -Vector3.up, out hit, 100, rayCastMask);

    if(hitResult)
    {
      hitPoint = hit.point;
      return Vector3.Distance (hit.point, xform.position);
    }
    else
    {
      hitPoint = xform.position;
      return 100;
    }
  }

  void Start()
  {
    //Cache layer ids
    worldLayerId = LayerMask.NameToLayer ("World");
    // The mask is built from the World layer index. Until Start runs, the mask of -1 selects every
    // layer.
    rayCastMask = 1 << worldLayerId;
  }

  void Update ()
  {
    //Make sure lists all have the correct space
    while(hitPoints.Count < transforms.Count) hitPoints.Add(Vector3.zero);
    while(offsets.Count < transforms.Count) offsets.Add(0.0f);
    while(lastTriggerTimes.Count < transforms.Count) lastTriggerTimes.Add(0.0f);
    while(touching.Count < transforms.Count) touching.Add(false);

    // This is the time since any transform last triggered. Using it stops two feet from sounding
    // within minRepeatTime of each other.
    float lastGlobalTriggerTime = Time.time - lastTriggerTime;

    for(int i=0; i < transforms.Count; i++)
    {
      Transform xform = transforms[i];
      Vector3 hitPoint = hitPoints[i];
      float distanceToGround = DistanceToGround(xform, ref hitPoint);
      float lastTriggerLocalTime = Time.time - lastTriggerTimes[i];
  
      // The offset raises the contact height for each transform. With offset 0.1 and
      // minDistanceToTrigger 0.05, a foot counts as touching below 0.15.
      if(distanceToGround - offsets[i] < minDistanceToTrigger)
      {
        if(!touching[i] && lastTriggerLocalTime > minRepeatTime && lastGlobalTriggerTime > minRepeatTime)
        {
            lastTriggerTime = Time.time;
            lastTriggerTimes[i] = Time.time;
      
            touching[i] = true;
          
            if(stepAudioSource)
              stepAudioSource.Play();
        }
      }
      else
      {
        // Leaving the contact zone re-arms this transform for its next step.
        touching[i] = false;
      }
    
      hitPoints[i] = hitPoint;
    }
  }

  /// <summary>
  /// Draws each transform's last ground hit point in the scene view.
  /// </summary>
  void OnDrawGizmos()
  {
    for(int i=0; i < transforms.Count; i++)
    {
      if(hitPoints.Count > i)
      {
        Transform xform = transforms[i];
        Vector3 hitPoint = hitPoints[i];
 
        Gizmos.DrawLine(xform.position, hitPoint);
      }
    }
  }

}
