/*
 * Plays the AudioSource on this same GameObject whenever JumpStart is called.
 */
using UnityEngine;

public class FishEventHandler : MonoBehaviour
{
	void JumpStart() {
		GetComponent<AudioSource>().Play();
	}
}
