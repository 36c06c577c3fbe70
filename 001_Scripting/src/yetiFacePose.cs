/*
 * Facial poses for the yeti; Normal is an alias of Default, value 0.
 */
using UnityEngine;

public enum YetiFacePose {
	Default,
	Inhale,
	Blow,
	ZigZag,
	Yawn,
	EyesDown,
	Open_Eyes,
	Squint_Eyes,
	Blink,
	Worried,
	Closed,
	Normal = Default
}
