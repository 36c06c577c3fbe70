using System;
using UnityEngine;
using System.Linq;

/*
 * This class is attempting to move away from a singleton manager for camera control to a more neutral, shared class.
 * Since the requirements for moving the camera are different for the top-down scene vs. the matching scene, having one single point-of-control will be unmaintainable.
 * As opposed to a complex graph of dependencies, each CameraMoveDetail object acts as the configuration bundle for a camera move.
 *	Actions in the project that want to control to camera can create, configure, and return one of these objects to the next action in the queue. 
 */
public class CameraMoveDetails {
	/// <summary>
	/// The bundle for one move: the animation to play, the source of its 0 to 1 progress, and the
	/// check that ends it.
	/// </summary>
	public IAnimationSegment animationSegment;

	public Func<float> progress;
	public Func<bool> done;
	/// <summary>
	/// Defaults to float.MaxValue unless a caller sets it.
	/// </summary>
	public float minTime = float.MaxValue;
}
