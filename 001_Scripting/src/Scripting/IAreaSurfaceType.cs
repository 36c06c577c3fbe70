namespace Scripting
{
	//
	//	The amounts of each kind of area and surface
	//
	public interface IAreaSurfaceType
	{
		/// <summary>
		/// Amounts of each surface kind are read per area for blending.
		/// </summary>
		float Land { get; }
		float Water { get; }
		float WaterDepthRatio { get; }
		float DepthRatio { get; }
		float Ice { get; }
		float Snow { get; }
		float Trampoline { get; }
	}
}
