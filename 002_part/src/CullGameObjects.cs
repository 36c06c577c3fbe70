using UnityEngine;

/// <summary>
/// Culls game objects further away than a specified distance from active player.
/// </summary>
public class CullGameObjects : MonoBehaviour {

    public float cullingDistanceFloor = 3000.0f;
    public float cullingDistanceAir = 4000.0f;
    public float maxHeight = 200.0f; // start transition when being above this height. 

    public bool adjustWithHeight = true;

    public SharedProperties sharedProperties; // do not set manually in inspector - this is updated via MapManager.cs

    public string cullingTag = "Globe Terrain";

    public bool disableGameObjects = true;

    // Update interval in seconds
    public float updateEverySeconds = 0.5f;

    private Transform player;
    private GameObject[] gameObjects;
    private bool[] isEnabled;
    private Vector3 previousPlayerPosition;
    private float nextUpdateTime;

    // Use this for initialization
    void Start() {
        // The tagged object list is taken once at start; objects tagged later are never culled.
        player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
        gameObjects = GameObject.FindGameObjectsWithTag(cullingTag);
        isEnabled = new bool[gameObjects.Length];
        for (int i = 0; i < isEnabled.Length; i++) {
            isEnabled[i] = true;
        }
        previousPlayerPosition = Vector3.zero;
    }

    // Update is called once per frame
    void Update() {
        // Check if its time to update based on the update frequency
        if (Time.time < nextUpdateTime) return;

        nextUpdateTime = Time.time + updateEverySeconds;

        Vector3 playerPosition = player.position;

        // HACK: Don't update if nothing has changed
        if ((playerPosition - previousPlayerPosition).sqrMagnitude < 2 * 2) {
            return;
        }
        previousPlayerPosition = playerPosition;

        float cullingDistance = cullingDistanceFloor;

        if (adjustWithHeight) {
            float currentHeight = Mathf.Max(0f, playerPosition.y);

            if (sharedProperties != null) {// this should only be null in debug
                // With a globe, altitude is distance from the centre minus the earth radius rather
                // than y.
                currentHeight = Mathf.Max(0f, playerPosition.magnitude - sharedProperties.EarthSize);
            }

            // Range grows linearly with height up to maxHeight; e.g. at 100 of 200, 3000 + 0.5 *
            // 1000 = 3500.
            cullingDistance = cullingDistance + Mathf.Min(1.0f, currentHeight / maxHeight) * (cullingDistanceAir - cullingDistanceFloor);
        }

        for (int i = 0; i < gameObjects.Length; i++) {
            GameObject cgo = gameObjects[i];
            if (cgo == null) continue;

            float sqrDistance = (cgo.transform.position - player.position).sqrMagnitude;
            // Cached state avoids calling SetActive or toggling components when nothing changes.
            if (isEnabled[i]) {
                if (sqrDistance >= cullingDistance * cullingDistance) {
                    CullObject(cgo, false);
                    isEnabled[i] = false;
                }
            } else {
                if (sqrDistance < cullingDistance * cullingDistance) {
                    CullObject(cgo, true);
                    isEnabled[i] = true;
                }
            }
        }
    }

    /// <summary>
    /// The cull argument is the new enabled state: true re-enables, false hides.
    /// </summary>
    private void CullObject(GameObject obj, bool cull) {
        if (disableGameObjects) {
            obj.SetActive(cull);
        } else {
            // Disable all scripts
            MonoBehaviour[] scripts = obj.GetComponents<MonoBehaviour>();
            for (int j = 0; j < scripts.Length; j++) {
                scripts[j].enabled = cull;
            }

            // Disable all animators
            Animator anim = obj.GetComponent<Animator>();
            if (anim != null) {
                anim.enabled = cull;
            }

        }
    }
}
