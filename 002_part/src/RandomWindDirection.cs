/*
 * Turns this object to a new random yaw about the vertical axis at random intervals of
 * minChangeTime to maxChangeTime seconds, using an endless coroutine started in Start that checks
 * the elapsed time every frame.
 */
using UnityEngine;
using System.Collections;

public class RandomWindDirection : MonoBehaviour {
	public float minChangeTime = 1;
	public float maxChangeTime = 3;
	// Use this for initialization
	void Start () {
		StartCoroutine(DirectionChangeCoroutine());		
	}
	
	IEnumerator DirectionChangeCoroutine(){
		float time = Random.Range(minChangeTime, maxChangeTime);
		float startTime = Time.time;
		while(true){
			float ellapsed = Time.time - startTime;
			if(ellapsed > time)
			{
				float angle = Random.Range(0f,360f);
				transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
				time = Random.Range(minChangeTime, maxChangeTime);
				startTime = Time.time;
			}
			yield return null;
		}
	}
}
