/*
 * Lights and puts out a campfire in response to campfire events, acting only for events whose
 * handler shares this object's parent. Starting spawns the fire prefab as a child, sets the
 * playback speed of the particle systems and starts a coroutine. That coroutine flickers the
 * _MinLightAmount of the listed renderers every frame until the fire stops, then sets them to the
 * resting value.
 */
using UnityEngine;
using System.Collections;

public class FireStarter : MonoBehaviour {

	public GameObject firePrefab;


	UnityStandardAssets.Utility.ParticleSystemDestroyer destoryer;

	public MeshRenderer[] meshRenderers;
	public SkinnedMeshRenderer[] skinnedRenderers;

	bool fireOn = false;

	public float playbackSpeed = 1;
	public float centerIntensity = 0.8f;
	public float intensityVariation = 0.1f;
	public float variationSpeed1 = 25.0f;
	public float variationSpeed2 = 5.0f;
	public float restMinLightIntensity = 0.2f;

	void OnEnable() {
		CustomEvents.CampFireStart += CustomEvents_CampFireStart;
		CustomEvents.CampFireStop += CustomEvents_CampFireStop;

	}

	void OnDisable() {
		CustomEvents.CampFireStart -= CustomEvents_CampFireStart;
		CustomEvents.CampFireStop -= CustomEvents_CampFireStop;	
	}

	void SetMinLightIntensity(float min) {

		for(int i = 0; i < meshRenderers.Length; i++) {
			// Renderer.material gives each renderer its own material instance, so only these
			// renderers flicker.
			meshRenderers[i].material.SetFloat("_MinLightAmount", min);
		}

		for(int i = 0; i < skinnedRenderers.Length; i++) {
			skinnedRenderers[i].material.SetFloat("_MinLightAmount", min);
		}
	}


	IEnumerator ItensityOverrideCoroutine() {
		while(fireOn) {

			float t = Time.time;

			// The outer sine stays within ±1, so with the defaults the light stays between 0.7 and
			// 0.9; the inner sine changes the speed of the flicker.
			float curIntensity = centerIntensity + Mathf.Sin(t * (1 - Mathf.Sin(t * variationSpeed1)) * variationSpeed2) * intensityVariation;

			

			SetMinLightIntensity(curIntensity);

			yield return null;
		}
		
		// Reached on the first frame after fireOn goes false, and leaves the light at the resting
		// level.
		SetMinLightIntensity(restMinLightIntensity);
	}

	void CustomEvents_CampFireStart (GameObject handler)
	{		
		if(handler.transform.parent == transform.parent) {
			fireOn = true;
			
			GameObject newFire = Instantiate(firePrefab, transform.position, transform.rotation) as GameObject;

			newFire.transform.parent = transform;

			destoryer = newFire.GetComponent<UnityStandardAssets.Utility.ParticleSystemDestroyer>();
			
			// Very long durations stop the destroyer from ending the fire on its own timer; Stop
			// ends it instead.
			destoryer.minDuration = 100000000;
			destoryer.maxDuration = 100000000;
			
			// Searches this whole object's children, so the new fire and any other particle
			// systems under it get the speed.
			ParticleSystem[] psystems = GetComponentsInChildren<ParticleSystem>();
			
			for(int i = 0; i < psystems.Length; i++) {
				psystems[i].playbackSpeed = playbackSpeed;
			}

			StartCoroutine(ItensityOverrideCoroutine());
		}
	}



	void CustomEvents_CampFireStop (GameObject handler)
	{
		if(handler.transform.parent == transform.parent) {
			fireOn = false;
			destoryer.Stop();
			destoryer = null;
		}
	}

}
