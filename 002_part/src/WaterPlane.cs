/*
 * Pulses the object's uniform scale between scaleStart and scaleEnd on a sine of time times speed.
 * With 0.5 and 1.5, a sine of 0 gives 1.0.
 */
using UnityEngine;

public class WaterPlane : MonoBehaviour {

    public float scaleStart = 0.5f;
    public float scaleEnd = 1.5f;
    public float speed = 1;
    public float offset = 1;

    void Update()
    {
        float maxDiff = scaleEnd - scaleStart;
        float ratio = (Mathf.Sin(Time.time * speed) * 0.5f + 0.5f);
        float toMove = maxDiff * ratio;

        float result = scaleStart + toMove;
        transform.localScale = new Vector3(result, result, result);

    }
}
