/*
 * At startup, picks one texture at random and sets it as the main texture of the image's material.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoaderController : MonoBehaviour {
	public Texture2D[] textures;
	public Image image;

	// Use this for initialization
	void Start () {
		if(textures.Length > 0){
			image.material.SetTexture("_MainTex", textures[Mathf.FloorToInt(Random.value * textures.Length)]);
		}
	}
}
