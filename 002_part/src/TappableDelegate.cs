/*
 * Forwards Tap to the inspector-assigned component when it implements ITapable, and otherwise does
 * nothing. In debug builds it logs an error. Start looks up the target once so a misconfiguration
 * is reported early.
 */
using UnityEngine;

public class TappableDelegate : MonoBehaviour, ITapable
{
	public MonoBehaviour tappable;
	public void Tap()
	{
		ITapable target = GetTarget();
		if (target != null)
		{
			target.Tap();
		}
	}

	ITapable GetTarget()
	{
		if (tappable == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogError("Tappable delegate is null, no delegation will happen.");
			}
			return null;
		}
		var result = (tappable as ITapable);

		if (result == null && Debug.isDebugBuild)
		{
			Debug.LogError(tappable.name + " does not implement ITappable.");
		}
		return result;
	}

	// Use this for initialization
	void Start()
	{
		GetTarget();
	}
}
