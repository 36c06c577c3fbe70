/*
 * Raises and lowers this object's local Y and blends its renderer's shared material between water
 * and ice settings when a water valve event arrives. Valve on runs one of two rise paths, chosen
 * by isIce: the full path reapplies the water look, rises to inY over length, blends to ice over
 * iceOverTime, then starts a slow fall to outY over lowerTime. The other path only rises and then
 * restarts the slow fall. Valve off blends back to water and then falls to outY over length. The
 * slow fall opens gateHandler once the plane passes openDoorY.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IcePlane : MonoBehaviour
{

	/// <summary>
	/// Raised local height; rises end here. outY is the lowered height where every fall ends.
	/// </summary>
	public float inY;
	public float outY;

    public float openDoorY;

	/// <summary>
	/// Seconds for each valve-driven rise and for the valve-off fall; the slow fall uses lowerTime
	/// instead.
	/// </summary>
	public float length;
	public EasingType easeOn = EasingType.Quartic;
	public EasingType easeOff = EasingType.Quartic;
	public EasingDirection easeDirOn = EasingDirection.Out;
	public EasingDirection easeDirOff;

	public float waterReflection = 1.0f;
	public float iceReflection = 0.185f;
	public float waterNormalAmount1 = 0.05f;
	public float waterNormalAmount2;
	public float iceNormalAmount1 = 0.5f;
	public float iceNormalAmount2 = 0.15f;
	/// <summary>
	/// Seconds for the shader blend in either direction, water to ice or back.
	/// </summary>
	public float iceOverTime = 1.0f;
	public Renderer meshRenderer;
 
	/// <summary>
	/// Chooses the rise path on the next valve-on event; it stays true from the end of the freezing
	/// blend until the slow fall's loop ends.
	/// </summary>
	public bool isIce;
	/// <summary>
	/// Loop condition of IceSlowFall; both rise paths and the valve-off fall clear it when they
	/// start.
	/// </summary>
	public bool slowFalling;

	public float lowerTime = 30.0f;

	public GateHandler gateHandler;

	// Use this for initialization
	void Start () {
		if (meshRenderer == null) {
			meshRenderer = GetComponent<Renderer>();
		}
        // Keeps the gate height inside the travel range so the slow fall can reach it; with outY 0
        // and inY 5, an openDoorY of 7 becomes 5.
        openDoorY = Mathf.Clamp(openDoorY, outY, inY);
	}

	void OnEnable()
	{
		// Each valve change stops running coroutines before starting a new one, so only one
		// rise or fall writes the position at a time.
		CustomEvents.WaterValveStateChange += CustomEvents_WaterValveStateChange;
	}
	
	void OnDisable()
	{
		CustomEvents.WaterValveStateChange -= CustomEvents_WaterValveStateChange;	
	}
	
	IEnumerator IceRiseCoroutine(bool valveOn, float timeLength)
	{
		slowFalling = false;
		isIce = false;
		// Starting from the current height lets a rise that interrupts a fall carry on from where
		// the plane is, with no jump in position.
		float startY = transform.localPosition.y;
		float endY = inY;
		EasingType easeType = easeOn;
		EasingDirection easeDir = easeDirOn;
		// Puts the material back to the water look before rising, so the freezing blend below
		// always starts from water values.
		meshRenderer.sharedMaterial.SetFloat("_normalAmount1", waterNormalAmount1);
		meshRenderer.sharedMaterial.SetFloat("_normalAmount2", waterNormalAmount2);
		meshRenderer.sharedMaterial.SetFloat("_reflectionAmount", waterReflection);

		float startTime = Time.time;
		while (true) {
			// Normalised progress clamped to 0..1; with timeLength 2, one second in gives p 0.5,
			// and the eased value sets the height.
			float p = Mathf.Clamp01((Time.time - startTime) / timeLength);
			float pEased = Easing.Ease(p, easeDir, easeType);
			float y = Mathf.Lerp(startY, endY, pEased);
			transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
			// The exact comparison holds because Clamp01 returns exactly 1 once the elapsed time
			// reaches timeLength.
			if (p == 1) {
				break;
			} else {
				yield return null;
			}
		}

		startTime = Time.time;
		while (true) {
			float p = Mathf.Clamp01((Time.time - startTime) / iceOverTime);
			if (meshRenderer != null)
			{
				// Quartic ease-in keeps the surface looking like water for most of the blend, then
				// changes quickly near the end.
				float pEasedShader = Easing.Ease(p, EasingDirection.In, EasingType.Quartic);
				meshRenderer.sharedMaterial.SetFloat("_normalAmount1", Mathf.Lerp(waterNormalAmount1, iceNormalAmount1, pEasedShader));
				meshRenderer.sharedMaterial.SetFloat("_normalAmount2", Mathf.Lerp(waterNormalAmount2, iceNormalAmount2, pEasedShader));
				meshRenderer.sharedMaterial.SetFloat("_reflectionAmount", Mathf.Lerp(waterReflection, iceReflection, pEasedShader));
			}
			if (p == 1) {
				break;
			} else {
				yield return null;
			}
		}

		// Set after the shader blend, so a valve event that stops the blend blends again.
		isIce = true;
		// Chains the slow descent onto the frozen plane; it starts from inY, or from wherever the
		// rise ended.
		StartCoroutine(IceSlowFall(lowerTime));
	}

	IEnumerator IceSlowFall(float timeLength)
	{
		slowFalling = true;
		isIce = true;
		float startY = transform.localPosition.y;
		float endY = outY;
		EasingType easeType = easeOff;
		EasingDirection easeDir = easeDirOff;
		
		float startTime = Time.time;
        bool doorClosed = true;
        while (slowFalling) {
			float p = Mathf.Clamp01((Time.time - startTime) / timeLength);
			float pEased = Easing.Ease(p, easeDir, easeType);
			// Height here follows p linearly, so the slow fall moves at a constant rate from
			// startY to outY over lowerTime.
			float y = Mathf.Lerp(startY, endY, p);
			transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
            // doorClosed is local to this coroutine, so the gate opens once per slow fall, on the
            // first frame the height is at or below openDoorY.
            if (y <= openDoorY && doorClosed)
            {
                gateHandler.Open();
                doorClosed = false;
            }
            if (p == 1) {
				break;
			} else {
				yield return null;
			}
		}
		isIce = false;
	}

	/// <summary>
	/// Used when the plane is still frozen: it keeps the ice material, rises again, and then
	/// restarts the slow fall with the full lowerTime from the new height.
	/// </summary>
	IEnumerator IceRiseAlreadyIceCoroutine(bool valveOn, float timeLength)
	{
		slowFalling = false;
		isIce = true;
		float startY = transform.localPosition.y;
		float endY = inY;
		EasingType easeType = easeOn;
		EasingDirection easeDir = easeDirOn;
		
		float startTime = Time.time;
		while (true) {
			float p = Mathf.Clamp01((Time.time - startTime) / timeLength);
			float pEased = Easing.Ease(p, easeDir, easeType);
			float y = Mathf.Lerp(startY, endY, pEased);
			transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
			if (p == 1) {
				break;
			} else {
				yield return null;
			}
		}
		StartCoroutine(IceSlowFall(lowerTime));
	}

	IEnumerator IceFallCoroutine(bool valveOn, float timeLength)
	{
		// Clearing isIce at once means a valve-on event during the thaw takes the full rise path,
		// which reapplies the water look.
		slowFalling = false;
		isIce = false;
		float startY = transform.localPosition.y;
		float endY = outY;
		EasingType easeType = easeOff;
		EasingDirection easeDir = easeDirOff;

		float startTime = Time.time;
		while (true) {
			float p = Mathf.Clamp01((Time.time - startTime) / iceOverTime);
			if (meshRenderer != null)
			{
				// Quartic ease-out makes most of the thaw happen early in iceOverTime.
				float pEasedShader = Easing.Ease(p, EasingDirection.Out, EasingType.Quartic);
				meshRenderer.sharedMaterial.SetFloat("_normalAmount1", Mathf.Lerp(iceNormalAmount1, waterNormalAmount1, pEasedShader));
				meshRenderer.sharedMaterial.SetFloat("_normalAmount2", Mathf.Lerp(iceNormalAmount2, waterNormalAmount2, pEasedShader));
				meshRenderer.sharedMaterial.SetFloat("_reflectionAmount", Mathf.Lerp(iceReflection, waterReflection, pEasedShader));
			}
			if (p == 1) {
				break;
			} else {
				yield return null;
			}
		}

		// The fall begins only after the thaw; startY was read before the blend, and the blend
		// does not change the height.
		startTime = Time.time;
		while (true) {
			float p = Mathf.Clamp01((Time.time - startTime) / timeLength);
			float pEased = Easing.Ease(p, easeDir, easeType);
			float y = Mathf.Lerp(startY, endY, pEased);
			transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
			if (p == 1) {
				break;
			} else {
				yield return null;
			}
		}
	}

	void CustomEvents_WaterValveStateChange(bool valveState)
	{
		// Stopping every coroutine first, including a chained slow fall, leaves only the newly
		// started movement writing the position.
		StopAllCoroutines();
		if (valveState) {
			if (isIce) {
				StartCoroutine(IceRiseAlreadyIceCoroutine(valveState, length));
			} else {
				StartCoroutine(IceRiseCoroutine(valveState, length));
			}
		} else {
			StartCoroutine(IceFallCoroutine(valveState, length));
		}
	}
}
