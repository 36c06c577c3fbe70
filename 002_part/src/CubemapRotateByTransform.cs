/*
 * Each frame, spins this transform about a local axis at a rate scaled by the day-night control's
 * DaysPerSecond, then passes its local-to-world matrix to the material's _RotationMatrix.
 */
using UnityEngine;

public class CubemapRotateByTransform : MonoBehaviour {

    public Material material;
    public Vector3 rotationAxis = Vector3.forward;
    public float rotationSpeed = 1f;
    public IDayNighControl dayNighControl;

    // Use this for initialization
    void Start() {
        dayNighControl = GlobalInterfaces.Instance.DayNightControl;

    }

    // Update is called once per frame
    void Update() {
        transform.Rotate(rotationAxis, Time.deltaTime * rotationSpeed * dayNighControl.DaysPerSecond, Space.Self);
        material.SetMatrix("_RotationMatrix", transform.localToWorldMatrix);
    }
}
