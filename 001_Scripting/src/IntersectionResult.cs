/*
 * Carries the outcome of a hit test against navigation bounds: the contact point, surface normal,
 * an optional deflection vertex and edge index, and the bounds that were hit. Every constructor
 * marks a hit, so a miss is represented only by NoIntersection.
 */
using UnityEngine;

public struct IntersectionResult
{
    public bool hit;

    public Vector3 hitPoint;

    public Vector3 normal;

    public Vector3 deflectionVert;

    public int edge;

    public INavigationBounds bounds;

    /// <summary>
    /// The shorter constructors chain to the full one, filling deflectionVert with zero and edge
    /// with -1.
    /// </summary>
    public IntersectionResult(Vector3 hitPoint,
                              Vector3 normal,
                              INavigationBounds bounds)
        : this(hitPoint,
               normal,
               Vector3.zero,
               -1,
               bounds)
    {
        
    }
    public IntersectionResult(Vector3 hitPoint,
                              Vector3 normal,
                              Vector3 deflectionVert,
                              INavigationBounds bounds)
        : this(hitPoint,
               normal,
               deflectionVert,
               -1,
               bounds) 
    {
        
    }

    public IntersectionResult(Vector3 hitPoint,
                              Vector3 normal,
                              Vector3 deflectionVert,
                              int edge,
                              INavigationBounds bounds)
    {
        this.hit = true;
        this.hitPoint = hitPoint;
        this.normal = normal;
        this.bounds = bounds;
        this.edge = edge;
        this.deflectionVert = deflectionVert;
    }

    /// <summary>
    /// This is the default struct value, so hit is false, edge is 0 rather than -1, and bounds is
    /// null.
    /// </summary>
    public static readonly IntersectionResult NoIntersection = new IntersectionResult();

}
