/*
 * Bobs a UI element up and down: y = cos((time - startTime + offset) × speed) × amplitude. Restart
 * resets the phase, so with offset 0 it starts at the top, y = 10 by default.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class TutorialArrow : MonoBehaviour {

	RectTransform rt;
	public float offset;

	public float startTime;

	public float speed = 1f;
	public float amplitude = 10f;

	// Use this for initialization
	void Start () {
		rt = GetComponent<RectTransform>();
	}

	public void Restart() {
		startTime = Time.time;
	}

	// Update is called once per frame
	void Update () {
		rt.localPosition = new Vector3(rt.localPosition.x, 
		                               Mathf.Cos( (Time.time - startTime + offset)*speed) * amplitude, 
		                               rt.localPosition.z);
	}
}
