/*
 * Two-dimensional line for RVO, made of a point and a direction vector.
 */
using UnityEngine;
using Pathfinding.RVO;
using Pathfinding;

namespace Pathfinding.RVO {
	public struct Line {
		public Vector2 point;
		public Vector2 dir;
	}
}
