using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Pathfinding;

[RequireComponent(typeof(Seeker))]
public partial class AStarPathfinder : MonoBehaviour, IAStarPathfinder
{
	public float updateGraphDistance = 10f;
	public bool updateGridRotation = true;
	public float gridUpdateHeightOffset = 10f;
	public bool gridUpdateWithFullScan;
	public bool gridUpdateAllNodes;
	public bool floodFill;
	
	public float nextTargetInPathReachedDistance = 0.5f;
	public float AngleDiffThreshold = 15f;
	protected Path pathObj;
	private float lastFoundWaypointTime = -9999f;
	private int currentWaypointIndex = 0;
	
	private bool isOn = false;
	
	// Internal
	private GridNode[] tmp;
	private Seeker seeker;
	private GridGraph graph;
	private Transform player;
	private Vector3 destination;
	private OnPathCalculationCompleteCallback callback;
	
	void Awake()
	{
		seeker = GetComponent<Seeker>();
	}
	
	void Start()
	{
		seeker.pathCallback += onPathCalculationComplete;
		graph = AstarPath.active.astarData.gridGraph;
	}
	
	public bool IsOn {
		get {
			return isOn;
		}
		set {
			isOn = value;
			// Turning off aborts any pending search and drops the claimed path. NWaypoints then
			// reports -1.
			if (!isOn) {
				// make sure we stop any current path calculation
				if (seeker != null && !seeker.IsDone())
					seeker.GetCurrentPath().Error();
				
				// kill the path
				if (pathObj != null) pathObj.Release(this);
				pathObj = null;
			}
		}
	}
	
	public bool UpdatingGraph { get; private set; }
	
	public List<Vector3> Path {
		get {
			return pathObj.vectorPath;
		}
	}

	public int CurrentWaypointIndex {
		get {
			return currentWaypointIndex;
		}
	}
	
	public int NWaypoints {
		get {
			if (pathObj == null) return -1;
			return pathObj.vectorPath.Count;
		}
	}

	public void StartPathCalculation(Transform player,Vector3 destination,OnPathCalculationCompleteCallback callback)
	{
		if (graph == null) {
			if(Debug.isDebugBuild)
				Debug.Log("No grid graph defined!");
			return;
		}
		
		this.player = player;
		this.destination = destination;
		this.callback = callback;
		
		// The grid is centred halfway between player and destination so that both ends fall inside
		// it.
		Vector3 pathMid = this.player.position + (this.destination - this.player.position)/2f;
		
		
		Vector3 graph_center_point = PointToGraphSpace(graph.center);
		Vector3 path_mid_point = PointToGraphSpace(pathMid);
		
		if(AstarMath.SqrMagnitudeXZ(graph_center_point,path_mid_point) > (updateGraphDistance*updateGraphDistance)) {
			UpdateGraphAndStartPath();
		}
		else {
			seeker.StartPath(this.player.position,this.destination);
		}
	}

	public virtual void onPathCalculationComplete(Path path)
	{
		//convert to expected format
		ABPath abpath = path as ABPath;
		// Claim is taken before the error check so that the Release below balances it.
		if(abpath == null) {
			//This error will happen if you try to use a seeker.StartPath which defaults to multi-target paths
			throw new System.Exception("This function only handles ABPaths, do not use special path types");
		}
		
		//increase reference count
		abpath.Claim(this);
		
		// path failed?
		if(abpath.error) {
			abpath.Release(this);
			if(callback != null)
				callback(false);
			return;
		}
		
		// kill previous path
		if (pathObj != null) pathObj.Release(this);
		
		//process path results
		pathObj = abpath;
		currentWaypointIndex=0;
		
		if(callback != null)
			callback(true);
	}
	
