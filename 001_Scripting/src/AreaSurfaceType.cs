/*
 * Serializable set of seven surface fractions for IAreaSurfaceType, each property reading and
 * writing its public field.
 */
using UnityEngine;

[System.Serializable]
public class AreaSurfaceType : IAreaSurfaceType {
	/// <summary>
	/// Range limits only the inspector slider; the setters store any value unclamped. Land starts
	/// at 1, every other fraction at 0.
	/// </summary>
	[Range(0f, 1f)] public float land = 1f;
	[Range(0f, 1f)] public float water;
	[Range(0f, 1f)] public float ice;
	[Range(0f, 1f)] public float waterDepthRatio;
	[Range(0f, 1f)] public float depthRatio;
	[Range(0f, 1f)] public float snow;
	[Range(0f, 1f)] public float trampoline;

	public float Land { get { return land; } set { land = value; } }
	public float Water { get { return water; } set { water = value; } }
	public float Ice { get { return ice; } set { ice = value; } }
	public float Snow { get { return snow; } set { snow = value; } }
	public float Trampoline { get { return trampoline; } set { trampoline = value; } }
	public float WaterDepthRatio { get { return waterDepthRatio; } set { waterDepthRatio = value; } }
	public float DepthRatio { get { return depthRatio; } set { depthRatio = value; } }
}
