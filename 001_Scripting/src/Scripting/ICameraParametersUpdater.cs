namespace Scripting
{
	//
	//  Used to update the camera parameters
	//
	public interface ICameraParametersUpdater
	{
		/// <summary>
		/// Modifies the passed parameters object in place.
		/// </summary>
		void UpdateCameraParameters( ICharacterUpdateContext context, CameraParameters parameters);
	}
}
