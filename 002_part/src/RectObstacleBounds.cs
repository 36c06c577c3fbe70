using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents a rectangular region on the map the player is restricted from passing through.
/// 
/// Does not work in the normal XY plane requiring constant z values. Was written so simply to aid in
/// writing the wall slowing down interaction quickly. Could be extended to use the regular XY plane instead.
/// 
/// The very distinguishing feature is its multi-colored sides.
/// </summary>
public class RectObstacleBounds : MonoBehaviour, INavigationBounds 
{
	// Size variables
	public float xSize = 1, zSize = 1;

	// Drawing information
	public bool drawBounds = true;
	public bool drawNormals = true;

	// Value that determines what the maximum movement slow factor is maxable to.
	public float slowMaxPercent = 0.95f;

	// Small skin added to collision boundaries.
	public float collisionSkin = 0.0001f;

	/// <summary>
	/// The degrees that the collision rectangle is rotated around the y axis (i.e. it can only be rotated in the xz plane).
	/// </summary>
	public float rotationDegrees;

	/// <summary>
	/// If enabled will automatically compute the rotation of the rect bounds based on the world space rotation of the object the script resides on.
	/// </summary>
	public bool autoRotation = true;
	
	/// <summary>
	/// Build expanded player bounds to visualize the padded player radius.
	/// </summary>
	public bool drawPlayerExpandedBounds;
	
	private float localToWorldScale = 1;
	private Vector3[] localPositions = new Vector3[4];
	private Vector3[] normals = new Vector3[4];
	
	private Vector3[] worldSpacePositions = new Vector3[4];
	
	private Vector3[] playerPaddedWSPositions = new Vector3[4];
	private float[] distanceToSource = new float[4];

	public bool alwaysUpdateWSPos;

	private int[] lineIndicesTemp = new int[4];
	
	/// <summary>
	/// Side i runs from vertex lines[i,0] to lines[i,1]. In local space the sides are ordered 0
	/// (+z), 1 (+x), 2 (-z), 3 (-x). normals[i] and sideColors[i] use the same side index.
	/// </summary>
	private int[,] lines = new int[,]{ 
		{ 0, 1 }, 
		{ 1, 2 }, 
		{ 2, 3 }, 
		{ 3, 0 } 
	};
	
	private static readonly Color[] sideColors = new Color[]{ 
		Color.red, 
		Color.green, 
		Color.blue, 
		Color.magenta 
	};

	/// <summary>
	/// These are the two sides that share a vertex with side i. For example, side 0 touches sides 1
	/// and 3.
	/// </summary>
	private int[,] adjacentSides = new int[,]{
		{ 1, 3 },
		{ 2, 0 },
		{ 3, 1 },
		{ 0, 2 }
	};
	
	/// <summary>
	/// Side i faces side (i + 2) % 4.
	/// </summary>
	private int[] oppositeSides = new int[]{
		2, 3, 0, 1
	};

	/// <summary>
	/// This holds the vertex shared by two adjacent sides. A side paired with itself or with its
	/// opposite gives -1, which is not a valid vertex index.
	/// </summary>
	private int[,] sharedVertMatrix = new int[,]{
		{-1, 1, -1, 0},
		{1, -1, 2, -1},
		{-1, 2, -1, 3},
		{0, -1, 3, -1}
	};

	public bool Enabled
	{
		get
		{
			return isActiveAndEnabled;
		}
	}
	
	void Start() 
	{
		// World positions and normals are built only here. Moving, rotating or rescaling the
		// object afterwards leaves the bounds where they were at Start.
		UpdateWorldSpacePositions(true);
	}
	
