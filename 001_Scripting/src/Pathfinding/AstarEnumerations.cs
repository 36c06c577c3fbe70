using UnityEngine;

namespace Pathfinding {
    public enum RayDirection {
        Up, /** < Point upwards (+Z) */
        Down, /** < Point downwards (-Z) */
        Both /** < Will check in both directions */
    }

    /** Number of neighbours for a single node */
    public enum NumNeighbours {
        /// <summary>
        /// The declared order is Four, Eight, Six, so the underlying values 0, 1, 2 do not follow
        /// the neighbour count.
        /// </summary>
        Four,
        Eight,
        Six
    }
}
