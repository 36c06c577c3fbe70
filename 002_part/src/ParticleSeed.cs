using UnityEngine;

/// <summary>
/// Allows for computation of particle systems that run deterministically without code assitance. IE not part of gameplay (non-keyframed)
/// cosmetic particle effects can be easily simulated using the WIP exposed function in particle system called Simulate(timeToSimulate).
/// </summary>
public class ParticleSeed : MonoBehaviour 
{
	public uint seed;
	public ParticleSystem ps;

	void Start() 
	{
		if(ps == null)
		{
			ps = GetComponent<ParticleSystem>();
		}

		// A fixed seed gives the same particles on every run. Playback speed 0 freezes the system
		// after the zero-time restart, and that restart includes children.
		ps.randomSeed = seed;
		ps.playbackSpeed = 0;
		ps.Simulate(0, true, true);
	}
	
}
