using UnityEngine;

public class JumpTarget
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
	public float startTime = Time.time;
	///<summary>
	///The end air scale.
	///</summary>
	public float endAirScale = 1;
	///<summary>
	/// Hides the target at the end of its air time
	///</summary>
	public bool endAirHide;
	
	/// <summary>
	/// airDurationNormalized is computed once from the defaults and is not refreshed if the bounds
	/// change.
	/// </summary>
	public JumpTarget (IWorldSpacePosition targetPosition)
	{
		this.airDurationNormalized = airEndNormalized - airStartNormalized;
		this.targetPosition = targetPosition;
	}
	
	public JumpTarget(IWorldSpacePosition targetPosition,float endAirScale,bool endAirHide):this(targetPosition)
	{
		this.endAirScale = endAirScale;
		this.endAirHide = endAirHide;
	}
	
	///<summary>
	///Current normalized animation time from 0 to 1.
	///</summary>
	public float NormalizedTime{
		get{
			// Each read samples Time.time again, so values read in the same frame agree only
			// because Time.time stays fixed within a frame.
			return Mathf.Clamp01((Time.time - startTime)/totalAnimationTime);
		}
	}
	///<summary>
	///Are we in the air
	///</summary>
	public bool InAir{
		get{
			return NormalizedTime >= airStartNormalized && NormalizedTime <= airEndNormalized;
		}
	}
	///<summary>
	///Current normalized [0..1] height percent.
	///</summary>
	public float HeightPercent{
		get{
			float time = NormalizedTime;
			
			if(time >= airStartNormalized)
			{
				if(time <= airEndNormalized)
				{
					// Same half sine as JumpDetails: 0 at lift-off, 1 halfway through the air
					// time, 0 at landing.
					float airTimeNormalized = (time - airStartNormalized)/airDurationNormalized;
					return Mathf.Sin(airTimeNormalized*Mathf.PI);
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}
	}
	///<summary>
	///Normalized [0..1] air time
	///</summary>
	public float AirTimeNormalized{
		get{
			float time = NormalizedTime;
			if(time >= airStartNormalized)
			{
				if(time <= airEndNormalized)
				{
					return Mathf.Clamp01((time - airStartNormalized)/airDurationNormalized);
				}
				else
				{
					return 1;
				}
			}
			else
			{
				return 0;
			}
		}
	}
	
}
