using UnityEngine;

/// <summary>
/// Allows users to spawn particles in the worldspace while the mouse button is held, at points determined by the camera's view.
/// </summary>
public class ParticleSpawnTest : MonoBehaviour 
{
	public ParticleSystem targetParticleSystem;
	public float worldSpaceRadius = 10.0f;

	private Vector2[] results = new Vector2[2];

	void Start() 
	{
		if(targetParticleSystem == null)
		{
			targetParticleSystem = GetComponent<ParticleSystem>();
		}

		// With emission off, particles appear only from the Emit calls below.
		targetParticleSystem.enableEmission = false;
	}
	
	private Vector3[] results3d = new Vector3[2];
	
	// Returns the pair of points where the camera's view line crosses the spawn circle.
	private Vector3[] GetParticlePosition(Camera camera)
	{
		Vector3 cameraPos = camera.transform.position;
		// The view line runs from the camera to the point on its forward axis at far-clip
		// distance, flattened to y = 0.
		Vector3 target = Vector3.ProjectOnPlane(camera.transform.position + camera.transform.forward * camera.farClipPlane, Vector3.up);

		// We just need to solve a simple equation that finds a point on a circle parameterized by Xo, Zo with the radius specified by
		// our radius in worldSpace.
		
		int count = Utils.LineCircleIntersection2DXZ(cameraPos, target, worldSpaceRadius, ref results);

		Debug.Log(count);

		results3d[0].Set(results[0].x, 0, results[0].y);
		results3d[1].Set(results[1].x, 0, results[1].y);
	
		return results3d;

	}

	void Update() 
	{
		if(Input.GetMouseButton(0))
		{
			var dest = GetParticlePosition(Camera.main);
			
			// Both crossing points are emitted every frame the button is held, so the spawn rate
			// follows the frame rate. Each particle has size 10 and lives 10 seconds.
			targetParticleSystem.Emit(dest[0], Vector3.zero, 10f, 10f, Color.red);
			targetParticleSystem.Emit(dest[1], Vector3.zero, 10f, 10f, Color.red);
		}
	}
}
