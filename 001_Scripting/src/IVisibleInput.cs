using UnityEngine;

public interface IVisibleInput {
    // Visibility
    bool Enabled { get; set; } // true if Enabled and Visible
    /// <summary>
    /// IVector2Input derives UserStartedInteractingThisFrame and UserStoppedInteractingThisFrame
    /// from this flag together with Enabled.
    /// </summary>
    bool EnabledChangedThisFrame { get; }
    bool Show { get; set; }
}
