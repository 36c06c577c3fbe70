/*
 * Holds a latitude and longitude rectangle; LatSpan and LongSpan give its extent, about 1.005238
 * and 1.005244 degrees by default.
 */
using UnityEngine;

public class TerrainLongLatData : MonoBehaviour {

	public float latTop = 28.482056f;
	public float latBottom = 27.476818f;
	public float latSize = 1000;

	public float longLeft = 86.421196f;
	public float longRight = 87.42644f;
	public float longSize = 1000;

	public float LatSpan {
		get {
			return latTop - latBottom;
		}
	}

	public float LongSpan {
		get {
			return longRight - longLeft;
		}
	}

}
