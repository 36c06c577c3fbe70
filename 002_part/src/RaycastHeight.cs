using UnityEngine;

/// <summary>
/// Runs in the editor too, so placed objects snap to ground while editing.
/// </summary>
[ExecuteInEditMode]
public class RaycastHeight : MonoBehaviour
{
 public bool raycastOn = true;
 public float backupAmount = 1000;
 public float offset;
 public bool orientToHitNormal;
 public bool editorOnly = true;
 public bool envObjects = true;

 void Update()
 {
  if(raycastOn)
  {
   //only attempt to raycast if this is an editor/non-build run
   if(!editorOnly || !Application.isPlaying && Application.isEditor)
   {
    // Casts straight down up to backupAmount; on a miss the position is left as it is.
    RaycastHit? hit = null;
    if(envObjects)
     hit = Utils.RayCastWorldOrEnvObjects(transform.position, Vector3.down, backupAmount);
    else
     hit = Utils.RaycastWorld(transform.position, Vector3.down, backupAmount);

    // if we hit something
    if(hit.HasValue)
    {
     // set our new position to be where it raycast, plus our offsetAmount (usually zero)
     transform.position = hit.Value.point + Vector3.up * offset;
     // if we need it oriented to the hit normal
     if(orientToHitNormal)
     {
      // make sure forward is the object forward still
      transform.rotation = Utils.LookRotationUpPriority(transform.forward, hit.Value.normal);
     }
    }
   }
  }
 }
}
