// Stand-in for the missing rest of the A* pathfinding library: a node of a GridGraph.
using UnityEngine;

namespace Pathfinding {
	/** A cell of a GridGraph. Its connections are one bit per direction (see GridGraph.neighbourXOffsets). */
	public class GridNode : GraphNode {
		/** The graph that holds this node */
		public GridGraph graph;

		/** One bit per direction, set by GridGraph.CalculateConnections */
		public int connections;

		int nodeInGridIndex;

		public GridNode (GridGraph graph) {
			this.graph = graph;
		}

		/** Index of the node in graph.nodes, z*width + x. Must be kept equal to its slot when nodes are moved in the array. */
		public int NodeInGridIndex {
			get { return nodeInGridIndex; }
			set { nodeInGridIndex = value; }
		}

		public bool HasConnectionInDirection (int dir) {
			return ((connections >> dir) & 1) != 0;
		}

		public void SetConnectionInDirection (int dir, bool value) {
			if (value) connections |= 1 << dir;
			else connections &= ~(1 << dir);
		}

		/** The neighbour one step in direction dir, or null outside the grid */
		public GridNode GetNeighbourAlongDirection (int dir) {
			int x = nodeInGridIndex % graph.width;
			int z = nodeInGridIndex / graph.width;
			int nx = x + GridGraph.neighbourXOffsets[dir];
			int nz = z + GridGraph.neighbourZOffsets[dir];
			if (nx < 0 || nz < 0 || nx >= graph.width || nz >= graph.depth) return null;
			return graph.nodes[nz*graph.width + nx];
		}

		public override void GetConnections (GraphNodeDelegate del) {
			for (int dir = 0; dir < 8; dir++) {
				if (HasConnectionInDirection(dir)) {
					GridNode other = GetNeighbourAlongDirection(dir);
					if (other != null) del(other);
				}
			}
		}
	}
}
