/*
 * Keeps a wind direction that drifts by random amounts at random intervals and moves with the
 * player. Once currentAngle is within 0.1 of targetAngle, a wait between the min and max change
 * times is drawn. When that wait passes, a new target up to 50 degrees either way is chosen.
 */
using UnityEngine;

public class GlobeWindManager : MonoBehaviour {
	
			private float currentAngle=0.0f;
			private float targetAngle=0.0f;
			public float speed=.1f;
			public float minWindChangeTime=5;
			public float maxWindChangeTime=20;
			private float nextWindChangeTime;
			public float debugAngleAboutUp;
			private WindZone windZone;
			private Transform player;

			void Start() {
				player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
				windZone = GetComponent<WindZone>();
			}
	
			void Update () {
				if (Mathf.Abs (targetAngle - currentAngle) < .1f) {
						if (nextWindChangeTime == -1) {
								nextWindChangeTime = Time.time + UnityEngine.Random.Range (minWindChangeTime, maxWindChangeTime);
						} else {
								if (nextWindChangeTime <= Time.time) {
										currentAngle = targetAngle;
										float delta = UnityEngine.Random.Range (-50, 50);
										targetAngle = currentAngle + delta;
										// A value of -1 marks that the next wait still needs to be
										// drawn.
										nextWindChangeTime = -1;
								}

						}
				} else {
						float deltaAngle = targetAngle - currentAngle;
						float maxAngle = deltaAngle;
						// The turn rate is capped at speed degrees per second. Below that cap, the
						// step per second is the remaining gap, so the approach slows as it
						// closes.
						if (Mathf.Abs (maxAngle) > speed) {
								maxAngle = Mathf.Sign (maxAngle) * speed;
						}
						currentAngle += maxAngle * Time.deltaTime;
				}

				// Keeps this object, and the WindZone on it, at the player's position.
				transform.position = player.position;
				transform.localRotation = Quaternion.Euler (0, currentAngle, 0);
				
				debugAngleAboutUp = AngleAboutUp;
			
		}
		public float AngleAboutUp {
				get { return currentAngle; }
		}
}
