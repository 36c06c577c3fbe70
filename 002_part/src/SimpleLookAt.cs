using UnityEngine;

/// <summary>
/// Has no behaviour yet; both callbacks are empty.
/// </summary>
public class SimpleLookAt : MonoBehaviour {
  // Use this for initialization
  void Start () {
	}

  // Update is called once per frame
  void Update () {
    
  }
}
