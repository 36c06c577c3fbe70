// Stand-in for the missing rest of the A* pathfinding library: the small types that the library's
// interfaces and delegates name (IRaycastableGraph, IUpdatableGraph, OnScanStatus). Nothing in the
// game calls into them, so they only hold their values.
using UnityEngine;

namespace Pathfinding {
	/** What a linecast on a graph hit */
	public struct GraphHitInfo {
		/** Start of the line */
		public Vector3 origin;
		/** Where the line hit an obstacle, or its end when nothing was hit */
		public Vector3 point;
		/** The last node the line went through */
		public GraphNode node;
	}

	/** Describes a part of a graph to update */
	public class GraphUpdateObject {
		/** The world-space box whose nodes are updated */
		public Bounds bounds;
		/** Whether the nodes' walkability is checked against the physics again */
		public bool updatePhysics = true;

		public GraphUpdateObject () {
		}

		public GraphUpdateObject (Bounds b) {
			bounds = b;
		}
	}

	/** How far a long task (e.g. a scan) has come */
	public struct Progress {
		/** From 0 to 1 */
		public float progress;
		public string description;

		public Progress (float p, string d) {
			progress = p;
			description = d;
		}
	}
}
