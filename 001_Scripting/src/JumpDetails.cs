using UnityEngine;

/// <summary>
/// Jump details.
/// </summary>
[System.Serializable]
public class JumpDetails
{
	///<summary>
	/// Total animation duration in seconds.
	///</summary>
	public float totalAnimationTime = 1.25f;
	///<summary>
	/// Normalized [0..1] time when to lift off.
	///</summary>
	public float airStartNormalized = .13f;
	///<summary>
	///Normalized [0..1] time when to land.
	///</summary>
	public float airEndNormalized = .57f;
	///<summary>
	///Normalized [0..1] length of the air time
	///</summary>
	public float airDurationNormalized;
	///<summary>
	///Normalized [0..1] target position
	///</summary>
	public IWorldSpacePosition targetPosition;
	///<summary>
	///Time of since the start of the animation in seconds when this JumpDetails was created
	///</summary>
	public float startTime = -1;
	///<summary>
	///Adjusts the scale of the target character
	///</summary>
	public IController scaleController = new ConstantController(1);
	///<summary>
	///The end air scale.
	///</summary>
	public float endAirScale = 1;
	///<summary>
	/// Hides the target at the end of its air time
	///</summary>
	public bool endAirHide;
	
	/// <summary>
	/// airDurationNormalized is worked out here from the field defaults, so changing
	/// airStartNormalized or airEndNormalized afterwards leaves it stale.
	/// </summary>
	public JumpDetails (IWorldSpacePosition targetPosition)
	{
		this.airDurationNormalized = airEndNormalized - airStartNormalized;
		this.targetPosition = targetPosition;
	}
	
	/// <summary>
	/// The cast chooses this one-argument constructor, since a bare null could fit more than one
	/// overload.
	/// </summary>
	public JumpDetails ():this((IWorldSpacePosition)null)
	{
	}
	
	public JumpDetails(IWorldSpacePosition targetPosition,float endAirScale,bool endAirHide):this(targetPosition)
	{
		this.endAirScale = endAirScale;
		this.endAirHide = endAirHide;
	}
	
	///<summary>
	///Current normalized animation time from 0 to 1.
	///</summary>
	public float normalizedTime;
	///<summary>
	///Are we in the air
	///</summary>
	public bool inAir;
	///<summary>
	///Current normalized [0..1] height percent.
	///</summary>
	public float heightPercent;
	///<summary>
	///Normalized [0..1] air time
	///</summary>
	public float airTimeNormalized;
	
	public bool tookOff;
	public bool landed;
	public GameObject source;
	/// <summary>
	/// Update the jump animation with current time.
	/// </summary>
	/// <param name="time">Time since start of the animation in s.</param>
	/// <returns>Returns true if the animation has finished, otherwise false.</returns>
	public bool Update(float time)
	{
		// A negative startTime marks a jump that has not started, so the first Update call sets
		// the start time.
		if(startTime < 0)
			startTime = time;
		
		// totalAnimationTime must be above zero, or the division gives infinity or NaN.
		normalizedTime = Mathf.Clamp01((time-startTime)/totalAnimationTime);
		
		if(normalizedTime >= airStartNormalized)
		{
			if(normalizedTime <= airEndNormalized)
			{
				// The tookOff and landed flags make each event fire at most once per jump, however
				// often Update is called.
				if(!tookOff)
				{
					tookOff = true;
					CustomEvents.FireJumpLiftOff(source, this);
				}
				airTimeNormalized = (normalizedTime - airStartNormalized)/airDurationNormalized;
				// The height follows half a sine wave: 0 at lift-off, 1 at mid air and 0 again at
				// landing.
				heightPercent = Mathf.Sin(airTimeNormalized*Mathf.PI);
				CustomEvents.FireJumpAirProgress(source, this);
			}
			else
			{
				// With a large time step the air phase can be skipped entirely, so landed can fire
				// while tookOff stays false.
				if(!landed)
				{
					landed = true;
					CustomEvents.FireJumpLand(source, this);
				}
				airTimeNormalized = 1;
				heightPercent = 0;
			}
		}
		else
		{
			airTimeNormalized = 0;
			heightPercent = 0;
		}
		
		// Callers can stop updating once this returns true, since the clamped time stays at 1 from
		// then on.
		return normalizedTime >= 1;
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="JumpDetails"/> is a targeted jumps.
	/// </summary>
	public bool IsTargetedJump
	{
		get{
			return targetPosition != null;
		}
	}
}
