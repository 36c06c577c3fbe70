/*
 * Graphs that support tests along a straight line. The four Linecast overloads add, in turn, a
 * starting node hint, hit details through an out parameter, and a list that receives the traced
 * nodes.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
namespace Pathfinding {
	public interface IRaycastableGraph {
		bool Linecast (Vector3 start, Vector3 end);
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint);
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace );
	}
}
