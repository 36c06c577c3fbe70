using Scripting;

namespace Scripting
{
	//
	//	D pad handler handles d pad input and changes our character's state
	//
	public interface IDPadHandler
	{
		/// <summary>
		/// Applies d-pad input to the character state.
		/// </summary>
		void HandleDPadInput( ICharacterUpdateContext context, IVector2Input dpadInput);
	}
}
