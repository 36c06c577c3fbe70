// Stand-in for the missing rest of the A* pathfinding library: the namespace Pathfinding.Serialization.
// IUpdatableGraph imports it; the game saves no graphs, so nothing stands in it.
namespace Pathfinding.Serialization {
}
