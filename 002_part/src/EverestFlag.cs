/*
 * Turns a flag toward a wind zone and reacts to taps. Start takes the first child as the flag and
 * triggers its Show animation. Update eases the stored Euler angles toward the wind's local
 * rotation turned 180 degrees about Y. Tap plays the sound, pokes the animator and sends a
 * tracking event.
 */
using UnityEngine;

public class EverestFlag : MonoBehaviour, ITapable {

	public WindZone wind;
	public AudioSource audioSource;

	private GameObject flag;
	private Animator animator;

	public float windRotationSpeed = 1;

	Vector3 euler = Vector3.zero;
	Quaternion rotationOffset = Quaternion.Euler(0, 180, 0);

	// Use this for initialization
	void Start () {
		flag = transform.GetChild(0).gameObject;
		animator = flag.GetComponent<Animator>();

		if(audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}

		animator.SetTrigger("Show");
	}
	
	// Update is called once per frame
	void Update () {

		if(wind != null) {
			// The wind rotation is turned half a turn about Y before it is compared with the
			// flag's angles.
			Vector3 calcRotation = (wind.transform.localRotation * rotationOffset).eulerAngles;

			// Each frame covers a fraction of the remaining gap, so the flag slows as it closes
			// in; at 60 fps with windRotationSpeed 1 it moves about 1/60 of the gap.
			Vector3 delta = (calcRotation - euler) * windRotationSpeed * Time.deltaTime;
					
			euler += delta;
		
			flag.transform.localRotation = Quaternion.Euler (euler);
		}
	}

	public void Tap() {
		if(audioSource != null) {
			audioSource.Play();
		}

		if(animator != null) {
			animator.SetTrigger("Poke");
		}

		CustomEvents.FireTrackingEvent ("atom", "flag", "tap", 0);
	}
}
