using Scripting;

namespace Scripting
{
	//
	//	Action button handler handles the action button input. Like jumping, popping a balloon, or using an object
	//
	public interface IActionButtonHandler
	{
		/// <summary>
		/// Returns a bool, presumably whether the press was consumed, and the icon is refreshed
		/// separately.
		/// </summary>
		bool HandleActionButton( ICharacterUpdateContext context, IButtonInput buttonInput);
		ActionButtonIcon UpdateActionButtonIcon( ICharacterUpdateContext context);
	}
}