	public void UpdateGraphAndStartPath()
	{
		// A second request while a rebuild is queued is dropped. The rebuild in flight still
		// starts a path with the newest player and destination.
		if(UpdatingGraph) return;
		
		// A full scan rebuilds the grid synchronously in this frame, so the path can be started
		// right after it.
		if(gridUpdateWithFullScan) {
			Vector3 pathMid = player.position + (destination - player.position)/2f;
			UpdateGraphTransform(pathMid);
			var gg = graph as NavGraph;
			gg.active.Scan();
			seeker.StartPath(player.position,destination);
		}
		else {
			UpdatingGraph = true;
			IEnumerator ie = UpdateGraphCoroutine();
			// The coroutine runs as an A* work item, one step per call, so the graph is never read
			// by a path search while it is half rebuilt. When forced, every remaining step runs at
			// once. The path is requested only after the last step.
			AstarPath.active.AddWorkItem(new AstarPath.AstarWorkItem( delegate (bool force) {
				if(force) { while(ie.MoveNext()) {} }
					bool done = !ie.MoveNext();
				if(done) {
					UpdatingGraph = false;
					seeker.StartPath(player.position,destination);
				}
				return done;
			}));
		}
	}
	
	/// <summary>Updates part of the grid graph asynchronously which is reasonably close to the path start and end position</summary>
	IEnumerator UpdateGraphCoroutine()
	{
		Vector3 newGraphCenter = player.position + (destination - player.position)/2f;
		
		//Calculate delta between current and new center points
		Vector3 deltaVector3 = PointToGraphSpace(newGraphCenter) - PointToGraphSpace(graph.center);
		deltaVector3.x = Mathf.Round(deltaVector3.x);
		deltaVector3.z = Mathf.Round(deltaVector3.z);
		deltaVector3.y = 0;
		
		// If the rounded shift is zero, nothing moves and no nodes are touched.
		if(deltaVector3==Vector3.zero) yield break;
		
		// The node shift is the opposite of the centre's move. Example: the centre moves +3 along
		// x, so offset.x is -3 and the node stored at x=5 lands at x=2.
		Int2 offset = new Int2(-Mathf.RoundToInt(deltaVector3.x),-Mathf.RoundToInt(deltaVector3.z));
		
		// do position update
		UpdateGraphTransform(newGraphCenter);
		
		if(tmp == null || tmp.Length != graph.nodes.Length) tmp = new GridNode[graph.nodes.Length];
		int width = graph.width;
		int depth = graph.depth;
		GridNode[] nodes = graph.nodes;
		
		// if we have full nodes, thats our only option. otherwise we can
		// skip updating nodes when the offset is too large
		if(!gridUpdateAllNodes && Mathf.Abs(offset.x) <= width && Mathf.Abs(offset.y) <= depth) {
			for (int z=0;z<depth;z++) {
				int pz = z*width;
				// Adding width or depth before the modulo keeps the index non-negative for
				// negative offsets. Example: width 10, x=1, offset -3 gives (1-3+10)%10 = 8, so
				// nodes that leave one edge wrap around to the other.
				int tz = ((z+offset.y+depth) % depth)*width;
				for (int x=0;x<width;x++) {
					tmp[tz + (x+offset.x+width) % width] = nodes[pz+x];
				}
			}
			// Nodes are first written to tmp and only then copied back. Writing straight into
			// nodes would overwrite entries that have not been moved yet.
			yield return null;
			
			for (int z=0;z<depth;z++) {
				int pz = z*width;
				for (int x=0;x<width;x++) {
					GridNode node = tmp[pz + x];
					// Each node's stored index must match its new slot, or lookups by index would
					// return the wrong node.
					node.NodeInGridIndex = pz+x;
					nodes[pz+x] = node;
				}
			}
			
			// Calculate which part of the grid is newly exposed after moving the grid
			IntRect r = new IntRect(0, 0, offset.x, offset.y);
			
			int minz = r.ymax;
			int maxz = depth;
			
			if (r.xmin > r.xmax) {
				int tmp2 = r.xmax;
				r.xmax = width+r.xmin;
				r.xmin = width+tmp2;
			}
			
			if (r.ymin > r.ymax) {
				int tmp2 = r.ymax;
				r.ymax = depth+r.ymin;
				r.ymin = depth+tmp2;
				
				// With a negative z offset the exposed rows sit at the top. The column pass then
				// covers the rows below them, 0..ymin, instead of ymax..depth.
				minz = 0;
				maxz = r.ymin;
			}
			
			// Expand by one and make sure nodes adjacent to the edits get a recalculation as well
			r = r.Expand(graph.erodeIterations+1);
			// Clamp to min 0,0
			r = IntRect.Intersection(r, new IntRect(0,0,width,depth));
			
			yield return null;
			
			// Full rows in the exposed z band are updated across the whole width. The following
			// loop covers the exposed columns over the remaining rows.
			for (int z=r.ymin;z<r.ymax;z++) {
				for (int x=0;x<width;x++) {
					graph.UpdateNodePositionCollision(nodes[z*width + x],x,z, false);
				}
			}
			
			yield return null;
			
			for (int z=minz;z<maxz;z++) {
				for (int x=r.xmin;x<r.xmax;x++) {
					graph.UpdateNodePositionCollision(nodes[z*width + x],x,z, false);
				}
			}
			
			yield return null;
			
			// Connections are recalculated only after positions and collisions are done, because
			// they read neighbouring nodes.
			for (int z=r.ymin;z<r.ymax;z++) {				
				for (int x=0;x<width;x++) {
					graph.CalculateConnections(nodes,x,z,nodes[z*width + x]);
				}
			}
			
			yield return null;
			
			for (int z=minz;z<maxz;z++) {				
				for (int x=r.xmin;x<r.xmax;x++) {
					graph.CalculateConnections(nodes,x,z,nodes[z*width + x]);
				}
			}

			yield return null;
			// Border nodes had wrap-around neighbours after the shift, so every edge node gets its
			// connections rebuilt.
			for (int z=0;z<depth;z++) {				
				for (int x=0;x<width;x++) {
					if(x == 0 || z == 0 || x >= width-1 || z >= depth-1)
						graph.CalculateConnections(nodes,x,z,nodes[z*width + x]);
				}
			}
		}
		else {
			for (int z=0;z<depth;z++) {
				for (int x=0;x<width;x++) {
					graph.UpdateNodePositionCollision(nodes[z*width + x],x,z, false);
				}
			}
			for (int z=0;z<depth;z++) {
				for (int x=0;x<width;x++) {
					graph.CalculateConnections(nodes,x,z,nodes[z*width + x]);
				}
			}
		}
		
		// Flood fill runs on a later frame as its own work item, once the node updates have
		// finished.
		if(floodFill) {
			yield return null;
			AstarPath.active.QueueWorkItemFloodFill();
		}
	}
	
