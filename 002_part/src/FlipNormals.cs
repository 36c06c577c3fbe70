using UnityEngine;

[RequireComponent (typeof (MeshFilter))]
public class FlipNormals : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// .mesh makes an instance, so shared mesh assets are left unchanged.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] normals = mesh.normals;
		
		for (int i = 0; i < mesh.normals.Length; i++)
		{
			// Reversed normals light the surface from the inside; triangle winding is left alone,
			// so backface culling is unchanged.
			normals[i] = -normals[i];
		}
		mesh.normals = normals;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
