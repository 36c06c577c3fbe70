/*
 * Contract for a day-night cycle: speed, time of day, a sun light, and cancelable timed
 * transitions to a time.
 */
using UnityEngine;

public interface IDayNighControl
{
	float DaysPerSecond { get; set; }
	float DayNightFactor { get; set; }
	float Daytime { get; set; }
	Light Sun { get; }

	ICancelable AdvanceToTime(
		float timeOfDay,
		float secondsToTransition,
		float daysPerSecondAfter);
}
