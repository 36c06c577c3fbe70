/*
 * Gives the cloud renderer its own copy of the assigned material. When distance fading is on, it
 * sets the copy's "_Alpha" each frame from the player's horizontal distance to a fade center.
 */
using UnityEngine;

public class CloudController : MonoBehaviour {

	public Material cloudMaterial;

	public bool tintWithSky;
	public bool fadeByDistance;

	[RangeAttribute(0.0f, 1.0f)]
	public float maxCloudAlpha = 1.0f;

	public float fadeStartDistance = 100.0f;
	public float fadeRadius = 300.0f;

	public Transform fadeByDistanceCenter;

	private Vector3 playerPosition;
	private Vector3 toPlayer;
	private float playerDistance;
	private float particleAlpha;
	private float toStart;

	private IDayNighControl dayNightControl;

	// Use this for initialization
	private void Start () {
		// The private copy lets alpha changes affect only this cloud.
		cloudMaterial = (Material)Object.Instantiate(cloudMaterial);
		GetComponent<Renderer>().material = cloudMaterial;
		particleAlpha = prevAlpha = cloudMaterial.GetFloat("_Alpha");

		dayNightControl = GlobalInterfaces.Instance.DayNightControl;

		if(fadeByDistanceCenter == null)
		{
			fadeByDistanceCenter = transform;
		}
	}

	private float prevAlpha;

	// Update is called once per frame
	void Update () {

		if(fadeByDistance)
		{
			playerPosition = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position;
			toPlayer = fadeByDistanceCenter.position - playerPosition;
			toPlayer.y = 0;
			playerDistance = toPlayer.magnitude;
			toStart = playerDistance - fadeStartDistance;
			// Example: with start 100 and radius 300, a player 250 away gets half of
			// maxCloudAlpha. Within 100 it gets the full value, and beyond 400 it gets zero.
			particleAlpha =  (1 - Mathf.Clamp01(toStart / fadeRadius)) * maxCloudAlpha;
		}


		if(prevAlpha != particleAlpha)
		{
			cloudMaterial.SetFloat("_Alpha", particleAlpha);
		}

		prevAlpha = particleAlpha;
	}
}
