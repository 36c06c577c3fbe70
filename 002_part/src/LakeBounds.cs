/*
 * Draws a red wire sphere of the given radius in the editor.
 */
using UnityEngine;

public class LakeBounds : MonoBehaviour {
	public float radius = 10f;

	void OnDrawGizmos(){
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
