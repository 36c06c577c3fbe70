using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simple class that encapsulates the pc2 header and frame data
/// </summary>
public class PC2Data
{
    /// <summary>
    /// Name of the data, not included in the file, must be set externally
    /// </summary>
    public string name;

    public int fileVersion;

    /// <summary>
    /// Number of points per frame
    /// </summary>
    public int numPoints;

    /// <summary>
    /// Starting frame as specified in the pc2 file
    /// </summary>
    public float startFrame; // float is correct, though the number should always be an int

    /// <summary>
    /// Frame rate of the animation in the pc2 file
    /// </summary>
    public float sampleRate;

    /// <summary>
    /// Number of animation frames in the pc2 file
    /// </summary>
    public int numSamples;

    /// <summary>
    /// Parsed vertex arrays from the pc2 file, one per frame, that can be used
    /// to animate a mesh.
    /// </summary>
    public List<Vector3[]> samples = new List<Vector3[]>();
}
