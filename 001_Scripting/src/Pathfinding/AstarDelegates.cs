 using UnityEngine;
 using Pathfinding;
 
/** Callback for a specific node */
public delegate void NodeDelegate (GraphNode node);

/** Delegate for path callbacks */
public delegate void OnPathDelegate (Path p);

/** Delegate with a pathfinding script as the parameter. Used for scan events
 * \see Pathfinding.AstarPath.OnPreScan */
public delegate void OnScanDelegate (AstarPath script);

/** A callback called when a graph has just been created */
public delegate void OnGraphDelegate (NavGraph graph);

/** Delegate called with progress info. Used for callbacks when e.g a graph is being scanned.
 * \see Pathfinding.ScanningStage */
public delegate void OnScanStatus (Progress progress);

namespace Pathfinding {
	/** Called for each node */
	public delegate void GraphNodeDelegate (GraphNode node);
	
	/** Called for each node. May return false if searching is complete and the rest of the nodes can be ignored */
	public delegate bool GraphNodeDelegateCancelable (GraphNode node);
}
