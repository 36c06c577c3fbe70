/*
 * Graphs that can build a funnel corridor. BuildFunnelCorridor takes a node path with a start and
 * end index, AddPortal takes two nodes, and both take left and right point lists owned by the
 * caller.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

namespace Pathfinding {
    public interface IFunnelGraph {
        void BuildFunnelCorridor (List<GraphNode> path, int sIndex, int eIndex, List<Vector3> left, List<Vector3> right);
        void AddPortal (GraphNode n1, GraphNode n2, List<Vector3> left, List<Vector3> right);
    }
}
