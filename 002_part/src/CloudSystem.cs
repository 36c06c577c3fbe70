using UnityEngine;

public class CloudSystem : MonoBehaviour {

	public SharedProperties sharedProperties;

	public GameObject cloudTemplate;

	public GameObject[] clouds;

	public float cloudHeight = 225.0f;
	// The number of clouds used
	public int count = 100;
	// The minimum random scale
	public Vector3 scaleMin = Vector3.one;
	// The maximum random scale
	public Vector3 scaleMax = Vector3.one;

	private Random random = new Random();

    /// <summary>
    /// Gives a uniformly distributed point on the sphere surface: phi from acos of a uniform value
    /// avoids bunching at the poles.
    /// </summary>
    private Vector3 RandomSpherePoint (float radius) {
        var u = Random.value;
        var v = Random.value;

        var theta = 2f * Mathf.PI * u;
        var phi = Mathf.Acos(2f * v - 1f);

        var sinTheta = Mathf.Sin(theta);
        var cosTheta = Mathf.Cos(theta);
        var sinPhi = Mathf.Sin(phi);
        var cosPhi = Mathf.Cos(phi);

        var x = radius * sinPhi * cosTheta;
        var y = radius * sinPhi * sinTheta;
        var z = radius * cosPhi;

        return new Vector3(x, y, z);
    }

    // Generates the random positions randomly in a sphere instead of randomly generating along the direction to the world origin
	private void Start () {
	    clouds = new GameObject[count];
		Vector3 scaleDelta = scaleMax - scaleMin;
		
	    for(int i = 0; i < count; i++)
	    {
            // Radius is planet size plus cloud height, so clouds sit on a shell around the origin.
            clouds[i] = Instantiate(cloudTemplate, RandomSpherePoint(cloudHeight + sharedProperties.EarthSize), Quaternion.identity) as GameObject;
			clouds[i].transform.parent = gameObject.transform;
	       // Make the cloud clusters looks more natural by giving each one a random scale
			clouds[i].transform.localScale = new Vector3((1 + Random.value * scaleDelta[0]) * clouds[i].transform.localScale.x, (1 + Random.value * scaleDelta[1]) * clouds[i].transform.localScale.y,
																(1 + Random.value * scaleDelta[2]) * clouds[i].transform.localScale.z);
	    }
    }
}