	/// <summary>
	/// Draw the collision bounding region used to run casts against.
	/// </summary>
	void OnDrawGizmos()
	{
		if(drawBounds)
		{
			for(int i = 0; i < 4; i++)
			{
				Gizmos.color = sideColors[i];
				Vector3 source = worldSpacePositions[lines[i,0]];
				Vector3 dest = worldSpacePositions[lines[i,1]];
				Gizmos.DrawLine(source, dest);
				
				if(drawNormals)
				{
					Vector3 midPoint = Vector3.Lerp(source, dest, 0.5f);
					Gizmos.DrawLine(midPoint, midPoint + normals[i]);
				}
			}
		}
	}
	
	// Not in use.
	/// <summary>
	/// Rotates about the up vector of the world passed in. 
	/// </summary>
	/// <returns>The rotated vector.</returns>
	private Vector3 Rotate2D(Vector3 v, float angleRadians)
	{
		var rotation = Quaternion.AngleAxis(angleRadians * Mathf.Rad2Deg, Vector3.up);
		return rotation * v;
	}
	
	/// <summary>
	/// Transform the local-space positions into local and world-space with rotation and scale in mind.
	/// </summary>
	private void UpdateWorldSpacePositions(bool buildNormalMapping)
	{
		var objForwardWorld = (Vector3)transform.localToWorldMatrix.GetColumn(2).normalized;
		if(autoRotation) // treats the world forward as the forward direction unless this is checked.
		{
			// Vector3.Angle is unsigned (0 to 180). The cross product below supplies the turn
			// direction.
			rotationDegrees = Vector3.Angle(transform.localToWorldMatrix.GetColumn(2).normalized, Vector3.forward);
		}
		var cross = Vector3.Cross(objForwardWorld, Vector3.forward);
		if(cross.y > 0) 
		{
			rotationDegrees = -rotationDegrees;
		}
		
		maxSize = Mathf.Max(xSize, zSize);
		minSize = Mathf.Min(xSize, zSize);
		// The scale is the length of the transform's x axis and is applied to both x and z. Only
		// uniform scale on the xz plane is reflected.
		localToWorldScale = transform.localToWorldMatrix.GetColumn(0).magnitude; //only want to scale width not height scale.
		float halfX = xSize / 2f;
		float halfZ = zSize / 2f;
		localPositions[0].Set(-halfX, 0, halfZ);
		localPositions[1].Set(halfX, 0, halfZ);
		localPositions[2].Set(halfX, 0, -halfZ);
		localPositions[3].Set(-halfX, 0, -halfZ);
		
		// All geometry lives on the y = 0 plane, and the object's height is dropped.
		worldPosition.Set(transform.position.x, 0, transform.position.z);
		rot = Quaternion.AngleAxis(rotationDegrees, Vector3.up);
		// Example: xSize 2, zSize 4, scale 1.5, no rotation and position (10, 5, 0) put vertex 0
		// at (8.5, 0, 3).
		worldSpacePositions[0] = rot * (localPositions[0 ] * localToWorldScale) + worldPosition;
		worldSpacePositions[1] = rot * (localPositions[1 ] * localToWorldScale) + worldPosition;
		worldSpacePositions[2] = rot * (localPositions[2 ] * localToWorldScale) + worldPosition;
		worldSpacePositions[3] = rot * (localPositions[3 ] * localToWorldScale) + worldPosition;

		// Crossing each side's direction with up gives a unit outward normal. Side 0 runs along
		// +x, so its normal is +z before rotation.
		normals[0] = Vector3.Cross(worldSpacePositions[1] - worldSpacePositions[0], Vector3.up).normalized;
		normals[1] = Vector3.Cross(worldSpacePositions[2] - worldSpacePositions[1], Vector3.up).normalized;
		normals[2] = Vector3.Cross(worldSpacePositions[3] - worldSpacePositions[2], Vector3.up).normalized;
		normals[3] = Vector3.Cross(worldSpacePositions[0] - worldSpacePositions[3], Vector3.up).normalized;
	}
	private float minSize;

	private float maxSize;

	private Vector3 worldPosition;

	private Quaternion rot;

