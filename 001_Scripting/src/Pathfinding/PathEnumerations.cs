using System;
using UnityEngine;


//=== ENUMS
/** State of a path. Read more in the #PathState section */
public enum PathState {
	/// <summary>
	/// Declared in the order a path advances, from Created to Returned. Reordering the members
	/// changes their underlying values.
	/// </summary>
	Created,
	PathQueue,
	Processing,
	ReturnQueue,
	Returned
}

/** State in which a path is can end up in.
 * Read more in the \reflink{PathCompleteState} section */
public enum PathCompleteState {
	/// <summary>
	/// NotCalculated is zero, so an unset PathCompleteState reads as not calculated. Partial is a
	/// separate value from Complete.
	/// </summary>
	NotCalculated,
	Error,
	Complete,
	Partial
}

/** How much path information to log */
public enum PathLog {
	None,
	Normal,
	Heavy,
	InGame,
	OnlyErrors
}

namespace Pathfinding {
    /** Mode used for heuristic optimization. */
    public enum HeuristicOptimizationMode {
        None,
        Random,
        RandomSpreadOut,
        Custom,
    }

	/** Determines the collider type used for e.g recast graphs
	 * \see #Pathfinding.RecastGraph.colliderType */
	public enum ColliderType {
		/** Spherecast: Will return true if the sphere overlaps any colliders */
		Sphere,

		/** Capsule model: Will use the tallest capsule that touches the point or the sphere at the start of the ray.
		 * \see http://en.wikipedia.org/wiki/Capsule_(geometry) */
		Capsule,

		/** Raycast: Will return true if the ray hits any colliders */
		Ray
	}
}
//=== END OF ENUMS
