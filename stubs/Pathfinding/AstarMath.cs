// Stand-in for the missing rest of the A* pathfinding library: the maths helper the scripts call.
using UnityEngine;

namespace Pathfinding {
	/** Small maths helpers */
	public static class AstarMath {
		/** Squared distance between a and b, counting only the x and z axes */
		public static float SqrMagnitudeXZ (Vector3 a, Vector3 b) {
			float dx = b.x - a.x;
			float dz = b.z - a.z;
			return dx*dx + dz*dz;
		}
	}
}