	public void BuildPlayerPaddedWSPositions(float playerRadius)
	{
		// The player radius pushes each corner outward along both local axes before rotation and
		// is not multiplied by the scale. Example: corner (-1.5, 0, 3) with radius 0.5 becomes
		// (-2, 0, 3.5). IntersectSide, PointInRect and ProjectOut read these corners, so they must
		// first be rebuilt for the current radius.
		playerPaddedWSPositions[0] = rot * ((localPositions[0 ] * localToWorldScale) + new Vector3(-playerRadius, 0, playerRadius)) + worldPosition;
		playerPaddedWSPositions[1] = rot * ((localPositions[1 ] * localToWorldScale) + new Vector3(playerRadius, 0, playerRadius)) + worldPosition;
		playerPaddedWSPositions[2] = rot * ((localPositions[2 ] * localToWorldScale) + new Vector3(playerRadius, 0, -playerRadius)) + worldPosition;
		playerPaddedWSPositions[3] = rot * ((localPositions[3 ] * localToWorldScale) + new Vector3(-playerRadius, 0, -playerRadius)) + worldPosition;
		
		if(drawPlayerExpandedBounds)
		{
			Debug.DrawLine(playerPaddedWSPositions[0], playerPaddedWSPositions[1], Color.gray);
			Debug.DrawLine(playerPaddedWSPositions[1], playerPaddedWSPositions[2], Color.gray);
			Debug.DrawLine(playerPaddedWSPositions[2], playerPaddedWSPositions[3], Color.gray);
			Debug.DrawLine(playerPaddedWSPositions[3], playerPaddedWSPositions[0], Color.gray);
		}
	}

	/// <summary>
	/// Get the position that the navigation system will be using to generate paths.
	/// Circle vs circle collision don't require a rectangular h value and rely purely on xz coords.
	/// </summary>
	public Vector3 NavSpacePosition
	{
		get
		{
			return new Vector3(transform.position.x, 0, transform.position.z);
		}
	}
	
	public float NavBoundingSphereRadius
	{
		get
		{
			// This uses the longer side rather than half the diagonal. With xSize 2, zSize 4 and
			// scale 1.5 it gives 6, which covers the half diagonal of about 3.35.
			return maxSize * localToWorldScale;
		}
	}
	

	/// <summary>
	/// Determines which lines will be the incoming ray segment is most directly facing.
	/// Its a cheap test that prunes the number of intersections needed to be computed by a significant amount.
	/// </summary>
	/// <param name="request">Request.</param>
	/// <param name="linesOut">Lines out.</param>
	private int GetLineIndicesByNormals(MoveRequest request, ref int[] linesOut)
	{
		int indices = 0;
		for(int i = 0; i < 4; i++)
		{
			// Normals point outward, so a negative dot means the side faces the move. Each
			// opposite pair can contribute at most one side, so at most two indices are written. A
			// zero direction writes none.
			if(Vector3.Dot(request.direction, normals[i]) < 0)
			{
				linesOut[indices++] = i;
			}
		}

		return indices;
	}

