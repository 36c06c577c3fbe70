/*
 * Reports an animation's progress against Unity's game clock. LinearProgress maps Time.time
 * between the start and end times onto 0 to 1, and Stop becomes true once the end time is reached.
 */
using UnityEngine;

public class TimeProgressProvider : IAnimationProgressProvider 
{
	public float startTime;
	public float length;
	public float endTime;
	public bool clamped = true;

    #region Constructors
	private TimeProgressProvider(float length, bool clamped = true)
    {
		this.startTime = Time.time;
		this.length = length;
		this.endTime = this.startTime + length;
        this.clamped = clamped;
    }

	private TimeProgressProvider(float startTime, float endTime, bool clamped = true) 
    {
		this.startTime = startTime;
		this.length = (endTime - startTime);
		this.endTime = endTime;
        this.clamped = clamped;
	}
    #endregion

    #region Interface for IAnimationProgressProvider

    public float LinearProgress
    {
        get
        { 
            // Example: start 2, length 4 and Time.time 3 give 0.25; times before the start clamp
            // to 0 and times after the end clamp to 1.
            return Mathf.Clamp01( ( Time.time - startTime ) / length );
        }
    }

    public bool Stop
    {
        get
        {
            // The animation is done once its time span has passed.
            return Time.time >= endTime;
        }
    }

    #endregion
}
