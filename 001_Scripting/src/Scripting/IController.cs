namespace Scripting
{
	//
	//	A controller is just some mathematical operation that takes in a single value and 
	//		returns some other single value based on the implementation. Usually from 0.0 to 1.0
	//
	public interface IController
	{
		/// <summary>
		/// Input is usually a 0 to 1 progress value. Scale coroutines pass the clamped factor here.
		/// </summary>
		float GetValue( float time );
	}
}
