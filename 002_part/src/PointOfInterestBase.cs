/*
 * Places a marker on the globe from longitude and latitude, and pops it up or down with animator
 * triggers and sounds as the main camera comes near or moves away. Start positions it, runs one
 * Update so the initial show state is set, and aligns its up axis with the globe normal. Each
 * Update re-checks the camera distance and, once the pop-up sound ends, switches to the looping
 * sound.
 */
using UnityEngine;

public class PointOfInterestBase : MonoBehaviour
{
	public float longitude;
	public float latitude;
	public bool useCameraUp;
	public bool useCalculatedForward;
	public float showDistance = 800;
	/// <summary>
	/// Between showDistance and hideDistance the current state is kept, so the marker does not
	/// flicker around a single threshold.
	/// </summary>
	public float hideDistance = 900;
	public bool visible = true;

	protected bool show = false;
	protected float distanceToCamera;
	public SharedProperties sharedProperties;
	Vector3 sphereUp;
    protected AudioSource audioSource;
    public AudioClip sfxPopUp;
    public AudioClip sfxLoop;
    protected bool sfxLoopPending;
    protected Animator animator;

    #pragma warning disable 649
    // Use this for initialization
    public virtual void Start()
	{
        audioSource = this.GetComponent<AudioSource>();

        animator = GetComponent<Animator>();
        if(animator == null)
            animator = GetComponentInChildren<Animator>();
		
		CalculatePosition();
		Update();
		transform.rotation = Utils.LookRotationUpPriority (transform.forward.normalized, transform.position.normalized);

	}

    public virtual bool Show 
    {
        get
        {
            return show;
        }
        set
        {
            // Assigning the same value again does nothing, so UpdateShowing can set it every frame
            // without retriggering the animations.
            if (show != value)
            {
                show = value;
                if (show)
                    ShowAsset();
                else
                    HideAsset();
            }
        }
    }

    public void CalculatePosition()
	{
		float dist = sharedProperties.EarthSize;
		float lonRad = longitude * Mathf.Deg2Rad;
		float latRad = latitude * Mathf.Deg2Rad;
		// Converts degrees to a unit vector with Y as the pole: latitude 0, longitude 90 gives
		// (0,0,1), and latitude 90 gives (0,1,0). The position is that vector times EarthSize.
		sphereUp = new Vector3(Mathf.Cos(latRad) * Mathf.Cos (lonRad),
		                    Mathf.Sin(latRad), 
		                    Mathf.Cos(latRad) * Mathf.Sin (lonRad));
		transform.position = sphereUp * dist;
	}
	
	protected void UpdateFacingDirection()
	{
		if(visible)
			return;
		if(useCalculatedForward) {
			Vector3 unitZCam = Camera.main.cameraToWorldMatrix.GetColumn(0) * -1;
			                              
			Vector3 forward = Vector3.Cross(unitZCam, sphereUp).normalized;
			transform.rotation = Utils.LookRotationUpPriority (forward, sphereUp);
		} else {
			transform.rotation = Utils.LookRotationUpPriority (transform.forward.normalized, sphereUp);
		}
	}

    protected virtual void ShowAsset()
    {
        if (animator != null)
        {
            animator.SetTrigger("Show");

            if (audioSource != null)
            {
                audioSource.clip = sfxPopUp;
                audioSource.loop = false;
                audioSource.Play();

                // The loop clip is queued only when an audio source exists, which keeps a missing
                // source out of the check in Update.
                sfxLoopPending = true;
            }
        }
    }

    protected virtual void HideAsset()
    {
        if (animator != null)
        {
            animator.SetTrigger("Hide");

            if (audioSource != null)
            {
                audioSource.Stop();
                sfxLoopPending = false;
            }
        }
    }

    protected void UpdateShowing()
    {
        distanceToCamera = Vector3.Distance(Camera.main.transform.position, transform.position);
        if (distanceToCamera < showDistance)
        {
            Show = true;
        }
        if (distanceToCamera > hideDistance)
        {
            Show = false;
        }
    }

    public virtual void Update()
    {

        UpdateShowing();
        
        if (sfxLoopPending && !audioSource.isPlaying)
        {
            audioSource.clip = sfxLoop;
            audioSource.loop = true;
            audioSource.Play();
            sfxLoopPending = false;
        }
    }
}
