using UnityEngine;

namespace Scripting
{
	//
	//  D-pad filter changes the input so that it can be as if moving in different reference
	//	frames, like local rather than world frame, or the camera reference. This means that
	//	when you press forward on the dpad it translates to forward in local frame
	//
	public interface IDpadFilter
	{
		/// <summary>
		/// Remaps raw d-pad input into another frame, such as the local or camera frame.
		/// </summary>
		Vector2 UpdateDpadInput(Vector2 input);
	}
}
