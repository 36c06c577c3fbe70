/*
 * Listener that receives the concrete InputState through HandleInput.
 */
using UnityEngine;

public interface InputStateListener {
	void HandleInput(InputState inputState);
}
