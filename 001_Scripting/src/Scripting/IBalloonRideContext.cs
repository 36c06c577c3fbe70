using UnityEngine;

namespace Scripting
{
	//
	//	The context available while riding a balloon
	//
	public interface IBalloonRideContext
	{
		/// <summary>
		/// Exposes the rider's character context alongside the balloon data.
		/// </summary>
		ICharacterUpdateContext CharacterUpdateContext { get; }
		GameObject BalloonObject { get; }
		BalloonParameters Parameters { get; }
		BalloonState State { get; }
	}
}
