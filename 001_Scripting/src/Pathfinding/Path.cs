using UnityEngine;

namespace Pathfinding {
	using Pathfinding.Util;

	/**
	 * NextTarget function pointer declaration.
	 * \param currentPosition In-game position to evaluate for target.
	 * \returns New in-game target.
	 *
	 * \see DirectlyImplementing
	 */
	public delegate Vector3[] GetNextTargetDelegate (Path p, Vector3 currentPosition);
}
