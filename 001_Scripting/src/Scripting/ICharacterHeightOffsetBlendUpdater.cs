using UnityEngine;

namespace Scripting
{
	//
	//  Character height offset blender. It will take two heights (from height offset blender and from character height offset setter)
	//	and blend between them
	//
	public interface ICharacterHeightOffsetBlendUpdater
	{
		/// <summary>
		/// Returns the blended height offset between the two sources.
		/// </summary>
		float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context );
	}
}
