/*
 * Makes the player sink into hot-spring water that is painted on a terrain map. Each physics step
 * reads the map pixel under the player. A red value above 0.01 counts as water: player-world
 * collisions are switched off, and this collider is moved under the player at terrain height minus
 * a smoothed depth. Outside water the collider is disabled and collisions come back. Jetpack,
 * hang-glider and sled events keep flags that stop the water-state event while flying and keep the
 * player at surface height while sledding.
 */
using UnityEngine;

public class EverestFloorCollider : FloorCollider {

	public float maxWaterDepthOffset = 30.0f;
	public float fixedOffset = 0.5f;
	public float changeSpeed = 30.0f;

	public Texture2D terrainMap;

	/// <summary>
	/// Depth of the water below the surface, in world units, eased toward the map value.
	/// </summary>
	float smoothedCurrentDepth = 0;
	/// <summary>
	/// Set to -1 on every out-of-water step; the first in-water step after that records the
	/// player's height.
	/// </summary>
	float startingY = 0;

	Collider floorCollider;
	Transform player;

	int worldLayerId;
	int playerLayerId;


	bool wasInWater;
	bool isFlying;
	bool isSleding;

	float waterDepth = 0;

	public override float SmoothedCurrentDepth {
		get {
			return smoothedCurrentDepth;
		}
	}

	public float WaterDepth {
		get {
			return waterDepth;
		}
	}

	// Use this for initialization
	void Start () {
		floorCollider = GetComponent<Collider> ();
        player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
		worldLayerId = LayerMask.NameToLayer ("World");
		playerLayerId = LayerMask.NameToLayer ("Player");
	}

	void OnEnable() {
		CustomEvents.JetPackLaunchDone += CustomEvents_JetPackLaunchDone;
		CustomEvents.JetPackExitCompleted += CustomEvents_JetPackExitCompleted;

		CustomEvents.PlayerHangGliderJumpDone += CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderLanded += CustomEvents_PlayerHangGliderLanded;
		CustomEvents.HangGliderBailout += CustomEvents_HangGliderBailout;
		CustomEvents.PlayerHangGliderComplete += CustomEvents_PlayerHangGliderComplete;

		CustomEvents.SledMoveStart += CustomEvents_SledMoveStart;
		CustomEvents.SledMoveStop += CustomEvents_SledMoveStop;
	}

	void OnDisable() {
		CustomEvents.JetPackLaunchDone -= CustomEvents_JetPackLaunchDone;
		CustomEvents.JetPackExitCompleted -= CustomEvents_JetPackExitCompleted;

		CustomEvents.PlayerHangGliderJumpDone -= CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderLanded -= CustomEvents_PlayerHangGliderLanded;
		CustomEvents.HangGliderBailout -= CustomEvents_HangGliderBailout;
		CustomEvents.PlayerHangGliderComplete -= CustomEvents_PlayerHangGliderComplete;


		CustomEvents.SledMoveStart -= CustomEvents_SledMoveStart;
		CustomEvents.SledMoveStop -= CustomEvents_SledMoveStop;
	}

	void CustomEvents_PlayerHangGliderComplete (GameObject player)
	{
		isFlying = false;
	}

	void CustomEvents_JetPackLaunchDone (GameObject player)
	{
		isFlying = true;
	}
	
	void CustomEvents_JetPackExitCompleted (GameObject player)
	{
		isFlying = false;
	}
	
	void CustomEvents_PlayerHangGliderJumpDone (GameObject player)
	{
		isFlying = true;
	}

	void CustomEvents_HangGliderBailout ()
	{
		isFlying = false;
	}
	
	void CustomEvents_PlayerHangGliderLanded (GameObject player)
	{
		isFlying = false;
	}

	void CustomEvents_SledMoveStart (GameObject player)
	{
		// player sled or slide down
		isSleding = true;
	}

	void CustomEvents_SledMoveStop (GameObject player)
	{
		isSleding = false;
	}

    void FixedUpdate()
    {
		// Maps world X and Z to the texture by treating the terrain as 1000 units centred on the
		// origin; with a 1024-wide map, x = 250 gives (250+500)/1000 = 0.75, which is pixel column
		// 768.
		float playerX = player.transform.position.x + 500;
		float playerZ = player.transform.position.z + 500;
        
		float xRatio = playerX / 1000;
		float zRatio = playerZ / 1000;
		
		int xPower = (int)(xRatio * terrainMap.width);
		int zPower = (int)(zRatio * terrainMap.height);
		
		Color pixelColor = terrainMap.GetPixel(xPower, zPower);

		//check for water on black and white water map to create hotsprings
		bool inWater = false;
        if (pixelColor.r > 0.01f)
        {
			inWater = true;
			// With world collisions off, only this collider holds the player up, so moving it
			// lower lowers the player.
			Physics.IgnoreLayerCollision (worldLayerId, playerLayerId, true);

            // Red 0.5 with maxWaterDepthOffset 30 targets 15 units deep. Only increases are
            // capped, to changeSpeed per second, so the player sinks gradually but a shallower
            // target is taken at once.
            float newDepth = pixelColor.r * maxWaterDepthOffset;
            float diff = newDepth - smoothedCurrentDepth;
            float step = changeSpeed * Time.deltaTime;
            if (diff > step)
            {
                diff = step;
            }
            smoothedCurrentDepth += diff;

        	if(startingY == -1) {
				startingY = player.position.y;
        	}

			Vector3 newPos = player.transform.position;
	     	
			waterDepth = 0;

	     	// While sledding, waterDepth stays 0 and the collider sits on the terrain surface, so
	     	// the sled doesn't sink.
	     	if(!isSleding) {
	     		waterDepth = smoothedCurrentDepth + fixedOffset;
		     	newPos.y = Terrain.activeTerrain.SampleHeight(newPos) - waterDepth;
			}
			else {
				//sledding
				newPos.y = Terrain.activeTerrain.SampleHeight(newPos);
			}

	     	transform.position = newPos;
	     	floorCollider.enabled = true;
		}
		else {
			startingY = -1;
			Physics.IgnoreLayerCollision (worldLayerId, playerLayerId, false);

			floorCollider.enabled = false;
		}

		// The event fires only when the state changes. While flying, wasInWater is not updated, so
		// any change that happened in flight is reported on the first step after landing.
		if(inWater != wasInWater && !isFlying) {
			CustomEvents.FirePlayerWaterStateChange(inWater);
			wasInWater = inWater;
		}

	}
}
