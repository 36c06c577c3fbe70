/*
 * Holds a planned move from source to dest for a body of playerRadius, with the difference, unit
 * direction and length precomputed.
 */
using UnityEngine;

public struct MoveRequest
{

	public Vector3 source;

	public Vector3 dest;

	public float playerRadius;

	public Vector3 diff; 
	
	public Vector3 direction;

	public float distance;
	
	/// <summary>
	/// Stationary request: dest equals pos, and direction and distance are zero.
	/// </summary>
	public MoveRequest (Vector3 pos,
	                    float playerRadius)
	{
		this.source = pos;
		this.dest = pos;
		this.playerRadius = playerRadius;
		this.diff = Vector3.zero;
		this.direction = Vector3.zero;
		this.distance = 0.0f;
	}

	public MoveRequest (Vector3 source,
	                    Vector3 dest,
	                    float playerRadius)
	{
		this.source = source;
		this.dest = dest;
		this.playerRadius = playerRadius;

		// E.g. source at the origin and dest (3,4,0) give distance 5 and direction (0.6,0.8,0).
		this.diff = dest - source;
		this.direction = this.diff.normalized;
		this.distance = this.diff.magnitude;
	}
}
