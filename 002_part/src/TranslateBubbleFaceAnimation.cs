/*
 * Sets the bubble's face by writing a row and column for the named pose into the material's
 * _TileRow and _TileCol; unknown pose names are logged and leave the material unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class TranslateBubbleFaceAnimation : MonoBehaviour {

	/// <summary>
	/// First value is the row, second the column.
	/// </summary>
	Dictionary<string, int[]> poseLookup = new Dictionary<string, int[]> {
		{"NoEyes", new int[] { 0, 0 }},
		{"EyesOpen", new int[] { 1, 0 }},
		{"EyesClosed", new int[] { 1, 1 }}
	};

	public SkinnedMeshRenderer materialMesh;

	public void Face( string pose ) {
		if ( poseLookup.ContainsKey( pose ) ) {
			int[] dimentions = poseLookup[pose];
			materialMesh.material.SetInt("_TileRow", dimentions[0]);
			materialMesh.material.SetInt("_TileCol", dimentions[1]);
		} else {
			Debug.LogError("Unknown face pose for Translate Bubble: " + pose);
		}
	}
}
