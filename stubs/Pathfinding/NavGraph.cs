// Stand-in for the missing rest of the A* pathfinding library: the graph base class.
using UnityEngine;

namespace Pathfinding {
	/** Base class of the graphs */
	public abstract class NavGraph {
		/** Whether the nodes' Area values still describe the graph: set by a flood fill, cleared by any change to nodes or connections */
		public bool areasUpToDate;

		/** The AstarPath object that holds the graph */
		public AstarPath active {
			get { return AstarPath.active; }
		}

		/** Builds all nodes of the graph anew */
		public abstract void ScanInternal ();

		/** Calls del for each node until it returns false */
		public abstract void GetNodes (GraphNodeDelegateCancelable del);

		/** The walkable node closest to position, or null when there is none */
		public abstract GraphNode GetNearestWalkable (Vector3 position);
	}
}
