// Stand-in for the missing rest of the A* pathfinding library: the component that asks for paths
// for its GameObject and hands them back through pathCallback.
using UnityEngine;
using Pathfinding;

public class Seeker : MonoBehaviour {
	/** Called with every path this seeker returns */
	public OnPathDelegate pathCallback;

	Path path;
	OnPathDelegate tmpPathCallback;

	/** The last path started */
	public Path GetCurrentPath () {
		return path;
	}

	/** True when no path is started or the last one has been returned */
	public bool IsDone () {
		return path == null || path.GetState() == PathState.Returned;
	}

	public Path StartPath (Vector3 start, Vector3 end) {
		return StartPath(start, end, null);
	}

	/** Starts a path from start to end. It is calculated in a coming AstarPath Update, then callback (if any) and pathCallback get it. A path still pending is aborted and not returned. */
	public Path StartPath (Vector3 start, Vector3 end, OnPathDelegate callback) {
		if (path != null && !IsDone()) path.FailWithError("Canceled because a new path was requested");
		ABPath p = new ABPath(start, end);
		path = p;
		tmpPathCallback = callback;
		p.callback = OnPathComplete;
		AstarPath.StartPath(p);
		return p;
	}

	void OnPathComplete (Path p) {
		// Only the last path started is returned; those it replaced are dropped.
		if (p != path) return;
		// The ends of a found path are the points asked for, not the centres of their nodes.
		ABPath ab = p as ABPath;
		if (ab != null && !ab.error && ab.vectorPath.Count > 0) {
			if (ab.vectorPath.Count == 1) ab.vectorPath.Add(ab.endPoint);
			ab.vectorPath[0] = ab.startPoint;
			ab.vectorPath[ab.vectorPath.Count - 1] = ab.endPoint;
		}
		OnPathDelegate c = tmpPathCallback;
		tmpPathCallback = null;
		if (c != null) c(p);
		if (pathCallback != null) pathCallback(p);
	}

	void OnDestroy () {
		if (path != null && !IsDone()) path.Error();
		pathCallback = null;
		tmpPathCallback = null;
	}
}
