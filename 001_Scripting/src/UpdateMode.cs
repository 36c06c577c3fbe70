/// <summary>
/// When an update runs. The upper-case names, the On-prefixed names and RigidBody are aliases of
/// the first three values.
/// </summary>
public enum UpdateMode {
	Update,
	LateUpdate,
	FixedUpdate,
	Manual,
	None,
	OnUpdate = Update,
	OnLateUpdate = LateUpdate,
	OnFixedUpdate = FixedUpdate,
	UPDATE = Update,
	LATE_UPDATE = LateUpdate,
	RigidBody = FixedUpdate
}
