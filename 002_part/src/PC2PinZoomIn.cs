/*
 * Plays a PC2 vertex animation on this object's mesh, loaded by pc2Name in Start and advanced each
 * frame. ZoomIn resets to looping frames 0 to 30 with zoom-out as the follow-up, and ZoomOut
 * resets to one-shot frames 40 to 70 with none.
 */
using UnityEngine;

/// <summary>
/// Plays the PC2 animation on the specified pin.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class PC2PinZoomIn : MonoBehaviour 
{
	public string pc2Name;

	private Mesh mesh;
	private bool visible = true;

	private PC2MeshAnimator meshAnimator = new PC2MeshAnimator();

	private AnimationDef zoomInAnimation = new AnimationDef() 
	{
		start = 0,
		end = 30,
		loop = true,
		speed = 1
	};
	
	private AnimationDef zoomOutAnimation = new AnimationDef() 
	{
		start = 40, 
		end = 70,
		loop = false,
		speed = 1.0f
	};
	
	void Start() 
	{
		mesh = GetComponent<MeshFilter>().mesh;

		meshAnimator = new PC2MeshAnimator();
		meshAnimator.Load(pc2Name, mesh);

		ZoomIn();
	}
	
	public void ZoomIn()
	{
		meshAnimator.ResetToAnimation(zoomInAnimation, zoomOutAnimation);
	}
	
	public void ZoomOut()
	{
		meshAnimator.ResetToAnimation(zoomOutAnimation, null);
	}
	
	void Update() 
	{
		// visible is never changed here, so the animator always receives true.
		meshAnimator.Update(mesh, GetComponent<Renderer>(), visible);
	}
}
