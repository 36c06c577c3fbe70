namespace Networking.Data.Structures
{
	//
	//	Various states a gate can be in
	//
	public enum GateState
	{
		/// <summary>
		/// Closing and Opening are the transitional states between Open and Closed.
		/// </summary>
		Open,
		Closing,
		Closed,
		Opening,
		OPEN = Open,
		CLOSING = Closing,
		CLOSED = Closed,
		OPENING = Opening
	}
}
