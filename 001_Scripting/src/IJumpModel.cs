using UnityEngine;

/// <summary>
/// Arguments ending in 01 are expected in [0,1]. This interface does not specify results for values
/// outside that range.
/// </summary>
public interface IJumpModel {
	// Given a power between 0 and 1, returns the amount of time that
	// it takes to jump that far
	float GetJumpTime(float power01); 
	
	// Given a power between 0 and 1, returns the maximum height of the jump
	float GetJumpMaxHeight(float power01, float locaToWorldScale); 
	
	// Given a time[0,1], this method returns the y-position[-.5,.5] within a jump progression
	float GetHeightPercent(float airTime01); 
	
	// Time it takes to transition from ground to air state
	float UpTimeToAir { get; } 
	// Time it takes to transition from air to ground state
	float LandTimeToGround { get; }
	
	void TriggerJumpUp();
	void TriggerLanding();

}
