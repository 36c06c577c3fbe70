/*
 * Ties a speaker animation and an area trigger to sound playback from SoundAreaHandler. Receiving
 * the trigger plays the sound. Playback start sets the Play animation trigger and disables the
 * area trigger. Playback end sets Stop and re-enables the area trigger, so the sound can be
 * triggered again.
 */
using UnityEngine;

public class LoudspeakerHandler : SoundAreaHandler,ITriggerReceiver {

	public Animator speakerAnimator;
	public ActionAreaTrigger areaTrigger;


	// Use this for initialization
	public override void Start () {
		base.Start ();
		if (speakerAnimator == null) {
			speakerAnimator = GetComponent<Animator>();
				}
		if(areaTrigger==null)
		{
			areaTrigger = GetComponent<ActionAreaTrigger>();
		}
		// The trigger starts disabled and is first enabled by AudioFinished.
		areaTrigger.enabled = false;
		areaTrigger.triggerTarget = gameObject;
	}
	protected override void AudioStarted ()
	{
		speakerAnimator.SetTrigger("Play");
		areaTrigger.enabled = false;
	}
	protected override void AudioFinished ()
	{
		speakerAnimator.SetTrigger("Stop");
		areaTrigger.enabled = true;
	}

	public void ReceiveTrigger (ITriggerContext context)
	{
		PlaySound ();
	}
}
