using Scripting;

namespace Scripting
{
	//
	//	The back button pressed handler. Like for going out of debug mode
	//
	public interface IBackButtonHandler
	{
		/// <summary>
		/// Receives the same button state type as the action handler.
		/// </summary>
		void HandleBackButton( ICharacterUpdateContext context, IButtonInput buttonInput);
	}
}
