/*
 * Role that returns the target position as a Vector3 from the target transform context.
 */
using UnityEngine;

public interface ITargetPositionUpdater {
	Vector3 UpdateTargetPosition (ITargetTransformContext context);
}
