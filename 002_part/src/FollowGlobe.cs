/*
 * Copies the target's world position in LateUpdate, after other Update calls. It then adds offset
 * in local, parent-space coordinates and optionally copies rotation.
 */
using UnityEngine;

public class FollowGlobe : MonoBehaviour {

  public    Transform followTransform;
  public    bool position = true;
  public    bool rotation = true;
  public    Vector3 offset = Vector3.zero;

  void LateUpdate () {

    if(position)
    {
      transform.position = followTransform.position;
      transform.localPosition += offset;    
    }

    if(rotation)
      transform.rotation = followTransform.rotation;
  }
}
