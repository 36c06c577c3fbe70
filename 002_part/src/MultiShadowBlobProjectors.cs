/*
 * Each frame, turns every object tagged "Blob Shadow" to face along the sun light's forward
 * direction, all sharing one rotation.
 */
using UnityEngine;

public class MultiShadowBlobProjectors : MonoBehaviour
{

    GameObject[] projectors;

    void Start()
    {
        // The tag lookup runs once, so objects tagged or spawned later are not rotated.
        projectors = GameObject.FindGameObjectsWithTag("Blob Shadow");
    }

    public Light sun;

    // Update is called once per frame
    void Update()
    {
        Quaternion newRotation = Quaternion.LookRotation(sun.transform.forward);
        for (int i = 0; i < projectors.Length; i++)
        {
            projectors[i].transform.rotation = newRotation;
        }
    }
}
