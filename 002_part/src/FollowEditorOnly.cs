/*
 * Copies the position and rotation of objectToFollow onto this object only in the editor while not
 * playing. ExecuteInEditMode makes Update run there.
 */
using UnityEngine;


[ExecuteInEditMode]
public class FollowEditorOnly : MonoBehaviour
{
  public Transform          objectToFollow      = null;
  public bool               position            = true;
  public bool               rotation            = true;
  
  void Update()
  {
    if(Application.isEditor && !Application.isPlaying)
    {
      if(position)
        transform.position = objectToFollow.position;
      if(rotation)
        transform.rotation = objectToFollow.rotation;
    }
  }
  
}
