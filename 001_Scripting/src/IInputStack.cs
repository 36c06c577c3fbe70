 
 //IInputStack presents only methods related to updating InputState. It removes access to parameters that are inputs
 //into the move model, like TargetMoveVelocity or WaterParameters.
 public interface IInputStack {  
     // This is true if the currentUpdater size is 0. Other updaters can only take over the ActionButtonHandler if
     // CanTakeOverActionButton is true.
     bool CanTakeOverActionButton { get; }
 
     /// <summary>
     /// Each StartHandling overload registers its argument in one role. The compiler chooses the
     /// overload from the argument's static type, so passing an object whose class implements two
     /// of these interfaces is ambiguous and needs a cast to the interface of the intended role.
     /// </summary>
     void StartHandling(IInputStateUpdater updater);
     void StartHandling(ITargetPositionUpdater updater);
     void StartHandling(ITargetOrientationUpdater updater);
     void StartHandling(ITargetHeightHandler updater);
     void StartHandling(IActionButtonHandler updater);
     void StartHandling(ICharacterPositionUpdater updater);
 
     //this affects where the character faces.
     void StartHandling(ICharacterOrientationUpdater updater);
     void StartHandling(ICharacterSurfaceOffsetUpdater updater);
     void StartHandling(ICharacterHeightUpdater updater);
     void StartHandling(ICharacterHeightOffsetBlendUpdater updater);
     void StartHandling(ICharacterScaleUpdater updater);
     void StartHandling(ICharacterRollPitchYaw updater);
     void StartHandling(ICameraOffsetUpdater updater);
     void StartHandling(ICameraMinHeightUpdater updater);
     void StartHandling(ILookAtOffsetUpdater updater);
     void StartHandling(ICameraFOVUpdater updater);
     void StartHandling(ICameraGoalUpdater updater);
     void StartHandling(ICameraGoalSeeker seeker);
     void StartHandling(ICameraParametersUpdater updater);
     void StartHandling(IAreaSurfaceTypeUpdater updater);
     /// <summary>
     /// Rigid body updaters receive the physics context with the capsule collider, rigidbody and
     /// collision offset, not the plain character context.
     /// </summary>
     void StartHandling(IRigidBodyUpdater updated);
     void StartHandling(IDPadHandler updated);
 
     void StartHandling(ISecondaryActionButtonHandler updater);
     void StartHandling(IBackButtonHandler updater);
     void StartHandling(ICarryingStateUpdater updater);
     void StartHandling(IJumpingStateUpdater updater);
     void StartHandling(IMoveModeUpdater updater);
     /// <summary>
     /// IDpadFilter and IDPadHandler are separate overloads, each with its own StopHandling
     /// counterpart.
     /// </summary>
     void StartHandling(IDpadFilter updater);
 
     /// <summary>
     /// StopHandling has one overload for each StartHandling overload, 28 pairs in the same order.
     /// Undo each role with the overload of the same interface type. An object that registers
     /// itself in several roles, for example after IMultiUpdater.SetInputStack, needs one
     /// StopHandling call per role.
     /// </summary>
     void StopHandling(IInputStateUpdater updater);
     void StopHandling(ITargetPositionUpdater updater);
     void StopHandling(ITargetOrientationUpdater updater);
     void StopHandling(ITargetHeightHandler updater);
     void StopHandling(IActionButtonHandler updater);
     void StopHandling(ICharacterPositionUpdater updater);
     void StopHandling(ICharacterOrientationUpdater updater);
     void StopHandling(ICharacterSurfaceOffsetUpdater updater);
     void StopHandling(ICharacterHeightUpdater updater);
     void StopHandling(ICharacterHeightOffsetBlendUpdater updater);
     void StopHandling(ICharacterScaleUpdater updater);
     void StopHandling(ICharacterRollPitchYaw updater);
     void StopHandling(ICameraOffsetUpdater updater);
     void StopHandling(ICameraMinHeightUpdater updater);
     void StopHandling(ILookAtOffsetUpdater updater);
     void StopHandling(ICameraFOVUpdater updater);
     void StopHandling(ICameraGoalUpdater updater);
     void StopHandling(ICameraGoalSeeker seeker);
     void StopHandling(ICameraParametersUpdater seeker);
     void StopHandling(IAreaSurfaceTypeUpdater updater);
     void StopHandling(IRigidBodyUpdater updated);
     void StopHandling(IDPadHandler updated);
     void StopHandling(ISecondaryActionButtonHandler updater);
     void StopHandling(IBackButtonHandler updater);
     void StopHandling(ICarryingStateUpdater updater);
     void StopHandling(IJumpingStateUpdater updater);
     void StopHandling(IMoveModeUpdater updater);
     void StopHandling(IDpadFilter updater);
 }
