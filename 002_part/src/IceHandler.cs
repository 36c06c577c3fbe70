/*
 * Each frame picks the character's movement mode from the area's ice value: skating starts only at
 * exactly full ice and stops otherwise.
 */
using UnityEngine;

public class IceHandler : MonoBehaviour 
{
	public CharacterDefaultMoveHandler defaultMoveHandler;
	public CharacterIceSkateMoveHandler iceMoveHandler;
	
	public TerrainSurfaceTypeProvider surfaceTypeProvider;
	
	void Start() 
	{
		
	}
	
	void Update() 
	{
		HandleIce();
	}
	
	private void HandleIce()
	{
		// Make sure the area is fully ice.
		if(surfaceTypeProvider.AreaSurfaceType.Ice == 1.0f)
		{
			if(!defaultMoveHandler.IsJumping)
			{
				if(!iceMoveHandler.gameObject.activeSelf)
				{
					iceMoveHandler.StartSkate();
				}
			}
			
		}
		else
		{
			// Neither switch happens mid-jump, so a jump finishes under the handler that began it.
			if(!iceMoveHandler.IsJumping)
			{
				if(iceMoveHandler.gameObject.activeSelf)
				{
					iceMoveHandler.StopSkate();
				}
			}
		}
	}
}
