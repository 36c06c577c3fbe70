using UnityEngine;

public interface IVector2Input : IVisibleInput {
    // UsingThisFrame
    bool IsUserInteracting { get; } //only true if the user is interacting and visible
    bool IsUserNotInteracting { get; } // false if the user is interacting. True if user is not interacting, or if not visible.
    bool UserStartedInteractingThisFrame { get; } // this is true if EnabledChangedThisFrame and Enabled is true
    bool UserStoppedInteractingThisFrame { get; } // this is true if EnabledChangedThisFrame and Enabled is false

    // Zero
    bool IsZero { get; } // true if the input is 0-length 
    /// <summary>
    /// Example: Value goes from (0.2,0) to (0,0). That frame, BecameZeroThisFrame and IsZero are
    /// both true. On the next unchanged frame, only IsZero is true.
    /// </summary>
    bool BecameZeroThisFrame { get; } // Could have just become zero this frame (previous != 0)
    bool BecameNonZeroThisFrame { get; } // Could have moved out of zero this frame

    // Values
    Vector2 Value { get; } // actual state
    Vector2 Delta { get; } // delta
    Vector2 Velocity { get; } //velocity
    float ValueMagnitude { get; } // magnitude
    float DeltaMagnitude { get; } // magnitude
    float VelocityMagnitude { get; } // magnitude
}
