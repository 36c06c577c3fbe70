using UnityEngine;

/// <summary>
/// No idea what this script is used for...
/// </summary>
public class TrampolineHandler : MonoBehaviour 
{
	public Animator animator;
	
	void Start() 
	{
		// This falls back to an Animator on the same object and stays null if there is none.
		if(animator == null)
		{
			animator = GetComponent<Animator>();
		}
	}
}