	/// <summary>
	/// Intersects the side determined by the line index passed in. Intersects with the player padded region.
	/// </summary>
	/// <returns>The side.</returns>
	/// <param name="moveRequest">Move request.</param>
	/// <param name="line">Line.</param>
	public IntersectionResult IntersectSide(MoveRequest moveRequest, int line)
	{
		var sourceToLineSourceVec = playerPaddedWSPositions[lines[line, 0]];
		var sourceToAdjSourceVec = playerPaddedWSPositions[lines[line, 1]];

		Vector3 normal = normals[line];

		// Normal and ray are not facing each other.. why check?
		if(Vector3.Dot(normal, moveRequest.direction) >= 0) 
		{
			return IntersectionResult.NoIntersection;
		}
		
		Vector3 A, B, C, D;
		
		// These are lines in homogeneous form. Crossing two (x, z, 1) points gives the line
		// through them, and crossing two lines gives the point where they meet.
		A = Vector3.Cross(new Vector3(moveRequest.source.x, moveRequest.source.z, 1), 
		                  new Vector3(moveRequest.dest.x, moveRequest.dest.z, 1));
		B = Vector3.Cross(new Vector3(sourceToLineSourceVec.x, sourceToLineSourceVec.z, 1), 
		                  new Vector3(sourceToAdjSourceVec.x, sourceToAdjSourceVec.z, 1));
		
		C = Vector3.Cross(A, B);
		// A near-zero C.z means the lines are parallel or coincident, which is reported as no hit.
		if(Mathf.Abs(C.z) < 0.0000001f) // no intersection occurred
		{
			return IntersectionResult.NoIntersection;
		}
		
		D = new Vector3(C.x / C.z, 0, C.y / C.z); // convert out of homogeneous coordinate.
		
		// t and s are the hit's fractions along the move and along the padded side. Both must lie
		// in [0, 1] for the segments to cross. A zero move or side length yields NaN, which fails
		// every test below and so gives no hit.
		var t = Vector3.Dot(D - moveRequest.source, moveRequest.diff) / moveRequest.distance / moveRequest.distance;
		var sideVec = sourceToAdjSourceVec - sourceToLineSourceVec;
		var sideLength = sideVec.magnitude; // don't gotta use sqr since its a 1d problem
		var s = Vector3.Dot(D - sourceToLineSourceVec, sideVec) / sideLength / sideLength;
		
		if(t >= 0 && t <= 1 && s >= 0 && s <= 1)
		{
			// The deflection corner is whichever end of the side lies further ahead along the move
			// direction. The 0.001 bias sends a head-on hit, where both ends are equally far,
			// toward lines[line, 0].
			float hitLineSourceDifference = Vector3.Dot(sourceToLineSourceVec - D, moveRequest.direction);
			float hitLineAdjSourceDifference = Vector3.Dot(sourceToAdjSourceVec - D, moveRequest.direction);
			
			// add small skin.
			hitLineSourceDifference += 0.001f;
			
			Vector3 deflection;
			if(hitLineSourceDifference > hitLineAdjSourceDifference)
			{
				deflection = sourceToLineSourceVec;
			}
			else
			{
				deflection = sourceToAdjSourceVec;
			}
			
			return new IntersectionResult(D, normal, deflection, line, this);
		}
		else
		{
			// no intersection at all, bad line!
			return IntersectionResult.NoIntersection;
		}
	}
	
	public IntersectionResult GetIntersection(MoveRequest moveRequest)
	{
		// The padding depends on the request's radius, so the corners are rebuilt on every call.
		BuildPlayerPaddedWSPositions(moveRequest.playerRadius);

		int indices = GetLineIndicesByNormals(moveRequest, ref lineIndicesTemp);
		
		IntersectionResult res = IntersectionResult.NoIntersection;
		
		// seems to do average of O(2) time. (its selection is heavily biased via its precomputation)
		for(int i = 0; i < indices; i++)
		{
			int line = lineIndicesTemp[i];
			res = IntersectSide(moveRequest, line);
			
			if(res.hit)
			{
				break;
			}
		}

		return res;
	}

