namespace Scripting
{
	//
	//	Updates the carrying state, when we are carrying something like an object, or a 
	//		small animal, or any other item
	//
	public interface ICarryingStateUpdater
	{
		// return the current state, true or false
		bool UpdateCarryingState(ICharacterUpdateContext context);
	}
}
