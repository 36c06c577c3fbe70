/// <summary>
/// Generic state machine contract. States are registered by name, optionally as the current state.
/// A transition names its source state, and its Check reports a target through gotoState. States
/// receive Enter with the previous name, Leave with the new name, and Update with the time. The
/// context exposes timing and ContextData.
/// </summary>
public interface IStateMachine<T> 
{
	void RegisterState(IState<T> state, bool makeCurrent);
	void RegisterTransition(IStateTransition<T> transition);
}

public interface IStateMachineContext<T> 
{
	string CurrentStateName {get;}
	float TimeInCurrentState {get;}
	float Time {get;}
	T ContextData { get; }
}




public interface IStateTransition<T> 
{
	string SourceState { get; }
	bool Check(IStateMachineContext<T> stateContext, out string gotoState);
}

public interface IState<T> 
{
	string State {get;}
	void Update(float time, IStateMachineContext<T> stateContext);
	void Enter(string previousState, IStateMachineContext<T> stateContext);	
	void Leave(string newState, IStateMachineContext<T> stateContext);
}
