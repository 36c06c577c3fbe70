using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Returns the same value for every time, so it can fill a slot that needs an IController but no
/// change over time.
/// </summary>
public class ConstantController:IController
{
	private float value;
	public ConstantController(float value)
	{
		this.value = value;
	}
	
	public float GetValue (float time)
	{
		return value;
	}
}

public class LerpController:IController
{
	private float from;
	private float to;
	public LerpController(float from, float to)
	{
		this.from = from;
		this.to = to;
	}
	
	public float GetValue (float time)
	{
		// Mathf.Lerp clamps time to 0..1, so values before or after that range hold at from or to.
		return Mathf.Lerp(from, to, time);
	}
}

public class EaseInController:IController
{
	private float from;
	private float to;
	private EasingType type;
	public EaseInController(float from, float to, EasingType type)
	{
		this.from = from;
		this.to = to;
		this.type = type;
	}
	
	public float GetValue (float time)
	{
		// The eased time goes through Mathf.Lerp, which clamps it to 0..1, so an easing curve that
		// overshoots is cut off at from and to.
		float easedTime = Easing.EaseIn(time, type);
		return Mathf.Lerp(from, to, easedTime);
	}
}

public class EaseOutController:IController
{
	private float from;
	private float to;
	private EasingType type;
	public EaseOutController(float from, float to, EasingType type)
	{
		this.from = from;
		this.to = to;
		this.type = type;
	}
	
	public float GetValue (float time)
	{
		float easedTime = Easing.EaseOut(time, type);
		return Mathf.Lerp(from, to, easedTime);
	}

}

public class EaseInOutController:IController
{
	private float from;
	private float to;
	private EasingType type;
	public EaseInOutController(float from, float to, EasingType type)
	{
		this.from = from;
		this.to = to;
		this.type = type;
	}
	
	public float GetValue (float time)
	{
		float easedTime = Easing.EaseInOut(time, type);
		return Mathf.Lerp(from, to, easedTime);
	}
}

/// <summary>
/// Maps the global range start..end onto 0..1 of the wrapped controller, e.g. start 2, end 4 and
/// time 3 give 0.5.
/// </summary>
public class WrapperSubSetController:ISubSetController, IController
{
	private IController controller;
	
	public WrapperSubSetController(IController controller, float start, float end)
	{
		this.controller = controller;
		this.start = start;
		this.end = end;
		// start equal to end gives a length of zero, and the division in GetValue then yields
		// infinity or NaN.
		this.length = end - start;
	}
	
	private float start = 0;
	private float end = 1;
	private float length = 1;
	
	public float Start{
		get{
			return start;
		}
	}
	
	public float End{
		get{
			return end;
		}
	}
	
	public float GetValue (float time)
	{
		float subSetTime = (time-start)/length;
		return controller.GetValue(subSetTime);
	}
}

public class TimeLineController:IController
{
	public TimeLineController()
	{
	}

	/// <summary>
	/// The order of the given sub controllers does not matter, since GetValue scans all of them for
	/// the nearest neighbours.
	/// </summary>
	public TimeLineController(IEnumerable<ISubSetController> subsetControllers)
	{
		foreach(ISubSetController controller in subsetControllers)
			controllers.Add(controller);
	}
	
	protected IList<ISubSetController> controllers = new List<ISubSetController>();
	
	/// <summary>
	/// Gets the value.
	/// 
	/// Check if time is in any sub item and get value from it. If no subitem contains the passed time value, a linear interpolation between the closest controllers is performed.
	/// </summary>
	/// <returns>The value.</returns>
	/// <param name="time">Time.</param>
	public float GetValue (float time)
	{
		//lower bound of this interpolation
		ISubSetController controllerA = null;
		//upper bound of this interpolation
		ISubSetController controllerB = null;
		
		// A time that lies in several overlapping intervals takes the first one in list order.
		for(int i=0;i<controllers.Count;i++)
		{
			ISubSetController current = controllers[i];
			
			if(current.Start > time)
			{//The current follows the wanted time value
				if(controllerB != null)
				{//There is already an upper bound so seek the closest
					if(current.Start < controllerB.Start)
						controllerB = current;
				}
				else
				{//No upper bound yet
					controllerB = current;
				}
			}
			else if(current.End >= time)
			{//The current intervall contains the wanted time value
				return current.GetValue(time);
			}
			else
			{//The current ends before the wanted time value, seek the closest lower bound
				// Keeps the interval that ends latest before time, the nearest lower neighbour.
				if(controllerA == null || current.End > controllerA.End)
					controllerA = current;
			}
		}
		
		if(controllerA != null && controllerB != null)
		{
			float gapDuration = controllerB.Start - controllerA.End;
			// Fraction of the gap already passed, e.g. A ends at 2, B starts at 4, time 3 gives
			// 0.5.
			float gapTime = (time - controllerA.End) / gapDuration;
			return Mathf.Lerp(controllerA.GetValue(controllerA.End), controllerB.GetValue(controllerB.Start), gapTime);
		}
		else if(controllerA != null)
			return controllerA.GetValue(controllerA.End);
		else if(controllerB != null)
			return controllerB.GetValue(controllerB.Start);
		
		// Reached only when there are no sub controllers at all.
		return 0;
	}
}
