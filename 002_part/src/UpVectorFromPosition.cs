/*
 * Each frame rotates the object to face its hierarchy root, with up pointing away from the world
 * origin through its position. Nothing changes while the root sits at the origin or the object
 * overlaps it. In that case the normalized vector is zero and fails the 0.1 check.
 */
using UnityEngine;

public class UpVectorFromPosition : MonoBehaviour {

    private Transform root;
    private Transform self;

	// Use this for initialization
	void Start () 
    {
        self = transform;
        root = transform.root;
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (root.position != Vector3.zero)
        {
            Vector3 toRoot = (root.position - self.position).normalized;
            if (toRoot.sqrMagnitude > 0.1f)
            {
                self.rotation = Utils.LookRotationUpPriority(toRoot, self.position.normalized);
            }
        }
	}
}
