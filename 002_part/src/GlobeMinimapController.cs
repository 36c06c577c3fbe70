/*
 * Shows the minimap on Start. Visibility is read from the first child MeshRenderer but set for the
 * whole hierarchy.
 */
using UnityEngine;

public class GlobeMinimapController : MinimapController {
	
		void Start() {
			ShowMinimap = true;
		}
		public override bool ShowMinimap
		{
			get{ return GetComponentInChildren<MeshRenderer>().enabled; }
			set
			{
				Utils.SetRenderingActive(transform, value);
			}
		}
}
