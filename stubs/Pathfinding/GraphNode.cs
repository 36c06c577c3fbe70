// Stand-in for the missing rest of the A* pathfinding library: the node base class.
using UnityEngine;

namespace Pathfinding {
	/** One node of a graph: where it stands, whether it can be walked on, and which connected region it is in */
	public abstract class GraphNode {
		/** World position of the node */
		public Vector3 position;

		/** Connected region, numbered from 1 by AstarPath.FloodFill. Nodes with the same area reach each other. 0 for unwalkable or not yet filled nodes. */
		public uint Area;

		bool walkable = true;

		public bool Walkable {
			get { return walkable; }
			set { walkable = value; }
		}

		/** Calls del with every node this node has a connection to */
		public abstract void GetConnections (GraphNodeDelegate del);
	}
}
