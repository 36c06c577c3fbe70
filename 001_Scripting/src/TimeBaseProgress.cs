/*
 * Reports the elapsed fraction of a fixed duration since construction, clamped to 0–1.
 */
using System;
using UnityEngine;

public struct TimeBaseProgress {
	public float startTime;
	public float length;

	public TimeBaseProgress( float length ){
		this.length = length;
		startTime = Time.time;
	}

	public float Progress() {
		return Mathf.Clamp01( ( Time.time - startTime ) / length );
	}
}
