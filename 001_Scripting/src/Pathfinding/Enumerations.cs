using UnityEngine;

namespace Pathfinding {
	/** How to visualize a graph in the scene view */
	public enum GraphDebugMode {
		/** Graph nodes have a color depending on their area ID */
		Areas,
		/// <summary>
		/// Colour nodes by the A* G, H or F score respectively.
		/// </summary>
		G,
		H,
		F,
		/** Graph nodes have a color depending on their penalty */
		Penalty,
		/** Shows connections from the nodes */
		Connections,
		Tags
	}
	
	/** How should the graph update objects be sent to the graphs */
	public enum GraphUpdateThreading {
		/// <summary>
		/// Picks where graph updates run, either the Unity main thread or a worker thread.
		/// </summary>
		UnityThread,
		SeparateThread,
		SeparateAndUnityInit,
	}
	
	/** Heuristic to use during pathfinding. */
	public enum Heuristic {
		/** The distance along the x and z axis added together. */
		Manhattan,
		/// <summary>
		/// Heuristic choice trades speed against exact shortest paths.
		/// </summary>
		DiagonalManhattan,
		Euclidean,
		/** heuristic = 0 everywhere.
		 * A* will behave exactly as Dijkstra's in this case. */
		None
	}
}
