// Stand-in for the missing rest of the A* pathfinding library: the path base class. A path is
// queued with AstarPath.StartPath, calculated in AstarPath's Update and handed back through its
// callback. Users that keep it Claim it and Release it when done.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Util;

namespace Pathfinding {
	public abstract class Path : IAstarPooledObject {
		/** The path as world points */
		public List<Vector3> vectorPath = new List<Vector3>();
		/** The path as nodes */
		public List<GraphNode> path = new List<GraphNode>();
		/** Called when the path is returned */
		public OnPathDelegate callback;
		/** Why the path failed, when it did */
		public string errorLog = "";

		PathState state = PathState.Created;
		PathCompleteState completeState = PathCompleteState.NotCalculated;
		List<object> claimed = new List<object>();

		public PathState GetState () {
			return state;
		}

		/** Moves the path along its life; only AstarPath and Seeker do this */
		public void SetState (PathState s) {
			state = s;
		}

		public PathCompleteState CompleteState {
			get { return completeState; }
			set { completeState = value; }
		}

		/** True when the path failed or was aborted */
		public bool error {
			get { return completeState == PathCompleteState.Error; }
		}

		/** Aborts the path: it is not calculated (if not yet) and is returned as failed */
		public void Error () {
			completeState = PathCompleteState.Error;
		}

		/** Fails the path with a reason */
		public void FailWithError (string msg) {
			if (errorLog.Length > 0) errorLog += "; ";
			errorLog += msg;
			Error();
		}

		/** Marks the path as used by o, so it is not cleared while o holds it */
		public void Claim (object o) {
			if (o == null) throw new System.ArgumentNullException("o");
			if (claimed.Contains(o)) throw new System.ArgumentException("The path has already been claimed by this object");
			claimed.Add(o);
		}

		/** Ends o's claim. When no claim is left the path is cleared (see OnEnterPool). */
		public void Release (object o) {
			if (!claimed.Remove(o)) throw new System.ArgumentException("The path is released by an object which has not claimed it");
			if (claimed.Count == 0) OnEnterPool();
		}

		/** Drops the results and the callback: the path is not to be used any more */
		public void OnEnterPool () {
			vectorPath = null;
			path = null;
			callback = null;
		}

		/** Fills path and vectorPath by searching graph, or fails */
		public abstract void Calculate (NavGraph graph);

		/** Calls the callback with this path */
		public void ReturnPath () {
			if (callback != null) callback(this);
		}
	}
}
