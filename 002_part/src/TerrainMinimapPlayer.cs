using UnityEngine;

public class TerrainMinimapPlayer : MonoBehaviour {

    public Transform player;

    // Use this for initialization
    void Start () {
	    
    }

    // Update is called once per frame
    void Update () {
        // Turns the player icon to match the player's heading around world up.
        this.transform.localRotation = Utils.LookRotationUpPriority(this.player.forward, Vector3.up);
	}
}