	/// <summary>
	/// Requests that the bounds move the player. Simple deflection and 'slowing' applied here.
	/// </summary>
	/// <returns>The around.</returns>
	/// <param name="moveRequest">Move request.</param>
	/// <param name="res">Res.</param>
	public MoveRequest MoveAround(MoveRequest moveRequest, IntersectionResult res)
	{
		// For a unit direction, a head-on hit gives slowFactor 0.95 and keeps 5% of the remaining
		// move, while a grazing hit keeps nearly all of it. Example: 6 units left after a head-on
		// hit leaves 0.3.
		float slowFactor = Vector3.Dot(res.normal, -moveRequest.direction) * slowMaxPercent;
		float inverseSlowFactor = Mathf.Clamp01(1 - slowFactor);
		
		// hit vs dest.
		float hitDestDist = (res.hitPoint - moveRequest.dest).magnitude;
		float remainingDistance = hitDestDist * inverseSlowFactor;
		
		// Determine if we'd move straight to the line, or if the move is too small
		var delection = res.deflectionVert - res.hitPoint;
		float deflectionMag = delection.magnitude;
		Vector3 deflecionDir = delection.normalized;

		// If the slowed distance cannot reach the corner, the player slides along the side by that
		// distance and is lifted off it by collisionSkin.
		if(deflectionMag > remainingDistance)
		{
			Vector3 dest = deflecionDir * remainingDistance + res.hitPoint + res.normal * collisionSkin;
			return new MoveRequest(dest, moveRequest.playerRadius);
		}
		
		// Essentially the previous logic, but now it makes more sense.
		float distToMove = remainingDistance - deflectionMag;
		Vector3 movementOrigin = res.deflectionVert + deflecionDir * collisionSkin + res.normal * collisionSkin;
		Vector3 conclusion = movementOrigin + moveRequest.direction * distToMove;
		
		// This pauses the editor on a NaN result, but the request is still returned.
		if(float.IsNaN(conclusion.x))
		{
			Debug.Break();
		}
		
		return new MoveRequest(conclusion, moveRequest.playerRadius);
	}
	
	/// <summary>
	/// Alters a deflection vert if the features are enabled.
	/// </summary>
	/// <returns>The deflection vert.</returns>
	/// <param name="res">Res.</param>
	/// <param name="delectionDir">If set to <c>true</c> delection dir.</param>
	/// <param name="normal">If set to <c>true</c> normal.</param>
	private Vector3 PaddedDeflectionVert(IntersectionResult res, bool delectionDir, bool normal)
	{
		// This starts from the unskinned corner, and each flag adds collisionSkin along one
		// direction.
		var conclusion = res.deflectionVert;

		if(delectionDir)
		{
			var delection = res.deflectionVert - res.hitPoint;
			Vector3 deflecionDir = delection.normalized;
			conclusion += deflecionDir * collisionSkin;
		}
		if(normal)
		{
			conclusion += res.normal * collisionSkin;
		}

		return conclusion;
	}

