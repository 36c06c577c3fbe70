/*
 * A single access point for the input stack, the update contexts, the target transform context and
 * day-night control.
 */
using UnityEngine;

public interface IGlobal
{
	IInputStack InputStack { get; }
	ICharacterUpdateContext CharacterUpdateContext { get; }
	ITargetTransformContext TargetTransformContext { get; }
	IRigidBodyCharacterUpdateContext RigidBodyCharacterUpdateContext { get; }
	IDayNighControl DayNightControl { get; }
}
