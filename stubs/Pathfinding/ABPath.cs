// Stand-in for the missing rest of the A* pathfinding library: the path from one point to another,
// found by A* over the nodes' connections.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	/** A path from startPoint to endPoint */
	public class ABPath : Path {
		public Vector3 startPoint;
		public Vector3 endPoint;
		/** The walkable nodes nearest to the points; set by Calculate */
		public GraphNode startNode;
		public GraphNode endNode;

		public ABPath (Vector3 start, Vector3 end) {
			startPoint = start;
			endPoint = end;
		}

		public override void Calculate (NavGraph graph) {
			AstarPath astar = AstarPath.active;
			float maxNearest = astar != null ? astar.maxNearestNodeDistance : float.PositiveInfinity;

			startNode = graph.GetNearestWalkable(startPoint);
			if (startNode == null || (startNode.position - startPoint).sqrMagnitude > maxNearest*maxNearest) {
				FailWithError("Couldn't find a walkable node close to the start point");
				return;
			}
			endNode = graph.GetNearestWalkable(endPoint);
			if (endNode == null || (endNode.position - endPoint).sqrMagnitude > maxNearest*maxNearest) {
				FailWithError("Couldn't find a walkable node close to the end point");
				return;
			}
			if (graph.areasUpToDate && startNode.Area != endNode.Area) {
				FailWithError("The start and end nodes are in different areas: no path connects them");
				return;
			}

			// A*: open nodes by cost so far plus the heuristic's estimate of the rest. A node may be
			// queued more than once; only the first time it comes out (its cheapest) counts.
			Dictionary<GraphNode, float> costSoFar = new Dictionary<GraphNode, float>();
			Dictionary<GraphNode, GraphNode> cameFrom = new Dictionary<GraphNode, GraphNode>();
			HashSet<GraphNode> closed = new HashSet<GraphNode>();
			PriorityQueue<GraphNode, float> open = new PriorityQueue<GraphNode, float>();

			costSoFar[startNode] = 0f;
			open.Enqueue(startNode, EstimateCost(startNode));
			bool found = false;

			while (open.Count > 0) {
				GraphNode current = open.Dequeue();
				if (closed.Contains(current)) continue;
				if (current == endNode) {
					found = true;
					break;
				}
				closed.Add(current);
				float currentCost = costSoFar[current];
				current.GetConnections(delegate (GraphNode other) {
					if (!other.Walkable || closed.Contains(other)) return;
					float cost = currentCost + (other.position - current.position).magnitude;
					float known;
					if (costSoFar.TryGetValue(other, out known) && known <= cost) return;
					costSoFar[other] = cost;
					cameFrom[other] = current;
					open.Enqueue(other, cost + EstimateCost(other));
				});
			}

			if (!found) {
				FailWithError("Searched all nodes reachable from the start, but the end was not among them");
				return;
			}

			path = new List<GraphNode>();
			GraphNode n = endNode;
			while (n != startNode) {
				path.Add(n);
				n = cameFrom[n];
			}
			path.Add(startNode);
			path.Reverse();

			vectorPath = new List<Vector3>(path.Count);
			for (int i = 0; i < path.Count; i++) vectorPath.Add(path[i].position);
			CompleteState = PathCompleteState.Complete;
		}

		/** Estimated cost from node to the end node, as AstarPath's heuristic and heuristicScale say */
		float EstimateCost (GraphNode node) {
			AstarPath astar = AstarPath.active;
			Heuristic h = astar != null ? astar.heuristic : Heuristic.Euclidean;
			float scale = astar != null ? astar.heuristicScale : 1f;
			Vector3 d = endNode.position - node.position;
			float dx = Mathf.Abs(d.x);
			float dy = Mathf.Abs(d.y);
			float dz = Mathf.Abs(d.z);
			if (h == Heuristic.Manhattan) return (dx + dy + dz)*scale;
			if (h == Heuristic.DiagonalManhattan) {
				float diag = Mathf.Min(dx, dz);
				return (diag*1.41421356f + (Mathf.Max(dx, dz) - diag) + dy)*scale;
			}
			if (h == Heuristic.None) return 0f;
			return d.magnitude*scale;
		}
	}
}
