/*
 * Plays the source when the target comes within triggerDistance. While the target stays inside, it
 * replays roughly every minRepeatTime seconds. The target counts as leaving only beyond the larger
 * leaveDistance, so hovering near one edge does not toggle the state.
 */
using UnityEngine;

public class SoundByDistance : MonoBehaviour 
{
	public Transform target;
	public AudioSource audioSource;
	public float triggerDistance = 100f;
	public float leaveDistance = 150f;
	public float minRepeatTime = 5f;
	public float randomRepeatRange = 1f;

	public bool inTriggerRadius;
	public float lastTriggerTime;
	public float nextTriggerSpacing = 5f;

	void Start()
	{
		if (audioSource == null) 
		{
			audioSource = GetComponent<AudioSource>();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		float distance = Vector3.Distance(transform.position, target.transform.position);

		bool initiateTrigger = false;
		if(inTriggerRadius)
		{
			if(distance > leaveDistance)
			{
				inTriggerRadius = false;
			}
		}
		else
		{
			if(distance < triggerDistance)
			{
				inTriggerRadius = true;
				initiateTrigger = true;
			}
		}

		float waitDiff = Time.time - lastTriggerTime;

		// The timer resets even when the source is still playing and is not restarted.
		if(initiateTrigger || (inTriggerRadius && waitDiff > nextTriggerSpacing))
		{
			// player has entered trigger radius
			if (!audioSource.isPlaying) {
				audioSource.Play();
			}

			this.lastTriggerTime = Time.time;
			// With minRepeatTime 5 and randomRepeatRange 1, the next spacing falls between 4 and 6
			// seconds.
			this.nextTriggerSpacing = minRepeatTime + UnityEngine.Random.Range(-randomRepeatRange, randomRepeatRange);
		}
	}
}
