using UnityEngine;

	//
	//  The type of easing applied
	//
	public enum EasingType
	{
		/// <summary>
		/// The shapes run from Step through Linear to higher polynomial powers.
		/// </summary>
		Step,
		Linear,
		Sine,
		Quadratic,
		Cubic,
		Quartic,
		Quintic,
		Circular,
		Back,
		Slerp,
		CubicInOut,
		CubicOut,
		Quad = Quadratic,
		Cubed = Cubic,
		Sinusoidal = Sine,
		sine = Sine,
		Cirtular = Circular
	}

