using UnityEngine;

/**
 * Represents a subset continuum of a larger continuum. For example, a subset controller may represent the range
 * [start=0.3, end=0.5] of a larger continuum.
 *
 * The Update method takes a float between 0 and 1 representing how far along the overal continum we are. So, at 0.4,
 * we would be halfway through this subset. If we told this controller to update according to a value of 0.46, we would
 * be exactly 80% through this subset. So, given Update(0.46), get Value == 0.8.
 * 
 * */
public interface ISubSetController : IController {
	/// <summary>
	/// Start maps to 0 and End maps to 1, so End must differ from Start. Example:
	/// (0.46-0.3)/(0.5-0.3) = 0.8.
	/// </summary>
	float Start { get; }
	float End { get; }
}
