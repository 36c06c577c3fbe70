/*
 * Context for target updaters: the move, time and input contexts, plus collision radius, the two
 * scale factors, the up-vector flag, the target transform and the navigation scene.
 */
using UnityEngine;

public interface ITargetTransformContext : IMoveParameters, ITimeDeltaContext, IInputStateContext {
	float PlayerCollisionRadius { get; }
	float LocalToGlobalScale { get; }
	float GlobalToLocalScale { get; }
	bool UpVectorFromPosition { get; }
	Transform TargetTransform { get; }
    INavigationScene NavigationScene { get; }
}
