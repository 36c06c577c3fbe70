// Stand-in for the missing rest of the A* pathfinding library: the grid graph. Nodes sit on a
// width x depth grid of nodeSize cells around center, turned by rotation; their height and
// walkability come from the engine's physics (see GraphCollision).
using UnityEngine;

namespace Pathfinding {
	/** A grid of nodes laid over the ground */
	public class GridGraph : NavGraph {
		/** Cells along the grid's x axis */
		public int width = 50;
		/** Cells along the grid's z axis */
		public int depth = 50;
		/** World size of a cell */
		public float nodeSize = 1f;
		/** World position of the middle of the grid */
		public Vector3 center;
		/** Euler angles of the grid, in degrees */
		public Vector3 rotation;
		/** Which of a node's neighbours it may connect to */
		public NumNeighbours neighbours = NumNeighbours.Eight;
		/** Largest difference in position between connected nodes, measured along world axis maxClimbAxis (0 x, 1 y, 2 z). 0 or less: no limit. */
		public float maxClimb = 0.5f;
		public int maxClimbAxis = 1;
		/** How many rings of walkable nodes around unwalkable ones are made unwalkable by a scan */
		public int erodeIterations = 0;
		/** How heights and obstacles are found */
		public GraphCollision collision = new GraphCollision();

		/** From node space (x and z in cells, from the grid's corner; y along the grid's up) to world space. Set by GenerateMatrix. */
		public Matrix4x4 matrix;
		/** From world space to node space */
		public Matrix4x4 inverseMatrix;

		/** All nodes, the one at (x, z) in slot z*width + x. Null until scanned. */
		public GridNode[] nodes;

		/** Cell offsets of the eight directions: the four axis neighbours first, then the diagonals */
		public static readonly int[] neighbourXOffsets = { 0, 1, 0, -1, 1, 1, -1, -1 };
		public static readonly int[] neighbourZOffsets = { -1, 0, 1, 0, -1, 1, 1, -1 };

		public GridGraph () {
			GenerateMatrix();
		}

		/** Builds matrix and inverseMatrix from center, rotation, nodeSize, width and depth. Must be called after any of them changes. */
		public void GenerateMatrix () {
			Matrix4x4 place = Matrix4x4.TRS(center, Quaternion.Euler(rotation), new Vector3(nodeSize, 1f, nodeSize));
			Matrix4x4 fromCorner = Matrix4x4.TRS(new Vector3(-width*0.5f, 0f, -depth*0.5f), Quaternion.identity, Vector3.one);
			matrix = place * fromCorner;
			inverseMatrix = matrix.inverse;
		}

		public override void ScanInternal () {
			GenerateMatrix();
			areasUpToDate = false;
			if (width < 1 || depth < 1) {
				nodes = new GridNode[0];
				return;
			}
			nodes = new GridNode[width*depth];
			for (int z = 0; z < depth; z++) {
				for (int x = 0; x < width; x++) {
					GridNode node = new GridNode(this);
					node.NodeInGridIndex = z*width + x;
					nodes[z*width + x] = node;
					UpdateNodePositionCollision(node, x, z, true);
				}
			}
			ErodeWalkableArea();
			for (int z = 0; z < depth; z++) {
				for (int x = 0; x < width; x++) {
					CalculateConnections(nodes, x, z, nodes[z*width + x]);
				}
			}
		}

		/** Makes unwalkable every walkable node beside an unwalkable one, erodeIterations times */
		void ErodeWalkableArea () {
			for (int it = 0; it < erodeIterations; it++) {
				bool[] erode = new bool[nodes.Length];
				for (int z = 0; z < depth; z++) {
					for (int x = 0; x < width; x++) {
						if (!nodes[z*width + x].Walkable) continue;
						for (int dir = 0; dir < 4; dir++) {
							int nx = x + neighbourXOffsets[dir];
							int nz = z + neighbourZOffsets[dir];
							if (nx < 0 || nz < 0 || nx >= width || nz >= depth) continue;
							if (!nodes[nz*width + nx].Walkable) {
								erode[z*width + x] = true;
								break;
							}
						}
					}
				}
				for (int i = 0; i < nodes.Length; i++) {
					if (erode[i]) nodes[i].Walkable = false;
				}
			}
		}

		/** Places node at cell (x, z) with the current matrix and checks its walkability. Nodes carry no penalty here, so resetPenalty changes nothing. */
		public void UpdateNodePositionCollision (GridNode node, int x, int z, bool resetPenalty) {
			areasUpToDate = false;
			collision.Initialize(matrix, nodeSize);
			Vector3 position = matrix.MultiplyPoint3x4(new Vector3(x + 0.5f, 0f, z + 0.5f));
			bool walkable;
			position = collision.CheckHeight(position, out walkable);
			if (walkable) walkable = collision.Check(position);
			node.position = position;
			node.Walkable = walkable;
		}

