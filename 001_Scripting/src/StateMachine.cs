using System.Collections.Generic;

/// <summary>
/// Runs one current state out of the registered ones. Each Update checks the transitions in the
/// order they were registered (a null SourceState matches any state); the first that fires leaves
/// the current state, enters the new one and restarts the time in state. Then the current state
/// updates. The starting state is entered on the first Update, not when it is registered.
/// </summary>
public class StateMachine<T> : IStateMachine<T>, IStateMachineContext<T>
{
	private Dictionary<string, IState<T>> states = new Dictionary<string, IState<T>>();
	private List<IStateTransition<T>> transitions = new List<IStateTransition<T>>();

	private IState<T> currentState;
	private bool currentStateEntered;
	private float stateStartTime;
	private float time;
	private T contextData;

	public void RegisterState(IState<T> state, bool makeCurrent)
	{
		states[state.State] = state;
		if (makeCurrent)
		{
			currentState = state;
			currentStateEntered = false;
		}
	}

	public void RegisterTransition(IStateTransition<T> transition)
	{
		transitions.Add(transition);
	}

	public string CurrentStateName { get { return currentState != null ? currentState.State : null; } }
	public float TimeInCurrentState { get { return time - stateStartTime; } }
	public float Time { get { return time; } }
	public T ContextData { get { return contextData; } }

	public void Update(float time, T data)
	{
		this.time = time;
		this.contextData = data;

		if (currentState == null)
		{
			return;
		}

		if (!currentStateEntered)
		{
			currentStateEntered = true;
			stateStartTime = time;
			currentState.Enter(null, this);
		}

		for (int i = 0; i < transitions.Count; ++i)
		{
			IStateTransition<T> transition = transitions[i];
			if (transition.SourceState != null && transition.SourceState != currentState.State)
			{
				continue;
			}

			string gotoState;
			if (transition.Check(this, out gotoState))
			{
				string previousState = currentState.State;
				currentState.Leave(gotoState, this);
				currentState = states[gotoState];
				stateStartTime = time;
				currentState.Enter(previousState, this);
				break;
			}
		}

		currentState.Update(time, this);
	}
}
