using UnityEngine;

/// <summary>
/// Holds small math helpers used alongside Unity's Mathf.
/// </summary>
public static class MathHelper
{
    public const float Pi = Mathf.PI;
    /// <summary>
    /// Computed at compile time from Mathf.PI, so it is a true constant usable in other const
    /// expressions.
    /// </summary>
    public const float HalfPi = Mathf.PI * 0.5f;

    /// <summary>
    /// Easing equation function for a simple linear tweening, with no easing.
    /// </summary>
    /// <param name="from">starting value</param>
    /// <param name="to">target final value</param>
    /// <param name="step">between 0-1 where 1 is finished</param>
    /// <returns>calculated value</returns>
    public static float Lerp(double from, double to, double step)
    {
        // Inputs are doubles and the result is cast to float at the end, so precision is lost only
        // once; step is not clamped, so 1.5 from 0 to 10 gives 15 and -0.5 gives -5.
        return (float)((to - from) * step + from);
    }
}
