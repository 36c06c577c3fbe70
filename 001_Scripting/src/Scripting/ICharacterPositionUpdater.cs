using UnityEngine;

namespace Scripting
{
	public interface ICharacterPositionUpdater
	{
		/// <summary>
		/// Returns the character's new world position for this frame.
		/// </summary>
		Vector3 UpdateCharacterPosition( ICharacterUpdateContext context );
	}
}
