namespace Scripting
{
	//
	//	A button input with its pressed state for this frame
	//
	public interface IButtonInput : IVisibleInput
	{
		bool IsPressed { get; }
		/// <summary>
		/// Pressed state is given both as a value and as edge events for this frame.
		/// </summary>
		bool IsNotPressed { get; }
		bool WasPressedThisFrame { get; }
		bool WasReleasedThisFrame { get; }
	}
}
