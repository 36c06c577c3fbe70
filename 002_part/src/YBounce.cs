/*
 * Moves the object's y along a sine wave around the height captured in Start, in world or local
 * space, keeping x and z.
 */
using UnityEngine;

public class YBounce : MonoBehaviour {
    public float speed = 1f;
    public float amount = 1f;

    public float startingY = 0f;
    public bool global = false;

    void Start() {
        if (global) {
            startingY = transform.position.y;
        }
        else {
            startingY = transform.localPosition.y;
        }
    }

	void Update () {
	    // Offset swings between -amount and +amount; with speed 1 one full cycle takes about 6.28
	    // seconds.
	    float y = Mathf.Sin(Time.time * speed) * amount + startingY;
	    
        if(global) {
            transform.position = new Vector3(transform.position.x, y, transform.position.z);
        } else {
            transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
        }
    }
}
