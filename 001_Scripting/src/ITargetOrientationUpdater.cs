/*
 * Role that returns the target orientation as a Quaternion from the target transform context.
 */
using UnityEngine;

public interface ITargetOrientationUpdater {
	Quaternion UpdateTargetOrientation (ITargetTransformContext context);
}
