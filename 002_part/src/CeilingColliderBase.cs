using UnityEngine;

public abstract class CeilingColliderBase : MonoBehaviour
{
	// Given a 2-D position on the terrain plane,
	// What is the maximum allowable height given the locations of things that the player can collide with?
	// Used for limiting player jumping/flying position.
	public abstract float MaxRecommendedHeight(Vector3 position);
}
