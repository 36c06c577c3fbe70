/*
 * Each frame switches the player to the ice skating controller when the surface's Ice value equals
 * exactly 1.0, and back to the default physics otherwise.
 */
using UnityEngine;

public class CharacterIceHandler : MonoBehaviour {

	public PlayerController playerController;
	public CharacterIceSkatingController iceSkatingController;

	public TerrainSurfaceTypeProvider surfaceTypeProvider;

// Use this for initialization
void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		HandleIce();
	}

	private void HandleIce() {
		if (surfaceTypeProvider.AreaSurfaceType.Ice == 1.0f) {
			playerController.SetCharacterPhysicsController(iceSkatingController);
		} else {
			playerController.SetCharacterPhysicsDefault();
		}
	}

}
