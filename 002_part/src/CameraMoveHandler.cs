/*
 * On CameraMoveStart, stores the move details, registers as camera goal updater and seeker,
 * records the start time, and starts the animation segment from the camera. Each SeekCameraGoal
 * call reads the move's progress, caps it by elapsed time over minTime when one is set, and
 * advances the segment. When the done callback or a progress of exactly 1 says the move is
 * finished, CompleteMove unregisters, clears the details and fires CameraMoveComplete. A
 * RequestCameraMoveFinish for the same details ends the move early.
 */
using UnityEngine;

public class CameraMoveHandler : MonoBehaviour, ICameraGoalUpdater, ICameraGoalSeeker
{
	CameraMoveDetails cameraMoveDetails;
	IInputStack inputStack;
	ICharacterUpdateContext context;
	
	float startTime;
	
	void Start () 
	{
		inputStack = GlobalInterfaces.Instance.InputStack;
		context = GlobalInterfaces.Instance.CharacterUpdateContext;
	}
	
	void OnEnable () 
	{ 
		CustomEvents.CameraMoveStart += CustomEvents_CameraMoveStart;
		CustomEvents.RequestCameraMoveFinish += CustomEvents_RequestCameraMoveFinish;
	}

	void OnDisable () 
	{ 
		CustomEvents.CameraMoveStart -= CustomEvents_CameraMoveStart;	
		CustomEvents.RequestCameraMoveFinish -= CustomEvents_RequestCameraMoveFinish;
	}

	void CustomEvents_CameraMoveStart (CameraMoveDetails details)  
	{
		cameraMoveDetails = details;
		inputStack.StartHandling((ICameraGoalUpdater)this);
		inputStack.StartHandling((ICameraGoalSeeker)this);
		
		Debug.Log ("CameraMoveHandler taking over");
		
		startTime = Time.time;
		
		cameraMoveDetails.animationSegment.Start(context.CameraObject.transform);
	}
	
	void CustomEvents_RequestCameraMoveFinish (CameraMoveDetails details)  
	{
		if (details == cameraMoveDetails) {
			CompleteMove();
		}
	}
	
	public Transform UpdateCameraGoal (ICharacterUpdateContext context) 
	{
		// The details are null after CompleteMove or before any move starts, so no goal is offered
		// then.
		if (cameraMoveDetails == null) { return null; }
		return context.CameraOffsetTransform;
	}
	
	void CompleteMove ()
	{		
		inputStack.StopHandling((ICameraGoalUpdater)this);
		inputStack.StopHandling((ICameraGoalSeeker)this);
	
		// The field is cleared before the event fires, so a move started from inside a completion
		// handler is not wiped out afterwards.
		var saveCameraMoveDetails = cameraMoveDetails;
		cameraMoveDetails = null;
		
		CustomEvents.FireCameraMoveComplete(saveCameraMoveDetails);
	}
	
	// Return true to indicate completion
	public bool SeekCameraGoal (ICharacterUpdateContext context, Transform goal, Transform camera)
	{						
		var normalizedProgress = cameraMoveDetails.progress.Invoke();
		
		// possibly override progress to always finish after minTime
		if (cameraMoveDetails.minTime != float.MaxValue) {
			var elapsed = Time.time - startTime;
			var timeUpdate = elapsed / cameraMoveDetails.minTime;
			normalizedProgress = Mathf.Min(timeUpdate, normalizedProgress);
		}
		
		// update the supplied transform
		cameraMoveDetails.animationSegment.Update(normalizedProgress, camera);
		
		// Some animations have an additional "done" method, in the case of whacky curves (not linearly approaching 1)
		bool finished = false;
		if (cameraMoveDetails.done != null) {
			finished = cameraMoveDetails.done();
		} else {
			// Exact equality, so without a done callback the progress must reach exactly 1.
			finished = normalizedProgress == 1;
		}
	
		if (finished) {
			CompleteMove();
			return true;
		}
		return false;
	}
}
