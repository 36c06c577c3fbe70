/*
 * Serializable state for one water plane. It holds the transforms and renderer, surface and draw
 * settings, and the fields of a scale transition: start, target and initial scales, timing, speed,
 * offset, and flags to set when the transition finishes.
 */
using UnityEngine;

[System.Serializable]
public struct WaterPlaneInfo
{
	public Transform transform;
	public Transform attachTo;
	public MeshRenderer meshRender;
	public float surfaceOffset;
	public float drawRadius;
	public float exitPercent; // 0 to 1
	public bool draw;
	public float distanceToSurface;
	public float updateScalingTime;
	public float initialScale;
	public float startScale;
	public float targetScale;
	public float startTime;
	public bool turnOnFadeWhenDone;
	public bool turnOffDrawWhenDone;
	public bool atTargetScale;
	public float scaleStart;
	public float scaleEnd;
	public float speed;
	public float offset;
}
