/*
 * Enables the listed scripts and activates the listed objects when this object's renderer becomes
 * visible to any camera, and disables and deactivates them once no camera sees it.
 */
using UnityEngine;

public class AutoHider : MonoBehaviour {

	public MonoBehaviour[] scripts;
    public GameObject[] objs;

	public AutoHider() {
	}

	void OnBecameInvisible() {
		for (int i = 0; i < scripts.Length; i++) {
			scripts[i].enabled = false;
		}
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].SetActive(false);
        }
    }

	void OnBecameVisible() {
		for (int i = 0; i < scripts.Length; i++) {
			scripts[i].enabled = true;
		}
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].SetActive(true);
        }
    }
}
