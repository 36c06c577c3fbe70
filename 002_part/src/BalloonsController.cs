/*
 * Keeps track of the balloons under this object and brings them back after a ride pops one. If
 * none are assigned, Start collects children whose name contains "balloon", ignoring case. On any
 * pop, every balloon with no CharacterBalloonController in its hierarchy is replaced after
 * respawnTime seconds by a new prefab instance at the same position and rotation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BalloonsController : MonoBehaviour {

    public GameObject[] balloons;
    public GameObject balloonPrefab;

    public float respawnTime = 5;

    // Use this for initialization
    void Start() {
        if (balloons == null || balloons.Length == 0) {
            List<GameObject> balloons = new List<GameObject>();
            // Iterating a Transform visits only its direct children.
            foreach (Transform t in transform) {
                if (t.gameObject.name.ToLower().Contains("balloon")) {
                    balloons.Add(t.gameObject);
                }
            }
            this.balloons = balloons.ToArray();
        }
    }

    private void OnEnable() {
        CustomEvents.BalloonRidePop += CustomEvents_BalloonRidePopped;
    }

    private void OnDisable() {
        CustomEvents.BalloonRidePop -= CustomEvents_BalloonRidePopped;
    }

    private void CustomEvents_BalloonRidePopped(IBalloonRideContext details) {
        for (int i = 0; i < balloons.Length; i++) {
            // Balloons that still hold a CharacterBalloonController are left alone.
            if (balloons[i].GetComponentInChildren<CharacterBalloonController>() == null) {
                StartCoroutine(Respawn(i));
            }
        }
    }

    private IEnumerator Respawn(int i) {
        yield return new WaitForSeconds(respawnTime);

        var balloonToDestroy = balloons[i];
        // The array slot is pointed at the new instance before the old one is destroyed, so the
        // index stays valid for later pops.
        balloons[i] = (GameObject)Instantiate(balloonPrefab, balloonToDestroy.transform.position, balloonToDestroy.transform.rotation);
        balloons[i].transform.SetParent(transform);
        
        Destroy(balloonToDestroy);
    }
}
