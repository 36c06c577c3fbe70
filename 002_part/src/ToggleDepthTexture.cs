/*
 * Holds a camera's depth texture mode fixed. Start copies the camera's current mode into the
 * public field and logs every camera's mode. Update then writes the field back each frame, so
 * changes made to the field at runtime take effect.
 */
using UnityEngine;

public class ToggleDepthTexture : MonoBehaviour {

    public Camera cam;

    public DepthTextureMode depthTextureMode;

    // Use this for initialization
    void Start()
    {
        if (cam == null) {
            cam = GetComponent<Camera>();
        }
        // This replaces any value set in the Inspector with the camera's own mode.
        depthTextureMode = cam.depthTextureMode;
        foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>()) {
            Debug.Log(c.name + " " + c.depthTextureMode);
        }
    }

    // Update is called once per frame
    void Update()
    {
        cam.depthTextureMode = depthTextureMode;
    }
}
