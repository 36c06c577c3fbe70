using Scripting;

namespace Scripting
{
	//
	//	Updates the field of view of the camera. Used for stuff like zooming in and out or effects like motion blur
	//
	public interface ICameraFOVUpdater
	{
		/// <summary>
		/// Returns the field of view to apply for this frame.
		/// </summary>
		float CameraFOVUpdater(ICharacterUpdateContext context);
	}
}
