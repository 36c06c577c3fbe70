/*
 * Every frame resets the RectTransform's local position to zero, undoing any offset applied
 * elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ZeroRectTransformPosition : MonoBehaviour {
    RectTransform rectTransform;

	void Start () {
        rectTransform = GetComponent<RectTransform>();
	}
	
	void Update () {
        rectTransform.localPosition = Vector3.zero;
    }
}
