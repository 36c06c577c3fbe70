/*
 * Maps a progress value, normally from 0 to 1, to an eased float; the formulas run in double and
 * are cast at the end. Ease picks a direction, EaseIn, EaseOut and EaseInOut pick a shape by type,
 * and the nested classes hold the formulas. In each nested class, EaseOut mirrors EaseIn as 1 -
 * EaseIn(1 - s), and EaseInOut runs EaseIn on the first half and the mirror on the second, both at
 * half height.
 */
using System;

/// <summary>
/// Eases a linear step from 0 to 1 by the shape of an EasingType. Every shape maps 0 to 0 and 1
/// to 1; Back overshoots in between.
/// </summary>
public static class Easing
{
	/// <summary>
	/// Any direction other than In and Out, including a value outside the enum, falls through to
	/// ease in and out.
	/// </summary>
	public static float Ease(double linearStep, EasingDirection direction, EasingType type)
	{
		switch (direction)
		{
			case EasingDirection.In:	return EaseIn(linearStep, type);
			case EasingDirection.Out:	return EaseOut(linearStep, type);
		}
		return EaseInOut(linearStep, type);
	}

	public static float EaseIn(double linearStep, EasingType type)
	{
		switch (type)
		{
			// Step jumps at the midpoint: 0.49 gives 0 and 0.5 gives 1, the same in all three
			// directions.
			case EasingType.Step:		return linearStep < 0.5 ? 0 : 1;
			case EasingType.Linear:		return (float)linearStep;
			case EasingType.Sine:		return Sine.EaseIn(linearStep);
			case EasingType.Quadratic:	return Power.EaseIn(linearStep, 2);
			case EasingType.Cubic:		return Power.EaseIn(linearStep, 3);
			case EasingType.Quartic:	return Power.EaseIn(linearStep, 4);
			case EasingType.Quintic:	return Power.EaseIn(linearStep, 5);
			case EasingType.Circular:	return Circular.EaseIn(linearStep);
			case EasingType.Back:		return Back.EaseIn(linearStep);
			case EasingType.Slerp:		return Slerp.EaseIn(linearStep);
			// These two types ignore the direction asked for: CubicInOut is always the cubic
			// in-out and CubicOut always the cubic out.
			case EasingType.CubicInOut:	return Power.EaseInOut(linearStep, 3);
			case EasingType.CubicOut:	return Power.EaseOut(linearStep, 3);
		}
		// A type with no case here throws rather than falling back to a default shape.
		throw new NotImplementedException();
	}

	public static float EaseOut(double linearStep, EasingType type)
	{
		switch (type)
		{
			case EasingType.Step:		return linearStep < 0.5 ? 0 : 1;
			case EasingType.Linear:		return (float)linearStep;
			case EasingType.Sine:		return Sine.EaseOut(linearStep);
			case EasingType.Quadratic:	return Power.EaseOut(linearStep, 2);
			case EasingType.Cubic:		return Power.EaseOut(linearStep, 3);
			case EasingType.Quartic:	return Power.EaseOut(linearStep, 4);
			case EasingType.Quintic:	return Power.EaseOut(linearStep, 5);
			case EasingType.Circular:	return Circular.EaseOut(linearStep);
			case EasingType.Back:		return Back.EaseOut(linearStep);
			case EasingType.Slerp:		return Slerp.EaseOut(linearStep);
			case EasingType.CubicInOut:	return Power.EaseInOut(linearStep, 3);
			case EasingType.CubicOut:	return Power.EaseOut(linearStep, 3);
		}
		throw new NotImplementedException();
	}

	/// <summary>
	/// Sine ease in and out, the shape used when none is named.
	/// </summary>
	public static float EaseInOut(double linearStep)
	{
		return Sine.EaseInOut(linearStep);
	}

