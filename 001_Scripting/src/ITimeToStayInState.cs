/// <summary>
/// Read-write duration that a state should stay current.
/// </summary>
public interface ITimeToStayInState 
{
	float TimeToStayInCurrentState { get; set;}
}
