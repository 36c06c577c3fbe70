/*
 * Physics role: the context combines the move, time, input, target transform and character update
 * contexts with the character's capsule collider, rigidbody and collision offset transform.
 */
using UnityEngine;
 
public interface IRigidBodyCharacterUpdateContext : IMoveParameters, ITimeDeltaContext, IInputStateContext, ITargetTransformContext, ICharacterUpdateContext {
	CapsuleCollider CharacterCapsuleCollider { get; }
	Rigidbody CharacterRigidBody { get; }
	Transform CharacterCollisionOffset { get; }
}
 
public interface IRigidBodyUpdater {
	void UpdateRigidBody(IRigidBodyCharacterUpdateContext context);
} 
