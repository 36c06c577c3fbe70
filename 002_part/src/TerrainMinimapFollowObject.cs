/*
 * Places a minimap marker at its target's offset from the player divided by scale, keeping its own
 * height; a target 1000 units east at scale 500 lands at local x = 2. The position is set once in
 * Start.
 */
using UnityEngine;

public class TerrainMinimapFollowObject : MonoBehaviour {
    public Transform toFollow;
    public Transform player;
    public GameObject mesh;

    public float scale = 500.0f;
    public bool hideOutsideRadius = true;

    public void ComputePosition() {
        if(this.toFollow != null) {
            var diff = this.toFollow.position - this.player.position;

            this.transform.localPosition = new Vector3(
                diff.x / this.scale,
                this.transform.localPosition.y,
                diff.z / this.scale
            );
        } else {
            Debug.LogWarning("Missing transform to follow: " + this.name);
        }
    }

    void Start() {
        this.ComputePosition();
    }
}
