using UnityEngine;
using Pathfinding;

public partial class AStarPathfinder
{
	/// <summary>
	/// Takes a world point into the grid graph's node space: x and z count cells from the grid's
	/// corner, y is the height along the grid's up. Uses the graph's matrix as last generated.
	/// </summary>
	private Vector3 PointToGraphSpace(Vector3 point)
	{
		return graph.inverseMatrix.MultiplyPoint3x4(point);
	}
}
