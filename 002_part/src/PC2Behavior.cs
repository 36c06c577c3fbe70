using UnityEngine;

/// <summary>
/// Shows a POI with specific meta animation.
/// We have a content animation and a global animation for showing the map pin.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class PC2Behavior : PointOfInterestBase 
{
    public string pc2Name = "flag_02";

    private Mesh mesh;

    public float fps = 24;
	
	public float currentTime = 0;
	public int currentFrame = 0;
	public int currentFrameOffset = 0;
	public int lastFrame = 0;

	private Renderer thisRenderer;

	public bool hideWhenAnimationCompletes;

	private PC2MeshAnimator meshAnimator = new PC2MeshAnimator();

	/// <summary>
	/// The frame ranges chain end to start: popup 57–145 at 1.5x, loop 145–192, and godown 192–240
	/// at 3x. They are static, so every pin shares them.
	/// </summary>
	private static AnimationDef popup = new AnimationDef() 
	{ 
		start = 57,
		end = 145,
		loop = false,
		speed = 1.5f
	};
	
	private static AnimationDef loop = new AnimationDef() 
	{ 
		start = 145, 
		end = 192,
		loop = true,
		speed = 1.0f
	};
	
	private static AnimationDef godown = new AnimationDef()
	{ 
		start = 192, 
		end = 240,
		loop = false,
		speed = 3
	};

    public override bool Show 
    { 
        get
        {
            return show;
        }
        set
        {
            // Only a change triggers an animation, so setting the same value every frame restarts
            // nothing.
            if (value != show)
            {
                show = value;

				if(show)
				{
					meshAnimator.ResetToAnimation(popup, loop);
					meshAnimator.HideWhenAnimationCompletes = false;
					visible = true;
					thisRenderer.enabled = true;
				}
				else
				{
					// Hiding queues godown, and the AnimationComplete handler then clears visible.
					meshAnimator.QueueAnimation(godown);
					meshAnimator.HideWhenAnimationCompletes = true;
				}
            }
        }        
    }

    public override void Start()
    {
        thisRenderer = GetComponent<Renderer>();
        mesh = GetComponent<MeshFilter>().mesh;

		// This replaces the animator created by the field initializer.
		meshAnimator = new PC2MeshAnimator();
		meshAnimator.Load(pc2Name, mesh, 0.00001f);

		// Starts shown, so a pin already beyond hideDistance goes down on the first Update.
		Show = true;
		meshAnimator.AnimationComplete += meshAnimator_AnimationComplete;
	}

	void meshAnimator_AnimationComplete(AnimationDef complete, AnimationDef next, bool hideWhenComplete)
	{
		if(hideWhenComplete && next == null)
		{
			visible = false;
		}
	}

    public override void Update()
    {
		// Show/Hide Update
		UpdateShowing();

		// Set visibility and frame to show based on behavior.
		UpdateFacingDirection();

		meshAnimator.Update(mesh, thisRenderer, visible);
    }
}
