using UnityEngine;

namespace Scripting
{
	//
	//  Updates the character axial move
	//
	public interface ICharacterRollPitchYaw
	{
		/// <summary>
		/// Returns the roll, pitch and yaw values as one vector.
		/// </summary>
		Vector3 UpdateCharacterRollPitchYaw( ICharacterUpdateContext context );
	}
}
