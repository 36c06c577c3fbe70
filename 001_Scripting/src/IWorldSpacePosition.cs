/*
 * Anything that exposes a position vector in world space.
 */
using UnityEngine;

public interface IWorldSpacePosition {
	Vector3 Position { get; }
}
