// Stand-in for the missing rest of the A* pathfinding library: the integer coordinate types.
using UnityEngine;

namespace Pathfinding {
	/** Two integer coordinates, e.g. a cell offset on a grid (x along the grid's x, y along its z) */
	public struct Int2 {
		public int x;
		public int y;

		public Int2 (int x, int y) {
			this.x = x;
			this.y = y;
		}

		public override string ToString () {
			return "(" + x + ", " + y + ")";
		}
	}

	/** Three integer coordinates, e.g. a voxel vertex */
	public struct Int3 {
		public int x;
		public int y;
		public int z;

		public Int3 (int x, int y, int z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString () {
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	/** A rectangle of grid cells. Nothing here orders the corners: a rect may be built with xmin > xmax and the caller swaps them. */
	public struct IntRect {
		public int xmin;
		public int ymin;
		public int xmax;
		public int ymax;

		public IntRect (int xmin, int ymin, int xmax, int ymax) {
			this.xmin = xmin;
			this.ymin = ymin;
			this.xmax = xmax;
			this.ymax = ymax;
		}

		/** The rect grown by range cells on every side */
		public IntRect Expand (int range) {
			return new IntRect(xmin - range, ymin - range, xmax + range, ymax + range);
		}

		/** The part that a and b have in common. When they do not overlap, a min ends up past its max and loops over the rect run no times. */
		public static IntRect Intersection (IntRect a, IntRect b) {
			return new IntRect(Mathf.Max(a.xmin, b.xmin), Mathf.Max(a.ymin, b.ymin), Mathf.Min(a.xmax, b.xmax), Mathf.Min(a.ymax, b.ymax));
		}

		public override string ToString () {
			return "[x: " + xmin + "..." + xmax + ", y: " + ymin + "..." + ymax + "]";
		}
	}
}
