/*
 * Sets the terrain's material template to surfaceShader when toggle is on and vertFrag otherwise,
 * at start and again whenever toggle differs from prevToggle, the value seen last frame.
 */
using UnityEngine;

public class TerrainShaderSwap : MonoBehaviour {

    public Material surfaceShader;
    public Material vertFrag;

    public Terrain terrain;

    public bool toggle;
    private bool prevToggle;

	// Use this for initialization
	void Start () {

        terrain.materialTemplate = toggle ? surfaceShader : vertFrag;

	}
	
	// Update is called once per frame
	void Update () {
	    
        if(toggle != prevToggle)
        {
            terrain.materialTemplate = toggle ? surfaceShader : vertFrag;
        }

        prevToggle = toggle;

    }
}
