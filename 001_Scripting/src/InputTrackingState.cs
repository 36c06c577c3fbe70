/*
 * Which input device is tracked; NotTracked and None are aliases of NotTracking, value 0.
 */
using UnityEngine;

public enum InputTrackingState {
	NotTracking,
	Mouse,
	Keyboard,
	Touch,
	NotTracked = NotTracking,
	None = NotTracking
}
