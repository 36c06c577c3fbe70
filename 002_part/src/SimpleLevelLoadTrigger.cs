/*
 * On trigger, either enters the photosphere named by levelOrPhotosphere at the character's current
 * position, using the first PhotosphereController found in the scene, or fires a level load
 * request for that name.
 */
using UnityEngine;

public class SimpleLevelLoadTrigger: MonoBehaviour, ITriggerReceiver {
	public bool photosphere = true;
	public bool pushOnStack = true;
	public string levelOrPhotosphere = GameState.GlobeLevel;

	public void ReceiveTrigger( ITriggerContext context ) {
		if( photosphere ) {
			PhotosphereController photosphereController = FindObjectOfType( typeof( PhotosphereController ) ) as PhotosphereController;
			photosphereController.Enter( levelOrPhotosphere, GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position );
		} else {
			// pushOnStack is only read on this branch; the photosphere path ignores it.
			CustomEvents.FireLevelLoadRequest( levelOrPhotosphere, pushOnStack );
		}
	}

	// Use this for initialization
	void Start() {

	}
}
