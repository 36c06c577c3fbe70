/*
 * Callback role that updates input from a context holding the input state, move parameters and
 * time delta.
 */
using UnityEngine;

public interface IInputStateUpdater {
	void UpdateInputState(IInputStateContext context);
}
