// Stand-in for the missing rest of the A* pathfinding library: the scene object that holds the
// graph, runs the queued work items and then calculates the queued paths, in its Update.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/** The graphs of the scene; this game uses one grid graph */
[System.Serializable]
public class AstarData {
	public GridGraph gridGraph;
}

public class AstarPath : MonoBehaviour {
	/** The AstarPath object of the scene */
	public static AstarPath active;

	public AstarData astarData;
	/** Whether the graph is scanned in Start */
	public bool scanOnStartup = true;
	/** How the remaining cost of a path is estimated */
	public Heuristic heuristic = Heuristic.Euclidean;
	public float heuristicScale = 1f;
	/** A path fails when its start or end point is farther than this from every walkable node */
	public float maxNearestNodeDistance = 100f;
	/** Which paths are logged when they are returned */
	public PathLog logPathResults = PathLog.OnlyErrors;

	/** A piece of work run on the graph between path calculations */
	public struct AstarWorkItem {
		/** Called once per frame with force false until it returns true (done); force true asks it to finish at once */
		public System.Func<bool, bool> update;

		public AstarWorkItem (System.Func<bool, bool> update) {
			this.update = update;
		}
	}

	List<AstarWorkItem> workItems = new List<AstarWorkItem>();
	Queue<Path> pathQueue = new Queue<Path>();

	void Awake () {
		active = this;
		if (astarData == null) astarData = new AstarData();
		if (astarData.gridGraph == null) astarData.gridGraph = new GridGraph();
	}

	void Start () {
		if (scanOnStartup && astarData.gridGraph.nodes == null) Scan();
	}

	void OnDestroy () {
		if (active == this) active = null;
	}

	/** Work items first; paths are calculated only in a frame where no work item is left, so no path reads a graph half updated */
	void Update () {
		if (!PerformWorkItems()) return;
		ProcessPaths();
	}

	/** Builds the graph anew from the physics and flood fills it */
	public void Scan () {
		if (astarData == null) astarData = new AstarData();
		if (astarData.gridGraph == null) astarData.gridGraph = new GridGraph();
		astarData.gridGraph.ScanInternal();
		FloodFill();
	}

	public void AddWorkItem (AstarWorkItem item) {
		workItems.Add(item);
	}

	/** Queues a flood fill as a work item of its own, after those already queued */
	public void QueueWorkItemFloodFill () {
		AddWorkItem(new AstarWorkItem(delegate (bool force) {
			FloodFill();
			return true;
		}));
	}

	/** Runs the work items in order, each until it is done; false when one is still going, to go on next frame */
	bool PerformWorkItems () {
		while (workItems.Count > 0) {
			AstarWorkItem item = workItems[0];
			bool done = item.update == null || item.update(false);
			if (!done) return false;
			workItems.RemoveAt(0);
		}
		return true;
	}

	/** Numbers the connected regions of walkable nodes (GraphNode.Area), so a path between regions fails at once */
	public void FloodFill () {
		GridGraph graph = astarData != null ? astarData.gridGraph : null;
		if (graph == null || graph.nodes == null) return;

		graph.GetNodes(delegate (GraphNode node) {
			node.Area = 0;
			return true;
		});
		uint area = 0;
		Stack<GraphNode> stack = new Stack<GraphNode>();
		graph.GetNodes(delegate (GraphNode seed) {
			if (!seed.Walkable || seed.Area != 0) return true;
			area++;
			seed.Area = area;
			stack.Push(seed);
			while (stack.Count > 0) {
				GraphNode node = stack.Pop();
				node.GetConnections(delegate (GraphNode other) {
					if (other.Walkable && other.Area == 0) {
						other.Area = area;
						stack.Push(other);
					}
				});
			}
			return true;
		});
		graph.areasUpToDate = true;
	}

	/** Queues p to be calculated by the active AstarPath */
	public static void StartPath (Path p) {
		if (active == null) {
			p.FailWithError("There is no AstarPath object in the scene");
			p.SetState(PathState.Returned);
			p.ReturnPath();
			return;
		}
		p.SetState(PathState.PathQueue);
		active.pathQueue.Enqueue(p);
	}

	/** Calculates and returns the paths queued so far; paths queued by their callbacks wait for the next frame */
	void ProcessPaths () {
		int count = pathQueue.Count;
		for (int i = 0; i < count; i++) {
			Path p = pathQueue.Dequeue();
			p.SetState(PathState.Processing);
			if (!p.error) {
				GridGraph graph = astarData.gridGraph;
				if (graph == null) {
					p.FailWithError("There is no grid graph");
				}
				else {
					if (graph.nodes == null) Scan();
					p.Calculate(graph);
				}
			}
			p.SetState(PathState.ReturnQueue);
			LogPathResults(p);
			p.SetState(PathState.Returned);
			p.ReturnPath();
		}
	}

	void LogPathResults (Path p) {
		if (logPathResults == PathLog.None) return;
		if (p.error) {
			Debug.Log("Path failed: " + p.errorLog);
		}
		else if (logPathResults != PathLog.OnlyErrors) {
			Debug.Log("Path completed: " + p.vectorPath.Count + " points");
		}
	}
}
