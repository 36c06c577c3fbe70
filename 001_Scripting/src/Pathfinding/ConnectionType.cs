namespace Pathfinding {
	/// <summary>
	/// Distinguishes adding a connection from modifying a node.
	/// </summary>
	public enum ConnectionType {
		Connection,
		ModifyNode,
	}
}
