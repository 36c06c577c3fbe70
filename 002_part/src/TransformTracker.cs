/*
 * Keeps per-frame motion and rotation deltas for a transform, plus one-step flags for starting and
 * stopping. Because it is a struct, it must be held in a field and updated in place; updating a
 * copy leaves the stored state unchanged.
 */
using UnityEngine;

public struct TransformTracker {
	public Vector3 previousPosition;
	public Vector3 currentPosition;
	public Vector3 positionDifference;
	public float distance;
	public Vector3 velocity;
	public Vector3 acceleration;

	public Quaternion previousRotation;
	public Quaternion currentRotation;
	public Quaternion rotationDifference;
	public float angleDegrees;
	public Vector3 axis;

	public float timeDelta;

	bool isMoving;
	bool isRotating;

	bool wasMoving;
	bool wasRotating;

	public TransformTracker( Vector3 position, Quaternion rotation ) {
		previousPosition = position;
		currentPosition = position;
		positionDifference = Vector3.zero;
		distance = 0;

		previousRotation = rotation;
		currentRotation = rotation;
		angleDegrees = 0f;
		axis = Vector3.up;
		rotationDifference = Quaternion.identity;

		velocity = Vector3.zero;
		acceleration = Vector3.zero;

		isMoving = false;
		isRotating = false;
		wasMoving = false;
		wasRotating = false;

		timeDelta = 1f;
	}

	public void Update( Transform transform, float timeDelta, float movingThreshold = 0.00001f, float rotatingThreshold = 0.0001f ) {
		// The previous flags are saved first so the Started and Stopped properties compare this
		// call with the last one.
		wasMoving = isMoving;
		wasRotating = isRotating;

		previousPosition = currentPosition;
		currentPosition = transform.position;
		positionDifference = currentPosition - previousPosition;
		distance = positionDifference.magnitude;
		// Example: 0.1 units moved over 0.02 s gives velocity 5; acceleration is that divided by
		// timeDelta again, giving 250.
		velocity = positionDifference / timeDelta;
		acceleration = velocity / timeDelta;

		previousRotation = currentRotation;
		currentRotation = transform.rotation;
		// Rotation from the previous orientation to the current one; ToAngleAxis returns its angle
		// in degrees.
		rotationDifference = Quaternion.Inverse(previousRotation) * currentRotation;
		rotationDifference.ToAngleAxis( out angleDegrees, out axis );

		isMoving = distance > movingThreshold;
		isRotating = angleDegrees > rotatingThreshold;
	}

	bool IsMoving {
		get { return isMoving; }
	}

	bool IsRotating {
		get { return isRotating; }
	}

	bool WasMoving {
		get { return wasMoving; }
	}

	bool WasRotating {
		get { return wasRotating; }
	}

	/// <summary>
	/// True only for the single Update in which motion crosses the threshold from still to moving.
	/// </summary>
	public bool StartedMoving {
		get { return isMoving && !wasMoving;}
	}

	public bool StoppedMoving {
		get { return !isMoving && wasMoving;}
	}

	public bool StartedRotating {
		get { return isRotating && !wasRotating; }
	}

	public bool StoppedRotating {
		get { return !isRotating && wasRotating; }
	}
}
