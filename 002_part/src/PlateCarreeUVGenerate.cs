using UnityEngine;

public class PlateCarreeUVGenerate : MonoBehaviour 
{
    /// <summary>
    /// Inversions flip the axes after mapping, for meshes whose texture runs the other way.
    /// </summary>
    public bool InvertU;
    public bool InvertV;

	// Use this for initialization
	void Start () 
    {
        Mesh m = GetComponent<MeshFilter>().mesh;

        float maxRadius = 1f;
        if (m.vertexCount > 0)
        maxRadius = m.vertices[0].magnitude;

        Vector2[] uvs = new Vector2[m.vertexCount];
        for(int i = 0; i < m.vertexCount; i++)
        {
            Vector2 uv = UVfromXYZ(m.vertices[i]);

            if (InvertU)
                uv.x = 1f - uv.x;

            if (InvertV)
                uv.y = 1f - uv.y;

            uvs[i] = uv;
        }
        m.uv = uvs;
	}

    /// <summary>
    /// Latitude maps to V in 0..1 and longitude to U; e.g. the point (0,1,0) gives latitude pi/2
    /// and V = 1. Atan2 gives longitude within ±pi, so U spans 0..1.
    /// </summary>
    public static Vector2 UVfromXYZ(Vector3 position) 
    {
        Vector3 pos = position.normalized;
        float radius = 1f;
        float latitude = Mathf.Asin(pos.y / radius);
        float longitude = Mathf.Atan2(pos.z, pos.x);
        return new Vector2((longitude + Mathf.PI) / (2.0f * Mathf.PI), (latitude + Mathf.PI / 2.0f) / Mathf.PI);
    }
	
	// Update is called once per frame
	void Update () 
    {
    }
}
