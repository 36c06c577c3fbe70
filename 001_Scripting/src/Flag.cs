/*
 * Holds one boolean and records whether the latest Update changed it; setting Value goes through
 * Update, so calling it once per frame gives edge detection.
 */
using UnityEngine;
[System.Serializable]
public class Flag{
	
	private bool changedThisFrame;
	//can be used as edge detection.
	private bool value = true;
	
	public Flag(bool value = true) {
		this.value = value;
	}
	
	public bool Value{
		get{
			return value;
		}
		set{
			Update(value);
		}
	}
	
	public bool ChangedThisFrame{
		get{
			return changedThisFrame;
		}
	}
	
	public void Update(bool value)
	{
		if(this.value != value)
			changedThisFrame = true;
		else
			changedThisFrame = false;
		
		this.value = value;
	}
}
