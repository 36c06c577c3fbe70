/*
 * Smooths a stream of samples over a window with one filter weight per slot; the newest sample
 * takes the last weight, and each NewValue shifts the window by one. With weightByTimeDeltas set,
 * each sample is also weighted by its time delta, and the sum is divided by the weighted deltas
 * instead of filterSum.
 */
using UnityEngine;

/// <summary>
/// Smoothed value.
/// </summary>
public class SmoothedValue{
	public float lastValue;
	public float smoothedValue;
	float[] values;
	float[] filter;
	float[] timeDeltas;
	public float filterSum;
	public bool weightByTimeDeltas = true;
	
	public SmoothedValue (float defaultValue, float[] filter)
	{
		this.filter = new float[filter.Length];
		this.smoothedValue = defaultValue;
		this.values = new float[filter.Length];
		this.timeDeltas = new float[filter.Length];
		filterSum = 0;
		for(int i = 0;i<filter.Length;i++){
			this.filter[i] = filter[i];
			values[i] = defaultValue;
			timeDeltas[i] = 0.1f;
			filterSum += filter[i];
		}
	}
	
	public float NewValue(float value, float timeDelta){
		lastValue = value;
		// Example without time weighting: filter {1,1,2}, the two most recent stored values 0 and
		// 3, and a new value 6 give (0+3+12)/4 = 3.75.
		float acc = value*filter[filter.Length-1];
		float timeDeltaSum = timeDelta*filter[filter.Length-1];
		if(weightByTimeDeltas)
			acc *= timeDelta;
		for(int i = 0;i<filter.Length-1;i++){
			values[i] = values[i+1];
			timeDeltas[i] = timeDeltas[i+1];
			if(weightByTimeDeltas){
				acc += values[i]*timeDeltas[i]*filter[i];
				// timeDeltaSum adds each stored delta times its filter weight.
				timeDeltaSum += timeDeltas[i]*filter[i];
			}else{
				acc += values[i]*filter[i];
			}
		}
		values[filter.Length-1] = value;
		timeDeltas[filter.Length-1] = timeDelta;
		smoothedValue = acc/filterSum;
		if(weightByTimeDeltas)
			smoothedValue = acc/timeDeltaSum;
		return smoothedValue;
	}
}
