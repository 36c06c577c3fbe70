using UnityEngine;

/// <summary>
/// Navigation bounds that are a circle on the XZ plane, centred on NavSpacePosition with radius
/// NavBoundingSphereRadius.
/// </summary>
public interface ICircleNavigationBounds : INavigationBounds {
    bool InSphere(Vector3 pos, float sphereRadius);
    Vector3 ProjectOnToSphere(Vector3 pos, float sphereRadius);
}
