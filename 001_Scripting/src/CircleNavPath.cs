using UnityEngine;

/// <summary>
/// Arc about center from start to end, the shorter way, in the plane of both radii.
/// </summary>
public class CircleNavPath : INavPath
{
	private Vector3 start;

	private Vector3 end;

	private Vector3 center;

	private float radius;

	private Vector3 centerToStart;

	private Vector3 centerToEnd;

	private Vector3 axis;

	private float angleDegrees;

	private float distance;	

	public CircleNavPath (Vector3 start,
	                      Vector3 end,
	                      Vector3 center,
                          float radius)
	{
		this.start = start;
		this.end = end;
		this.center = center;
		this.radius = radius;

		this.centerToStart = start - center;
		this.centerToEnd = end - center;
		// Collinear radii give a zero axis, and the arc has no defined plane.
		this.axis = Vector3.Cross (centerToStart, centerToEnd).normalized;
		this.angleDegrees = Vector3.Angle(this.centerToStart, this.centerToEnd);

		// Arc length, e.g. 90 degrees with radius 2 gives about 3.14.
		this.distance = angleDegrees * (Mathf.PI / 180.0f) * radius;
	}

	// -- Accessors --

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
		// return circular move on axis...

		// first let's check if we are going to reach the end
		// of the circle segment by adding our distance
		
		// if so, we can set destReached to true and return our remainder...
		
		if (distance - startDistance < distanceToTravel) {
			
			// We will be reaching the end...
			pos = end;
			destReached = true;

			// The tangent at the end, along the direction of travel.
			direction = 
				Vector3.Cross(axis, centerToEnd).normalized;

			return distanceToTravel - (distance - startDistance);
			
		} else {

			// we are not reaching the end. let's move along the path
			// on the axis

			// calculate the angle for our new distance...
			float newToalDistance = startDistance + distanceToTravel;

			// Arc length over radius is the angle in radians, e.g. 1.57 / 2 = 0.785 radians, which
			// is 45 degrees.
			float ratio = newToalDistance / radius;

			float angleDegrees = ratio * Mathf.Rad2Deg;

			Vector3 dPos = Quaternion.AngleAxis(angleDegrees,
			                                    axis) * 
				              
							centerToStart;

			pos = dPos + center;

			// still need direction vector...

			direction = Vector3.Cross(axis, dPos).normalized;
			
			destReached = false;

			return 0.0f;
		}
	}

	public void DrawGizmo()
	{
		// will just draw little circles for now...
		Gizmos.DrawWireSphere(center, radius);
		
		Gizmos.DrawLine(center, start);
		Gizmos.DrawLine(center, end);

		Gizmos.DrawLine(start, end);
	}	

}
