using UnityEngine;

namespace Scripting
{
	//
	//	Return the area types and surface types that might be applied
	//
	public interface IAreaSurfaceTypeProvider
	{
		IAreaSurfaceType AreaSurfaceType { get; }
		/// <summary>
		/// This is the object the surface values came from.
		/// </summary>
		GameObject AreaSurfaceGameObject { get; }
	}
}
