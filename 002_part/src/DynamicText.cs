/*
 * Cycles a Text through loadingMsgs, one message per loadingMsgDuration seconds. If the array is
 * empty, four built-in messages are used instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicText : MonoBehaviour {

	public Text loadingText;
	public string[] loadingMsgs;
	private int currentLoadingMsg;

	private float loadingMsgNextUpdateTime = 0;
	public float loadingMsgDuration = 0.5f;

	void Start () {
		if (loadingText == null) {
			loadingText = GetComponentInChildren<Text> ();
		}

		if (loadingMsgs.Length <= 0) {
			loadingMsgs = new string[] {"Loading", "Loading.", "Loading..", "Loading..."};
		}

		UpdateLoadingMsg ();
	}

	/// <summary>
	/// Shows the current message, advances the index with wraparound (3 becomes 0 with four
	/// messages) and schedules the next change.
	/// </summary>
	void UpdateLoadingMsg () {
		loadingText.text = loadingMsgs [currentLoadingMsg];

		currentLoadingMsg = (currentLoadingMsg + 1) % loadingMsgs.Length;
		loadingMsgNextUpdateTime = Time.time + loadingMsgDuration;
	}

	void Update () {
		if (Time.time >= loadingMsgNextUpdateTime) {
			UpdateLoadingMsg ();
		}
	}
}