		/** Sets the connections of node, at cell (x, z) of nodes, to each walkable neighbour it can climb to. Diagonals need both axis neighbours beside them, so paths cut no corners. */
		public void CalculateConnections (GridNode[] nodes, int x, int z, GridNode node) {
			areasUpToDate = false;
			node.connections = 0;
			if (!node.Walkable) return;

			for (int dir = 0; dir < 8; dir++) {
				if (dir >= 4) {
					if (neighbours == NumNeighbours.Four) break;
					if (neighbours == NumNeighbours.Six && dir != 5 && dir != 7) continue;
					if (neighbours == NumNeighbours.Eight) {
						if (!node.HasConnectionInDirection(dir - 4) || !node.HasConnectionInDirection((dir - 3) % 4)) continue;
					}
				}
				int nx = x + neighbourXOffsets[dir];
				int nz = z + neighbourZOffsets[dir];
				if (nx < 0 || nz < 0 || nx >= width || nz >= depth) continue;
				GridNode other = nodes[nz*width + nx];
				if (other == null || !other.Walkable) continue;
				if (!CanClimb(node.position, other.position)) continue;
				node.SetConnectionInDirection(dir, true);
			}
		}

		bool CanClimb (Vector3 a, Vector3 b) {
			if (maxClimb <= 0f) return true;
			float d;
			if (maxClimbAxis == 0) d = a.x - b.x;
			else if (maxClimbAxis == 2) d = a.z - b.z;
			else d = a.y - b.y;
			return Mathf.Abs(d) <= maxClimb;
		}

		public override void GetNodes (GraphNodeDelegateCancelable del) {
			if (nodes == null) return;
			for (int i = 0; i < nodes.Length; i++) {
				if (nodes[i] != null && !del(nodes[i])) return;
			}
		}

		public override GraphNode GetNearestWalkable (Vector3 position) {
			if (nodes == null) return null;
			GridNode best = null;
			float bestSqr = float.PositiveInfinity;
			for (int i = 0; i < nodes.Length; i++) {
				GridNode node = nodes[i];
				if (node == null || !node.Walkable) continue;
				float sqr = (node.position - position).sqrMagnitude;
				if (sqr < bestSqr) {
					bestSqr = sqr;
					best = node;
				}
			}
			return best;
		}
	}

	/** How a grid graph finds the height of its nodes and the obstacles on them, with the engine's physics. Triggers are neither ground nor obstacles. */
	[System.Serializable]
	public class GraphCollision {
		/** Whether nodes are tested for obstacles */
		public bool collisionCheck = true;
		/** Shape of the obstacle test */
		public ColliderType type = ColliderType.Capsule;
		/** Width of the tested shape, in cells */
		public float diameter = 1f;
		/** Length of the capsule (between its end spheres' centres) or of the ray, in world units */
		public float height = 2f;
		/** How far above the node the tested shape starts */
		public float collisionOffset = 0f;
		/** Which way the ray of a Ray test goes */
		public RayDirection rayDirection = RayDirection.Both;
		/** Layers that count as obstacles */
		public int mask = 0;

		/** Whether each node is dropped onto the ground below it */
		public bool heightCheck = true;
		/** How far above the grid plane the downward ray starts */
		public float fromHeight = 100f;
		/** Layers that count as ground */
		public int heightMask = -1;
		/** Whether a node with no ground below it is unwalkable */
		public bool unwalkableWhenNoGround = true;

		Vector3 up = Vector3.up;
		float radius = 0.5f;

		/** Takes the grid's up direction and the cell size from the graph's matrix */
		public void Initialize (Matrix4x4 matrix, float nodeSize) {
			up = matrix.MultiplyVector(Vector3.up).normalized;
			radius = diameter*nodeSize*0.5f;
		}

		/** The ground point below position (a point on the grid plane), found by a ray cast down from fromHeight above it */
		public Vector3 CheckHeight (Vector3 position, out bool walkable) {
			walkable = true;
			if (!heightCheck) return position;
			RaycastHit hit;
			if (Physics.Raycast(position + up*fromHeight, -up, out hit, fromHeight + 0.005f, heightMask, QueryTriggerInteraction.Ignore)) {
				return hit.point;
			}
			walkable = !unwalkableWhenNoGround;
			return position;
		}

		/** True when no obstacle overlaps the tested shape at position */
		public bool Check (Vector3 position) {
			if (!collisionCheck) return true;
			Vector3 start = position + up*collisionOffset;
			if (type == ColliderType.Sphere) {
				return !Physics.CheckSphere(start, radius, mask, QueryTriggerInteraction.Ignore);
			}
			if (type == ColliderType.Ray) {
				bool blocked = false;
				if (rayDirection == RayDirection.Up || rayDirection == RayDirection.Both) {
					blocked = Physics.Raycast(start, up, height, mask, QueryTriggerInteraction.Ignore);
				}
				if (!blocked && (rayDirection == RayDirection.Down || rayDirection == RayDirection.Both)) {
					blocked = Physics.Raycast(start + up*height, -up, height, mask, QueryTriggerInteraction.Ignore);
				}
				return !blocked;
			}
			return !Physics.CheckCapsule(start, start + up*height, radius, mask, QueryTriggerInteraction.Ignore);
		}
	}
}
