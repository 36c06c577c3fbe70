/*
 * Supplies an inspector-set surface type and surface object through IAreaSurfaceTypeProvider. Both
 * properties return the serialized fields, and surfaceType defaults to a new AreaSurfaceType.
 */
using UnityEngine;

public class ManualSurfaceTypeProvider : MonoBehaviour,IAreaSurfaceTypeProvider {

	public GameObject areaSurfaceGameObject;

	public AreaSurfaceType surfaceType = new AreaSurfaceType(); 

	#region IAreaSurfaceTypeProvider implementation
	public IAreaSurfaceType AreaSurfaceType {
		get {
		
			return surfaceType;
		}
	}
	#endregion
	#region IAreaSurfaceTypeProvider implementation
	public GameObject AreaSurfaceGameObject {
		get {
			return areaSurfaceGameObject;
		}
	}
	#endregion
}
