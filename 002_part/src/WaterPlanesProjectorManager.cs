/*
 * Shows the water projector only while the player is in water and not jumping. Both flags are kept
 * from jump and water-state events. Each frame it also sets the material's circleRadius to the
 * floor collider's smoothed depth divided by maxWaterDepthOffset, times 1.25. For example, a depth
 * of 0.4 over 0.8 gives 0.625.
 */
using UnityEngine;

public class WaterPlanesProjectorManager : MonoBehaviour {
    public bool inWater = false;
    public bool jumping = false;
    public EverestFloorCollider floorCollider;

    private Projector projector;

	// Use this for initialization
	void Start () {

        // Update uses the projector every frame, so this object needs a Projector component.
        projector = GetComponent<Projector>();
	}

    

    /// <summary>
    /// Listening only while enabled keeps the flags frozen at their last values while disabled.
    /// </summary>
    void OnEnable()
    {
        CustomEvents.JumpBegin += CustomEvents_JumpBegin;
        CustomEvents.JumpEnd += CustomEvents_JumpEnd;
        CustomEvents.PlayerWaterStateChange += this.WaterStateChanged;
    }

    void OnDisable()
    {
        CustomEvents.JumpBegin -= CustomEvents_JumpBegin;
        CustomEvents.JumpEnd -= CustomEvents_JumpEnd;
        CustomEvents.PlayerWaterStateChange -= this.WaterStateChanged;
    }

    void CustomEvents_JumpBegin(GameObject source, JumpDetails details)
    {
        jumping = true;
    }

    void CustomEvents_JumpEnd(GameObject source, JumpDetails details)
    {
        jumping = false;
    }

    public void WaterStateChanged(bool inWater)
    {
        this.inWater = inWater;
    }

	// Update is called once per frame
	void Update () {

        // The flags are applied every frame rather than in the handlers, so the last event
        // received wins.
        projector.enabled = inWater && !jumping;
        projector.material.SetFloat("circleRadius", floorCollider.SmoothedCurrentDepth / floorCollider.maxWaterDepthOffset *1.25f);
        

	}
}
