using UnityEngine;

/// <summary>
/// Controls the rotation of the day night sun.
/// </summary>
public class NightDayLightControl : MonoBehaviour 
{
	public float angle = 0;
	private Vector3 axis = Vector3.left;

	// True if we want day, false if we want night
	public bool day = true;

	public float speed = 2;
	
	// The angle when night time occurs
	public float nightTarget = 180;
	
	// The angle when day time occurs
	public float dayTarget = 0;

	// The tartget (dayTarget or nightTarget)
	public float currentTarget;

	void Update() 
	{
		currentTarget = day ? dayTarget : nightTarget;
		// The clamp below snaps angle onto the target, so exact equality is reached and the
		// updates stop. At speed 2, swinging from 0 to 180 degrees takes 90 seconds.
		if(angle != currentTarget) 
		{
			if(currentTarget > angle) 
			{
				angle += speed * Time.deltaTime;
				
			}
			else 
			{
				angle -= speed * Time.deltaTime;
			}

			
			if(dayTarget < nightTarget) 
			{
				angle = Mathf.Clamp(angle, dayTarget, nightTarget);

			} 
			else 
			{
				angle = Mathf.Clamp(angle, nightTarget, dayTarget);
			}

			transform.localRotation = Quaternion.AngleAxis(angle, axis);
		}
	}
}
