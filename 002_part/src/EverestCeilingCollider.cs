/*
 * Keeps a ceiling collider above the player at the height MaxRecommendedHeight allows. Jetpack and
 * hang glider events switch the collider on and off. The limit is flat near the centre and falls
 * off towards the terrain edge.
 */
using UnityEngine;

public class EverestCeilingCollider : CeilingColliderBase
{
	private Collider ceilingCollider;
	private Transform player;
	
	public float terrainRadius = 500.0f;
	public float clampHeightZoneSize = 150.0f;
	public float maxFlyHeight = 110.0f;
		
	private void OnEnable() {
		CustomEvents.JetPackLaunchDone += CustomEvents_JetPackLaunchDone;
		CustomEvents.JetPackExitStarted += CustomEvents_JetPackExit;
		CustomEvents.PlayerHangGliderJumpDone += CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderCanStartFalling += CustomEvents_PlayerHangGliderCanStartFalling;
		CustomEvents.PlayerHangGliderStopColliding += CustomEvents_PlayerHangGliderStopColliding;
		
	}
	
	private void OnDisable() {
		CustomEvents.JetPackLaunchDone -= CustomEvents_JetPackLaunchDone;
		CustomEvents.JetPackExitStarted -= CustomEvents_JetPackExit;
		CustomEvents.PlayerHangGliderJumpDone -= CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderCanStartFalling -= CustomEvents_PlayerHangGliderCanStartFalling;
		CustomEvents.PlayerHangGliderStopColliding -= CustomEvents_PlayerHangGliderStopColliding;
	}
	
	private void CustomEvents_JetPackLaunchDone (GameObject player)
	{
		// Collider is only active between jetpack launch completion and jetpack exit, and while gliding.
		ceilingCollider.enabled = true;
	}


	private void CustomEvents_JetPackExit (GameObject player)
	{
		ceilingCollider.enabled = false;
	}

	private void CustomEvents_PlayerHangGliderJumpDone (GameObject player)
	{
		ceilingCollider.enabled = true;
	}
	
	private void CustomEvents_PlayerHangGliderCanStartFalling (GameObject player)
	{
		ceilingCollider.enabled = false;
	}
	
	private void CustomEvents_PlayerHangGliderStopColliding (GameObject player)
	{
		ceilingCollider.enabled = false;
	}
	
	/// <summary>
	/// Stays disabled until a launch or glider jump event enables it.
	/// </summary>
	private void Start ()
	{
		ceilingCollider = GetComponent<Collider>();
		ceilingCollider.enabled = false;
		player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
	}
	
	/// <summary>
	/// Distance is measured horizontally from the world origin and compared squared, which avoids
	/// the root inside the flat zone. Past terrainRadius minus clampHeightZoneSize, the limit
	/// follows a cosine. With the defaults, 425 units gives 110 × cos(π/4) ≈ 77.8 and 500 gives 0,
	/// with negative results clamped to 0.
	/// </summary>
	public override float MaxRecommendedHeight (Vector3 position)
	{
		float maxHeight = maxFlyHeight;
		
		position.y = 0;
		
		float clampZoneStart = terrainRadius - clampHeightZoneSize;
		float playerDistSq = position.sqrMagnitude;
		
		if (playerDistSq > clampZoneStart * clampZoneStart) {
			float dist = Mathf.Sqrt(playerDistSq) - clampZoneStart;
			
			maxHeight = Mathf.Max(0,  maxFlyHeight * Mathf.Cos (dist * Mathf.PI / 2.0f / clampHeightZoneSize));
		}
		
		return maxHeight;
	}
	
	private void FixedUpdate ()
	{
		if (ceilingCollider != null)
		{
			// The collider keeps the player's x and z and sits at the limit height, so it moves
			// with the player as a ceiling.
			var tempPosition = player.position;
			tempPosition.y = MaxRecommendedHeight (player.position);
			ceilingCollider.transform.position = tempPosition;
		}       
	}
}
