/*
 * Fires an animator trigger after a random delay between minRepeatTime and maxRepeatTime, then
 * waits until the triggered state and any transition finish. It then schedules the next firing,
 * repeating for as long as the object runs coroutines.
 */
using UnityEngine;
using System.Collections;

public class RandomAnimation : MonoBehaviour
{
	public Animator animatorToTrigger;
	public string triggerName;
	int triggerHash;
	public bool fireOnStart = false;
	public float minRepeatTime = 1;
	public float maxRepeatTime = 5;
	
	// Use this for initialization
	void Start () {
		if(animatorToTrigger == null)
			animatorToTrigger = GetComponent<Animator>();

        // The wait loop compares this hash with the current state's full path, so it only matches
        // when the state has the trigger's name and sits in Base Layer.
        triggerHash = Animator.StringToHash("Base Layer." + triggerName);
		
		if(fireOnStart) {
			StartCoroutine(WaitAndTrigger(0));
		} else {
			float time = Random.Range(minRepeatTime, maxRepeatTime);
			StartCoroutine (WaitAndTrigger (time));
		}
	}
	
	IEnumerator WaitAndTrigger(float secondsToWait)
	{
		yield return new WaitForSeconds(secondsToWait);


		if (string.IsNullOrEmpty (triggerName)) {
			Debug.LogWarning ("Empty trigger name on: " + this.gameObject.name);
		} else {
			animatorToTrigger.SetTrigger (triggerName);
		}

		// wait a frame to allow animator to enter transition.
		yield return null;
		
		// Wait as long as the animator is playing our animation
		while(animatorToTrigger.GetCurrentAnimatorStateInfo(0).fullPathHash == triggerHash || animatorToTrigger.IsInTransition(0))
			yield return null;
		
		float time = Random.Range(minRepeatTime, maxRepeatTime);
		StartCoroutine (WaitAndTrigger (time));
		
	}
}
