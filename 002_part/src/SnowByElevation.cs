/*
 * Scales snow emission rate, particle playback speed and wind strength with the character's
 * height. Each value is lerped between its min and max by where the height lies between minY and
 * maxY.
 */
using UnityEngine;

public class SnowByElevation : MonoBehaviour {

  public ParticleSystem particles;
  public Transform characterHeight;
  public float minY = 60.0f;
  public float maxY = 80.0f;
  public float minEmission = 30.0f;
  public float maxEmission = 100.0f;
  public float minSpeed = 1.0f;
  public float maxSpeed = 2.0f;
  public float minWind = 0.0f;
  public float maxWind = 1.0f;

  public float evelation;
  public WindZone windZone;

  // Use this for initialization
  void Start () {
    if( particles == null ) {
      particles = GetComponent<ParticleSystem>();
    }

    if( characterHeight == null ) {
      // Falls back to the global character transform when no height source is assigned.
      characterHeight = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
    }

    if( windZone == null ) {
      Debug.LogWarning( "No windzone provided, using first one found" );
      // May still be null if the scene has no WindZone, which the check in Update allows for.
      windZone = FindObjectOfType( typeof( WindZone ) ) as WindZone;
    }
  }
	
	// Update is called once per frame
	void Update () {

    if( Debug.isDebugBuild ) {
      // Height mirrored into a public field for inspection, only in debug builds.
      evelation = characterHeight.position.y;
    }

    // Example: y = 70 with the 60 to 80 defaults gives 0.5, so emission is 65, speed 1.5 and wind
    // 0.5. Heights below minY or above maxY clamp to the ends.
    var lerpFactor = Mathf.Clamp01( (characterHeight.position.y - minY) / (maxY - minY) );

    particles.emissionRate = Mathf.Lerp( minEmission, maxEmission, lerpFactor );
    particles.playbackSpeed = Mathf.Lerp( minSpeed, maxSpeed, lerpFactor );

    if( windZone ) {
      windZone.windMain = Mathf.Lerp( minWind, maxWind, lerpFactor );
    }
	}
}
