/*
 * Read-only view of one frame's player input: the lock flags, the three buttons, the d-pad and
 * background-drag vectors, the action button icon and the accelerometer readings.
 */
using UnityEngine;

public interface IInputState {
	bool AllInputsLocked { get; }
	bool AllInputsUnlocked { get; }

	IButtonInput ActionButtonInput { get; }
	IButtonInput BackButtonInput { get; }
	IButtonInput SecondaryActionButtonInput { get; }

	IVector2Input DPadInput { get; }
	IVector2Input BackgroundDrag { get; }

	ActionButtonIcon ActionButtonIcon { get; }

	Vector3 Accelerometer { get; }
	Vector3 AccelerometerDelta { get; }
	Vector3 AccelerometerVelocity { get; }
}
