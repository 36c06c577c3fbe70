using UnityEngine;
using Pathfinding.Serialization;

namespace Pathfinding {
    /** Interface for update callbacks on nodes.
     * This is implemented by graphs (those that support updating during runtime) and gives AstarPath
     * a way of doing graph updates.
     * \see AstarPath.UpdateGraphs */
    public interface IUpdatableGraph {
        /** Update parts of the graph enclosed by bounds.
         * The function that implements this method must also update
         * all linked graphs (which share the same #AstarData.graphs array).
         * \version 4.1.0 This method will create a new thread for pathfinding unless
         * the GraphUpdateObject has the #GraphUpdateObject.updatePhysics flag set to true,
         * see #AstarPath.UpdateGraphs.
         */
        void UpdateArea (GraphUpdateObject o);

        /** Handle any initialization that needs to be done before an UpdateArea call */
        void UpdateAreaInit (GraphUpdateObject o);

        /** Graph updates on this object can execute in parallel with other graph updates.
         * Only return true if this graph will never touch other nodes than itself in an update
         */
        GraphUpdateThreading CanUpdateAsync (GraphUpdateObject o);
    }
}
