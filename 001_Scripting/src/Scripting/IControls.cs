using UnityEngine;

namespace Scripting {
	//
	//	Any object that implements the IControls interface will be controllable
	//		by the PlayerController object that accepts user imput
	//
	public interface IControls {
	
		/// <summary>
		/// The gas can be switched on or off, or given a graded amount.
		/// </summary>
		void ApplyGas (bool on);
		void ApplyGas (float amount);
	
		void MoveForward (float amount);
		void Rotate (float amout);
		void MoveSideways (float amount);
	
		/// <summary>
		/// Reports both the press and the release of the jump button.
		/// </summary>
		void JumpButtonDown(bool down);
	
	}
}
