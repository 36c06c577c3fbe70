// Pathfinding.INavmesh
using UnityEngine;
using Pathfinding;

namespace Pathfinding {
    /// <summary>
    /// Navmesh graphs visit their nodes through a delegate that can return false to end the visit
    /// early.
    /// </summary>
    public interface INavmesh {
        void GetNodes(GraphNodeDelegateCancelable del);
    }
}
