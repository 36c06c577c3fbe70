/*
 * Role that returns the target height as a Vector3, read from the target transform context.
 */
using UnityEngine;

public interface ITargetHeightHandler  {
	Vector3 UpdateTargetHeight (ITargetTransformContext context);
}
