/*
 * Attaches a country label to a globe flag. It scales the label in and out as the camera comes
 * near or moves away, swings the flag with the globe wind and reacts to taps. Start finds the
 * label by matching this object's name among the children of the "Country Labels" object and
 * reparents it here. Each Update sets IsLabelShowing from distanceToCamera. The setter calls
 * ShowLabel or HideLabel only on a change, and those only record start and end scales and times.
 * UpdateLabel then interpolates between them frame by frame.
 */
using UnityEngine;

public class GlobeFlag : PointOfInterestBase, ITapable
{
		private GlobeWindManager wind;
		public float labelShowAnimationDuration = 1.0f;
		public float labelHideAnimationDuration = 1.0f;
		/// <summary>
		/// The show and hide distances form a band. Between 400 and 500 the label keeps whatever
		/// state it has, so it does not flicker around a single threshold.
		/// </summary>
		public float showLabelDistance = 400f;
		public float hideLabelDistance = 500.0f;
		private static Vector3 hideScale = new Vector3(0.01f,0.01f,0.01f);
		private static Vector3 showScale = new Vector3(2.0f,2.0f,2.0f);
		private Transform flagChild;
		private GameObject label;
		private bool isAnimating = false;
		/// <summary>
		/// This delay is added to the hide start time, and UpdateLabel leaves the scale untouched
		/// until Time.time reaches that start.
		/// </summary>
		private float hideStartOffset = 0.0f;
		private float startAnimationTime=0.0f;
		private float endAnimationTime=0.0f;
		private Vector3 startScale;
		private Vector3 endScale;

		public EasingDirection textEaseDirection;
		public EasingType textEasingType;
		private bool showing = false;
		private bool isLabelShowing = false;
		public float elasticFactor = 0.3f;
		public AudioClip sfxTap;
		private Quaternion toUp;

	    public virtual bool IsLabelShowing
	    {
	        get { return isLabelShowing; }

	        set
	        {
	            // Only a real change calls ShowLabel or HideLabel, so the per-frame assignments
	            // from UpdateLabel don't restart a running animation.
	            if (isLabelShowing != value)
	            {
	                isLabelShowing = value;
	                if (isLabelShowing)
	                {
	                    ShowLabel();
	                }
	                else
	                {
	                    HideLabel();
	                }
	            }
	        }
	    }

		override public void Start() {
			GameObject labelControl = GameObject.Find ("Country Labels");
			string goName = gameObject.name;
			foreach (Transform child in labelControl.transform) {
				if(child.name.Equals(goName)) {
					label = child.gameObject;
				}
			}

			// With no matching label the flag still works, because every label step checks for
			// null.
			if (label != null) {
				label.transform.SetParent(transform);
				label.transform.localPosition = new Vector3(0,1,0);
				label.transform.localScale = GlobeFlag.hideScale;

			} else {
    			if (Debug.isDebugBuild)
    				Debug.Log("No country label for: " + goName);
			}
			wind = GameObject.Find("Globe Wind").GetComponent<GlobeWindManager>();
			base.Start();
			flagChild = transform.GetChild(0);
			toUp = Quaternion.FromToRotation(transform.up, transform.position.normalized);
		}
		private void HideLabel() {
			if (label != null) {
				showing = false;
				isAnimating = true;
				endScale = GlobeFlag.hideScale;
				startAnimationTime = Time.time + hideStartOffset;
				// Starting from the current scale lets a hide interrupt a running show, or the
				// reverse, without a jump in size.
				startScale = label.transform.localScale;
				endAnimationTime = startAnimationTime + labelHideAnimationDuration;
			}
		}
		private void ShowLabel() {
			if (label != null) {
				showing = true;
				isAnimating = true;
				endScale = GlobeFlag.showScale;
				startAnimationTime = Time.time;
				startScale = label.transform.localScale;
				endAnimationTime = startAnimationTime + labelShowAnimationDuration;
			}
		}

		public float easeOutElastic(float t){
			float p = elasticFactor;
			// At t=0 this gives 2^0·sin(-π/2)+1 = 0. Near t=1 the decayed term leaves about 1. In
			// between, the sine overshoots past 1, which makes the label bounce.
			return Mathf.Pow(2, -10*t) * Mathf.Sin( (t-p/4)*(2*Mathf.PI)/p ) + 1;
		}

	    public override void Update()
		{
			base.Update();
			UpdateWind();
			UpdateLabel();
		}

		private void UpdateWind() {
			if (flagChild != null) {
				// The flag child turns about its local up axis by the wind angle plus a half turn.
				flagChild.transform.localRotation = Quaternion.AngleAxis(wind.AngleAboutUp+180, Vector3.up);
			}
		}
		private void UpdateLabel() {
			if (distanceToCamera < showLabelDistance)
			{
                IsLabelShowing = true;
			}

			if(distanceToCamera > hideLabelDistance) {
                IsLabelShowing = false;
    		}
			if (label == null || !isAnimating || Time.time < startAnimationTime) {
				return;
			}
			// Snapping to endScale at the end removes any leftover from the easing curve.
			if (Time.time >= endAnimationTime) {
				label.transform.localScale = endScale;
				isAnimating = false;
			} else {
				// t runs from 0 to 1. For example, a start of 10.0 and a duration of 1 give t=0.25
				// at time 10.25.
				float t = (Time.time - startAnimationTime) / (endAnimationTime - startAnimationTime);
				if(showing) {
					label.transform.localScale = startScale + easeOutElastic(t) * (endScale - startScale);
				} else {
					label.transform.localScale = startScale + (float)Easing.Ease(t, textEaseDirection, textEasingType) * (endScale - startScale);
				}
			}
		}
		
		public void Tap()
		{
			// showing stays true from ShowLabel until HideLabel, including during the grow
			// animation. audioSource and animator come from the base class.
			if(showing && audioSource != null) {
				animator.SetTrigger("Poke");
				if(sfxTap != null) {
					audioSource.clip = sfxTap;
					audioSource.loop = false;
					audioSource.Play();
					sfxLoopPending = true;
				}
				CustomEvents.FireTrackingEvent("atom","flag","tap",1);

			}
		}
}