	private void UpdateGraphTransform(Vector3 newGraphCenter)
	{
		// The centre is moved down along the player's up vector by the height offset, keeping the
		// player above the grid plane.
		graph.center = newGraphCenter - player.up*gridUpdateHeightOffset;
		
		if(updateGridRotation) {
			Quaternion rotation = Quaternion.LookRotation(player.forward,player.up);
			graph.rotation = rotation.eulerAngles;
			
			// normalize to 360 degree angles
			graph.rotation.x %= 360f;
			graph.rotation.y %= 360f;
			graph.rotation.z %= 360f;
			
			// snap to nearest axis
			if((graph.rotation.z >= 45f && graph.rotation.z < 135f) || (graph.rotation.z >= 225f && graph.rotation.z < 315f)) {
				if((graph.rotation.y >= 45f && graph.rotation.y < 135f) || (graph.rotation.y >= 225f && graph.rotation.y < 315f)) {
					graph.maxClimbAxis = 2; // z axis is climbable
				}
				else {
					graph.maxClimbAxis = 0; // x axis is climbable
				}
			}
			else {
				graph.maxClimbAxis = 1; // y axis is climbable
			}
		}	
		// Must run after center and rotation change, or the graph's transform keeps using the old
		// values.
		graph.GenerateMatrix();
	}
	
