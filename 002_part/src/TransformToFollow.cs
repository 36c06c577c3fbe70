/*
 * Holds the transform a trampoline's landing collider points to, which the jump handler follows
 * while the trampoline is pressed.
 */
using UnityEngine;

public class TransformToFollow : MonoBehaviour {

	public Transform transformToFollow;
}
