/// <summary>
/// Movement inputs: turn rate, target velocity, walk animation speeds, water and jump settings, and
/// trackers for the character's position and rotation.
/// </summary>
public interface IMoveParameters {
    float TargetTurnDegreesPerSecond { get; }
    LimitedVelocity TargetMoveVelocity { get; }
    WalkAnimationSpeeds WalkAnimationSpeeds { get; }
    WaterParameters WaterParameters { get; }
    PlanarVelocityTracker CharacterPositionTracker { get; }
    RotationTracker CharacterRotationTracker { get; }
    JumpParameters JumpParameters { get; }
}
