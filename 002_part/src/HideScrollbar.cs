/*
 * Shows a scrollbar's handle while it is being scrolled and hides it afterwards. The handle starts
 * fully transparent; each OnValueChanged call makes it opaque and pushes back a deadline, and
 * Update clears its alpha once unscaled time passes that deadline.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideScrollbar : MonoBehaviour
{
	private Scrollbar scrollbar;
	public Image scrollbarHandle;
	public float fadeoutDuration = 1f;
	private float fadeoutEndTime;
	private bool fadeoutPending;

	void Start()
	{
		this.scrollbar = this.GetComponent<Scrollbar>();

		Color oldColor = this.scrollbarHandle.color;
		oldColor.a = 0f;
		this.scrollbarHandle.color = oldColor;
	}

	void Update()
	{
		if (this.fadeoutPending && Time.unscaledTime >= this.fadeoutEndTime)
		{
			Color oldColor = this.scrollbarHandle.color;
			oldColor.a = 0f;
			this.scrollbarHandle.color = oldColor;

			this.fadeoutPending = false;
		}
	}

	public void OnValueChanged()
	{
		Color oldColor = this.scrollbarHandle.color;
		oldColor.a = 1;
		this.scrollbarHandle.color = oldColor;

		// Unscaled time keeps the hide delay running even when Time.timeScale is zero.
		this.fadeoutEndTime = Time.unscaledTime + this.fadeoutDuration;
		this.fadeoutPending = true;
	}
}