	public static float EaseInOut(double linearStep, EasingType type)
	{
		switch (type)
		{
			case EasingType.Step:		return linearStep < 0.5 ? 0 : 1;
			case EasingType.Linear:		return (float)linearStep;
			case EasingType.Sine:		return Sine.EaseInOut(linearStep);
			case EasingType.Quadratic:	return Power.EaseInOut(linearStep, 2);
			case EasingType.Cubic:		return Power.EaseInOut(linearStep, 3);
			case EasingType.Quartic:	return Power.EaseInOut(linearStep, 4);
			case EasingType.Quintic:	return Power.EaseInOut(linearStep, 5);
			case EasingType.Circular:	return Circular.EaseInOut(linearStep);
			case EasingType.Back:		return Back.EaseInOut(linearStep);
			case EasingType.Slerp:		return Slerp.EaseInOut(linearStep);
			case EasingType.CubicInOut:	return Power.EaseInOut(linearStep, 3);
			case EasingType.CubicOut:	return Power.EaseOut(linearStep, 3);
		}
		throw new NotImplementedException();
	}

	static class Sine
	{
		public static float EaseIn(double s)
		{
			// At s = 0.5 this gives 1 - cos(π/4) ≈ 0.293, below the linear 0.5 because the curve
			// starts slowly.
			return (float)(1 - Math.Cos(s * Math.PI / 2));
		}
		public static float EaseOut(double s)
		{
			return (float)Math.Sin(s * Math.PI / 2);
		}
		public static float EaseInOut(double s)
		{
			return (float)((1 - Math.Cos(s * Math.PI)) / 2);
		}
	}

	static class Power
	{
		public static float EaseIn(double s, int power)
		{
			return (float)Math.Pow(s, power);
		}
		public static float EaseOut(double s, int power)
		{
			return (float)(1 - Math.Pow(1 - s, power));
		}
		public static float EaseInOut(double s, int power)
		{
			// Doubling s splits the range at 0.5: cubic at s = 0.25 gives 0.5³ / 2 = 0.0625, and
			// at s = 0.75 gives 1 - 0.5³ / 2 = 0.9375.
			s *= 2;
			if (s < 1) return (float)(Math.Pow(s, power) / 2);
			return (float)(1 - Math.Pow(2 - s, power) / 2);
		}
	}

	static class Circular
	{
		public static float EaseIn(double s)
		{
			// Outside -1 to 1, 1 - s * s is negative and Math.Sqrt returns NaN, so these shapes
			// need s within 0 to 1.
			return (float)(1 - Math.Sqrt(1 - s * s));
		}
		public static float EaseOut(double s)
		{
			return (float)Math.Sqrt(1 - (1 - s) * (1 - s));
		}
		public static float EaseInOut(double s)
		{
			s *= 2;
			if (s < 1) return (float)((1 - Math.Sqrt(1 - s * s)) / 2);
			return (float)((1 + Math.Sqrt(1 - (2 - s) * (2 - s))) / 2);
		}
	}

	// Backs off below 0 before it starts (ease in), or overshoots past 1 before it settles (ease out).
	static class Back
	{
		const double Overshoot = 1.70158;
		public static float EaseIn(double s)
		{
			// At s = 0.5 this is 0.25 × (0.5 - 0.5 × 1.70158) ≈ -0.088, the dip below zero; at s =
			// 1 the Overshoot term vanishes and the result is 1.
			return (float)(s * s * (s + Overshoot * (s - 1)));
		}
		public static float EaseOut(double s)
		{
			return 1 - EaseIn(1 - s);
		}
		public static float EaseInOut(double s)
		{
			s *= 2;
			if (s < 1) return EaseIn(s) / 2;
			return 1 - EaseIn(2 - s) / 2;
		}
	}

	// The smooth Hermite step of Mathf.SmoothStep; ease in and out take its first and second half.
	static class Slerp
	{
		public static float EaseIn(double s)
		{
			// Halving s keeps to the first half of the smooth step, scaled back up: s = 1 gives 2
			// × 0.5 = 1, and s = 0.5 gives 2 × 0.15625 = 0.3125.
			return 2 * EaseInOut(s / 2);
		}
		public static float EaseOut(double s)
		{
			// (s + 1) / 2 takes the second half: s = 0 gives 2 × 0.5 - 1 = 0, and s = 0.5 gives 2
			// × 0.84375 - 1 = 0.6875.
			return 2 * EaseInOut((s + 1) / 2) - 1;
		}
		public static float EaseInOut(double s)
		{
			return (float)(s * s * (3 - 2 * s));
		}
	}
}