	public bool ApplyAngleDiffThresholdHeuristic()
	{
		// Compares every segment with each later non-adjacent segment. If any pair differs by more
		// than the threshold, the path is left unchanged.
		for(int i=0; i<pathObj.vectorPath.Count-2; i++) {	
			Vector3 incomingVector = pathObj.vectorPath[i+1]-pathObj.vectorPath[i];			
			for(int j=i+2; j<pathObj.vectorPath.Count-1; j++) {
				Vector3 outgoingVector = pathObj.vectorPath[j+1]-pathObj.vectorPath[j];
				//This heuristic only checks for angle disparity to the outgoing-most vector, as it decays for previous angles
				if(Vector3.Angle(incomingVector,outgoingVector) > AngleDiffThreshold) {
					//one angle exceeds the threshold - stop checking and return false
					return false;
				}
			}
		}
		//no angle was greater than threshold, so we can proceed to optimize path
		//this just removes all waypoints between the start and end of the path
		//we could iterate this routine so we simply discard the nearest waypoint
		//until it no longer satisfies the conditions, but that revealed plenty of discontinuities
		if(pathObj.vectorPath.Count >= 2) {
			List<Vector3> tmpList = new List<Vector3>();
			tmpList.Add(pathObj.vectorPath[0]);
			tmpList.Add(pathObj.vectorPath[pathObj.vectorPath.Count-1]);
			pathObj.vectorPath = tmpList;
			return true;
		}
		return true;
	}
	
	public NextPathTargetInfo NextImmediateTarget()
	{
		Vector3 virtualCurrentLocation = player.position;
		
		NextPathTargetInfo ret = new NextPathTargetInfo();
		if(pathObj == null || pathObj.vectorPath == null || pathObj.vectorPath.Count == 0) {
			return ret;
		}
		
		List<Vector3> waypoints = pathObj.vectorPath;
		
		//if cached path has only end point, insert the current location as start point
		if(waypoints.Count == 1) {
			waypoints.Insert(0,virtualCurrentLocation);
		}
		
		if(currentWaypointIndex >= waypoints.Count) {
			currentWaypointIndex = waypoints.Count - 1;
		}
		// Index 0 is the start of the path and is skipped.
		if(currentWaypointIndex <= 1) {
			//ignore path start point which we don't have any use for
			currentWaypointIndex = 1;
		}
		
		// Advances past every intermediate waypoint within the reach distance on XZ. The last
		// waypoint is never skipped.
		while(true) {
            if(currentWaypointIndex < waypoints.Count - 1) {
				float distToWaypoint = XzSqrMagnitude(waypoints[currentWaypointIndex],virtualCurrentLocation);
				if(distToWaypoint < nextTargetInPathReachedDistance*nextTargetInPathReachedDistance) {
					lastFoundWaypointTime = Time.time;
					currentWaypointIndex++;
				} else {
					break;
				}
          	}
			else {
				break;
			}
		}
		
		ret.position = waypoints[currentWaypointIndex];
		ret.isDestination = CurrentWaypointIndex == NWaypoints-1;
		// Remaining distance is the straight line to the current waypoint plus the lengths of all
		// segments after it.
		ret.pathDistanceToDestination = (virtualCurrentLocation-waypoints[currentWaypointIndex]).magnitude;
		for(int i=currentWaypointIndex+1; i<NWaypoints; i++) {
			ret.pathDistanceToDestination += (waypoints[i-1] - waypoints[i]).magnitude;
		}
		
		return ret;
		
	}
	
	protected float XzSqrMagnitude(Vector3 a,Vector3 b)
	{
		float dx = b.x-a.x;
		float dz = b.z-a.z;
		
		return dx*dx + dz*dz;
	}
	
	public bool ReachedDestination(float minDistanceToTarget=1.5f)
	{
        Vector3 distance = destination - player.position;
		// Requires both being on the last waypoint and being within the distance in 3D. Default
		// 1.5 compares against 2.25 squared.
		return CurrentWaypointIndex == NWaypoints-1 && distance.sqrMagnitude <= minDistanceToTarget*minDistanceToTarget;
	}
}
