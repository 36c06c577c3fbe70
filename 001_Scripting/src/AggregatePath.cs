using UnityEngine;
using System.Collections.Generic;

// Object to encapsulate a full path...

public class AggregatePath : INavPath
{
	/// <summary>
	/// Chains segments and measures distance along the whole chain.
	/// </summary>
	private List<INavPath> pathSegments;

	private float distance;

	// subtotal length for each one
	private float[] distanceSum;

	public AggregatePath (List<INavPath> segs)
	{
		this.pathSegments = segs;
		// distanceSum[i] is the total length up to the end of segment i, e.g. lengths 3 and 4 give
		// 3 and 7.
		this.distanceSum = new float[segs.Count];

		for (int i = 0; i < segs.Count; i++) {
			this.distance += this.pathSegments[i].Distance;
			this.distanceSum[i] = this.distance;
		}
	}

	// --- Accessors ---

	public Vector3 Start {
		// Throws on an empty list.
		get { return this.pathSegments[0].Start; }
	}

	public Vector3 End {
		get { return this.pathSegments[this.pathSegments.Count - 1].End; }
	}

	public float Distance {
		get { return this.distance; }
	}

	public List<INavPath> PathSegments {
		get { return pathSegments; }
	}

	public float MoveByDistance(float startDistance,
	                            float distanceToTravel,
	                            out Vector3 pos,
	                            out Vector3 direction,
	                            out bool destReached)
	{
		// find out which path segment we are on...

		// we will probably have to speed up this function
		// with some rudimentary search...
		int segI = -1;
		float lastSeg = 0.0f;
		for (int i = 0; i < this.pathSegments.Count; i++) {
			// Picks the first segment whose end lies beyond startDistance.
			if (startDistance < this.distanceSum[i]) {
				// we found it. let's stop!
				segI = i;
				if (i > 0) {
					lastSeg = this.distanceSum[i - 1];
				}
				break;
			}
		}

		// Past the end of the path: report the last segment's end point and move nothing.
		if (segI == -1) {
			// nothing found...
			// let's just return the last positions...
			INavPath lastPath = this.pathSegments[this.pathSegments.Count - 1];
			lastPath.MoveByDistance(lastPath.Distance,
			                        0.0f,
			                        out pos,
			                        out direction,
			                        out destReached);

			return 0.0f;
		}

		INavPath path = this.pathSegments[segI];

		float segmentStartDistance = startDistance - lastSeg;

		// let's actually move more than one segment

		int iters = 0;

		while (true) {
			float dist = path.MoveByDistance(segmentStartDistance,
		                           distanceToTravel,
		                           out pos,
		                           out direction,
		                           out destReached);
			// if our position has changed, let's break and be done
			if (dist == 0.0f) {
				return 0.0f;
			} else {

				// move to the next segment and try again...
				if (segI < this.pathSegments.Count - 1) {

					lastSeg = this.distanceSum[segI];
					segI = segI + 1;

					path = pathSegments[segI];

					// The carried-over remainder restarts at the beginning of the next segment.
					segmentStartDistance = startDistance - lastSeg;
				} else {
					// we're done...
					return dist;
				}
			}

			iters += 1;
		}
	}

	// aggregate draw gizmo
	public void DrawGizmo()
	{
		for (int i = 0; i < this.pathSegments.Count; i++) {

			this.pathSegments[i].DrawGizmo();

		}
	}

}
