using UnityEngine;

	//
	//  The direction to apply to the easing (like ease in, or ease out)
	//
	public enum EasingDirection
	{
		/// <summary>
		/// Selects which end of the curve the easing shape applies to.
		/// </summary>
		In,
		Out,
		InOut
	}

