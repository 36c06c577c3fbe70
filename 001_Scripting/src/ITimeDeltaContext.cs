/*
 * Smallest context: the time step of the current update.
 */
using UnityEngine;

public interface ITimeDeltaContext {
	float TimeDelta { get; }
}
