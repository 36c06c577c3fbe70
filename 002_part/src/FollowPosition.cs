/*
 * Copies the followed transform's world position every LateUpdate, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowPosition : MonoBehaviour {

  public Transform follow = null;

  void Start () {
  }

  void LateUpdate()
  {
    transform.position = follow.position;
  }
}
