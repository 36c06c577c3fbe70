/*
 * Turns the object named "Compass Leader" about z with the minus and plus keys and shows its angle
 * in the text named "Angle Text". It also rotates this object's local z to follow primary's local
 * z heading through the smoothing value.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompassFollower : MonoBehaviour 
{
	public GameObject primary;
	public CircularSmoothApproachedValueWithDampen heading;
	
	public float rotationSpeed = 90f;
	
	private Text angleText;
	
	private Transform leader;
	
	private void Start()
	{
		heading.currentValue = primary.transform.localEulerAngles.z;
		angleText = GameObject.Find("Angle Text").GetComponent<Text>();
		leader = GameObject.Find("Compass Leader").transform;
	}
	
	private void Update()
	{
		// For example, 90 degrees per second at 60 frames per second turns the leader 1.5 degrees
		// per frame.
		float rotamount = rotationSpeed * Time.deltaTime;
		//Handle input
		if(Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus))
		{
			Vector3 newAngles = leader.localEulerAngles;
			newAngles.z -= rotamount;
			leader.localEulerAngles = newAngles;
		}
		else if(Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus))
		{
			Vector3 newAngles = leader.localEulerAngles;
			newAngles.z += rotamount;
			leader.localEulerAngles = newAngles;
		}
		
		angleText.text = "Current angle: " + leader.localEulerAngles.z;
		
		// Primary's current angle is the target for the smoother, which is seeded in Start so it
		// does not begin at an unrelated value.
		heading.Update(primary.transform.localEulerAngles.z, Time.deltaTime);
		transform.localRotation = Quaternion.Euler(0, 0, heading.currentValue); //local rotation is required for this script to work
	}
}
