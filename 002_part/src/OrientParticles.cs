/*
 * Pushes each live particle outward along its direction from the system's coordinate origin onto a
 * shell of radius 10300, plus or minus heightVariation. This runs once, as soon as particles
 * exist, or every frame when alwaysUpdate is set.
 */
using UnityEngine;

/// <summary>
/// Places the particles on a sphere around the origin with a randomly varied height.
/// </summary>
public class OrientParticles : MonoBehaviour 
{
	public ParticleSystem ps;
	public ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];
	public float heightVariation = 50;

	public bool alwaysUpdate;
	private bool updated = false;

	void Start() 
	{
		if(ps == null)
		{
			ps = GetComponent<ParticleSystem>();
		}

		UpdateParticlePosition();

	}

	public void UpdateParticlePosition()
	{
		int count = ps.GetParticles(particles);
		// With no particles yet, updated stays false, so Update retries on the next frame.
		if(count == 0)
		{
			return;
		}
		for(int i = 0; i < count; i++)
		{
			particles[i].position = particles[i].position.normalized * (10300 + UnityEngine.Random.Range(-heightVariation, heightVariation));
		}

		ps.SetParticles(particles, count);

		updated = true;
		return;
	}

	void Update() 
	{
		if(alwaysUpdate || !updated)
		{
			UpdateParticlePosition();
		}
	}
}
