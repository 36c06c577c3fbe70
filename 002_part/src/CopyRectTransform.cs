/*
 * Each frame, moves this object's RectTransform to the world position of the source RectTransform
 * while copyTranslation is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyRectTransform : MonoBehaviour {

    public RectTransform source;
    private RectTransform target;

    public bool copyTranslation = true;

	void Start () {
        target = GetComponent<RectTransform>();
	}
	
	void Update () {
        if (copyTranslation)
        {
            target.position = source.position;
        }
	}
}
