/*
 * Straight path segment between two points. MoveByDistance advances along it from a distance
 * already covered and reports how much distance is left over past the end.
 */
using UnityEngine;

public class LinearNavPathSegment : INavPath
{
	public Vector3 start;
	public Vector3 end;
	public float distance;
	public Vector3 difference;
	public Vector3 direction;

	public LinearNavPathSegment (Vector3 start,
	                             Vector3 end)
	{
		this.start = start;
		this.end = end;
		this.difference = end - start;
		this.distance = this.difference.magnitude;
		this.direction = this.difference / this.distance;
	}

	// --- Accessors ---

	public Vector3 Start {
		get { return start; }
	}

	public Vector3 End {
		get { return end; }
	}

	public float Distance {
		get { return distance; }
	}

	public float MoveByDistance(float startDistance,
	                            float distanceToTravel,
	                            out Vector3 pos,
	                            out Vector3 direction,
	                            out bool destReached)
	{
		direction = this.direction;

		Vector3 tempStart = start +
			startDistance * this.direction;

		float diff = Vector3.Distance(tempStart, end);

		// When less than distanceToTravel remains, the move stops at end and returns the excess so
		// a caller can carry it onto the next segment; e.g. length 10, startDistance 7 and travel
		// 5 leave 3, so it returns 2.
		if (diff < distanceToTravel) {
			pos = end;
			destReached = true;
			return distanceToTravel - diff;
		} else {
			pos = tempStart + distanceToTravel * this.direction;
			destReached = false;
			return 0.0f;
		}
	}

	public void DrawGizmo()
	{
		Gizmos.DrawLine(start, end);
	}
	

}
