using UnityEngine;

public enum YetiFacePose {
	/// <summary>
	/// Default is zero, so an unset YetiFacePose field reads as Default.
	/// </summary>
	Default,
	Inhale,
	Blow,
	ZigZag,
	Yawn,
	EyesDown
}