	private bool PointInRect(Vector3 pt)
	{
		// The point is inside when all four edge-to-point cross products share a y sign, which
		// works for either winding. Mathf.Sign(0) is 1, so a point exactly on an edge counts as
		// the positive side.
		var AB = playerPaddedWSPositions[1] - playerPaddedWSPositions[0];
		var AP = pt - playerPaddedWSPositions[0];
		var crossProdAB_AP = Vector3.Cross(AB, AP);
		
		var BC = playerPaddedWSPositions[2] - playerPaddedWSPositions[1];
		var BP = pt - playerPaddedWSPositions[1];
		var crossProdBC_BP = Vector3.Cross(BC, BP);
		
		var signCrossAB = Mathf.Sign(crossProdAB_AP.y);
		var signMatch = signCrossAB == Mathf.Sign(crossProdBC_BP.y);
		if(!signMatch)
		{
			return false;
		}
		
		var CD = playerPaddedWSPositions[3] - playerPaddedWSPositions[2];
		var CP = pt - playerPaddedWSPositions[2];
		var crossProdCD_CP = Vector3.Cross(CD, CP);
		
		signMatch = signCrossAB == Mathf.Sign(crossProdCD_CP.y);
		if(!signMatch)
		{
			return false;
		}
		
		var DA = playerPaddedWSPositions[0] - playerPaddedWSPositions[3];
		var DP = pt - playerPaddedWSPositions[3];
		var crossProdDA_DP = Vector3.Cross(DA, DP);
		
		signMatch = signCrossAB == Mathf.Sign(crossProdDA_DP.y);
		if(!signMatch)
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Given two points on the xz plane, find the closest point on a line made from them. Allows expression < 0 and > mag.
	/// </summary>
	/// <param name="pt">Pt.</param>
	/// <param name="l1">L1.</param>
	/// <param name="l2">L2.</param>
	private Vector3 ClosestPointOnLine(Vector3 pt, Vector3 l1, Vector3 l2)
	{
		var vec1 = pt - l1;
		var vec2 = l2 - l1;

		return Vector3.Project(vec1, vec2.normalized) + l1;
	}

	/// <summary>
	/// Similar to closest point on line, but does not find previous components of answer. [We want vector not vector AND position].
	/// </summary>
	/// <returns>The point on line offset.</returns>
	/// <param name="pt">Pt.</param>
	/// <param name="l1">L1.</param>
	/// <param name="l2">L2.</param>
	private Vector3 ClosestPointOnLineOffset(Vector3 pt, Vector3 l1, Vector3 l2)
	{
		var vec1 = pt - l1;
		var vec2 = l2 - l1;
		
		return Vector3.Project(vec1, vec2.normalized);
	}

	/// <summary>
	/// Returns closest point on the xz plane, and sets the lineIndex (box side where the project was found).
	/// </summary>
	/// <returns>The out.</returns>
	/// <param name="pt">Pt.</param>
	/// <param name="lineIndex">Line index.</param>
	private Vector3 ProjectOut(Vector3 pt, out int lineIndex)
	{
		// This measures to the unbounded line through each padded side, not to the clamped
		// segment, and ties keep the lower side index. For a point inside the rectangle, the
		// nearest line is also the nearest side.
		lineIndex = -1;
		var projection = Vector3.zero;
		var closestDist = float.MaxValue;

		for(int i = 0; i < 4; i++)
		{
			var l1 = playerPaddedWSPositions[lines[i, 0]];
			var l2 = playerPaddedWSPositions[lines[i, 1]];
			var closestPoint = ClosestPointOnLine(pt, l1, l2);

			var dist = Vector3.Distance(closestPoint, pt);
			if(dist < closestDist)
			{
				closestDist = dist;
				projection = closestPoint;
				lineIndex = i;
			}
		}

		return projection;
	}

	/// <summary>
	/// Build a path from the directly facing edge, to the non directly facing edge away from origin, through the shared
	/// vert of that side, to the far edge, back to the suspected destination.
	/// </summary>
	/// <returns>The path.</returns>
	/// <param name="source">Source.</param>
	/// <param name="hitSide">Hit side.</param>
	/// <param name="ajacentSide">Ajacent side.</param>
	/// <param name="destEdge">Dest edge.</param>
	/// <param name="destPoint">Dest point.</param>
	/// <param name="finalSeg">Final seg.</param>
	private INavPath BuildPath(Vector3 source, int hitSide, int ajacentSide, int destEdge, Vector3 destPoint, INavPath finalSeg)
	{
		// Find shared edge, shared edge between adjacent edge and dest edge.
		
		var sharedBetweenHitAdjacent = playerPaddedWSPositions[sharedVertMatrix[hitSide, ajacentSide]];
		// This lookup and the one above need adjacent pairs: hitSide with ajacentSide, and
		// ajacentSide with destEdge. Any other pair gives -1 and an out-of-range index.
		var sharedBetweenAdjacentDestSides = playerPaddedWSPositions[sharedVertMatrix[ajacentSide, destEdge]];
		
		// The route goes from source to the first corner, along the adjacent side to the second
		// corner, on to destPoint, and then finalSeg.
		var path = new List<INavPath>();
		path.Add(new LinearNavPathSegment(source, sharedBetweenHitAdjacent));
		path.Add(new LinearNavPathSegment(sharedBetweenHitAdjacent, sharedBetweenAdjacentDestSides));
		path.Add(new LinearNavPathSegment(sharedBetweenAdjacentDestSides, destPoint));
		path.Add(finalSeg);

		return new AggregatePath(path);
	}

	/// <summary>
	/// At this point in the algorithm we know the 'line segment' we collided with. We can now build a path that traverses around the object.
	/// </summary>
	/// <returns>The around.</returns>
	/// <param name="moveRequest">Move request.</param>
	/// <param name="res">Res.</param>
	public INavPath NavAround(MoveRequest moveRequest, IntersectionResult res)
	{
       	Debug.Log("Navigating around circle obstacle");
		
		// This reads the padded corners, so they must already hold this request's radius.
		bool destInRect = PointInRect(moveRequest.dest);
		
		if(!destInRect)
		{
			// When dest is outside, the path heads for the hit side's deflection corner, nudged
			// along the side only, and then re-tests from there toward dest. Either way the
			// returned path ends at a corner, not at dest.
			Vector3 conclusion = PaddedDeflectionVert(res, true, false);
			
			LinearNavPathSegment toDelection = new LinearNavPathSegment(moveRequest.source, conclusion);
			
			MoveRequest deflectedMoveReq = new MoveRequest(conclusion, moveRequest.dest, moveRequest.playerRadius);
			Debug.DrawLine(deflectedMoveReq.source, deflectedMoveReq.dest, Color.yellow);
			var deflectedRes = GetIntersection(deflectedMoveReq);
			
			// Intersected with another wall during delection.. shortest path that is not weird. gg.
			if(deflectedRes.hit)
			{
				conclusion = PaddedDeflectionVert(deflectedRes, true, false);
				
				LinearNavPathSegment fromDelectionHitA = new LinearNavPathSegment(deflectedMoveReq.source, conclusion);
				
				return new AggregatePath( new List<INavPath>(){ toDelection, fromDelectionHitA } );
			}
			else
			{
				// Simple case, we found the two paths that navigate around the obejct.
				return toDelection;

			}
		}
		else
		{
			Debug.LogWarning("move request dest point is in side collision shape!");
			
			// Project the dest point onto the nearest line.
			int lineOfDest = -1;
			// When dest is inside, it is projected onto the nearest padded side, and that side is
			// compared with the hit side.
			var projection = ProjectOut(moveRequest.dest, out lineOfDest);
			var projToDest = new LinearNavPathSegment(projection, moveRequest.dest);

			// Temporary vars.
			List<INavPath> useless;

			if(lineOfDest == res.edge)
			{
				// Easiest edge, a subset of lineOfDest == oppositeSides[res.edge].
				useless = new List<INavPath>() 
				{
					new LinearNavPathSegment(moveRequest.source, projection),
					projToDest
				};
				
				return new AggregatePath(useless);
			}
			else if(res.edge != oppositeSides[lineOfDest])
			{
				// Path will consist of three segments, source to sharedEdge, sharedEdge to projection, and then projectToDest.
				
				// lineOfDest != res.edge for it to be adjacent!

				int sharedVertIndex = sharedVertMatrix[res.edge, lineOfDest];
				var sharedVert = playerPaddedWSPositions[sharedVertIndex];

				useless = new List<INavPath>()
				{
					new LinearNavPathSegment(moveRequest.source, sharedVert),
					new LinearNavPathSegment(sharedVert, projection),
					projToDest
				};

				return new AggregatePath(useless);
			}
			else
			{
				// Hardest case, we have multiple paths that are of equivalent resistance, can build each path and take the shortest one though, easy!
				
				var path1 = BuildPath(moveRequest.source, res.edge, adjacentSides[res.edge, 0], lineOfDest, projection, projToDest);
				var path2 = BuildPath(moveRequest.source, res.edge, adjacentSides[res.edge, 1], lineOfDest, projection, projToDest);
				
				// For opposite sides, both ways round are built and the shorter is kept. Equal
				// lengths pick path2.
				return path1.Distance < path2.Distance ? path1 : path2;
			}
		}
	}
}
