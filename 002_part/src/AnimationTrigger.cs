/*
 * Sets the named Animator trigger whenever a trigger source calls ReceiveTrigger; the Animator
 * defaults to the one on this object, and its object can be activated first when inactive.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour, ITriggerReceiver
{
	public Animator animatorToTrigger;
	public string animTriggerName;
	
	public bool enableOnTrigger = false;
	public bool onlyTriggerWhenEnable = false;
	
	public bool triggerEnabled = true;

	// Use this for initialization
	void Start () 
	{
		if(animatorToTrigger == null)
			animatorToTrigger = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void ReceiveTrigger(ITriggerContext context)
	{
		if(triggerEnabled)
		{
			bool becameEnabled = false;
			if(enableOnTrigger && !animatorToTrigger.gameObject.activeSelf)
			{
				animatorToTrigger.gameObject.SetActive(true);
				becameEnabled = true;
			}
			
			// With onlyTriggerWhenEnable set, the trigger fires only on the call that activated
			// the object; calls on an already active object do nothing.
			if (!onlyTriggerWhenEnable || becameEnabled)
				animatorToTrigger.SetTrigger(animTriggerName);
		}
	}
}
