/*
 * Contract for a pathfinder that can be turned on or off. It starts a path calculation from a
 * transform to a destination and reports success through a callback. Afterwards it gives the next
 * target and checks arrival.
 */
using UnityEngine;

public struct NextPathTargetInfo
{
	public Vector3 position;
	public bool isDestination;
	public float pathDistanceToDestination;
}

public delegate void OnPathCalculationCompleteCallback(bool successful);

public interface IAStarPathfinder {

	bool IsOn { get; set; }
	void StartPathCalculation(Transform player, Vector3 destination, OnPathCalculationCompleteCallback callback);
	NextPathTargetInfo NextImmediateTarget();
	bool ReachedDestination(float minDistanceToTarget = 1.5f);
}
