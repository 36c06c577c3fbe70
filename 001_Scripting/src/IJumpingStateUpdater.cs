using UnityEngine;

/// <summary>
/// Unlike most updaters this returns a bool vote rather than a value.
/// </summary>
public interface IJumpingStateUpdater {
	// returns true if this IJumpingStateUpdater wants to set the IsJumping flag
	bool UpdateJumpingState(ICharacterUpdateContext context);
}
