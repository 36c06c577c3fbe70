/*
 * Draws an editor-only wire sphere of the given radius. A green line marks the up axis, which is
 * the direction from the world origin when usePositionForUp is set; a blue line points along
 * forward, lifted slightly.
 */
using UnityEngine;

public class GizmoSphere : MonoBehaviour
{
    public float radius = 10;
    public bool usePositionForUp = true;

    void OnDrawGizmos()
    {
        Vector3 axis = Vector3.up;
        if (usePositionForUp)
        {
            // An object at the origin normalizes to the zero vector, so the green line has no
            // length.
            axis = transform.position.normalized;
        }
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, radius);
        Gizmos.color = Color.green;        
        Gizmos.DrawLine(transform.position, transform.position +  axis * radius * 1.1f);        
        Gizmos.color = Color.blue;
        // With radius 10, the blue line ends 1 unit along the axis plus 11 along forward.
        Gizmos.DrawLine(transform.position, transform.position + axis * radius * 0.1f + transform.TransformVector(Vector3.forward).normalized * radius * 1.1f);
    }
}
