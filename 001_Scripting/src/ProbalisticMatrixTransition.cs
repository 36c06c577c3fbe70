using System;
using System.Collections.Generic;

/// <summary>
/// In each of the listed states, waits a random time between that state's min and max time, then
/// picks the next state at random, weighted by the state's row (one weight per listed state, in
/// the same order). Setting TimeToStayInCurrentState to 0 ends the wait. Does nothing in states
/// that are not listed.
/// </summary>
public class ProbalisticMatrixTransition<T> : IStateTransition<T>, ITimeToStayInState
{
	private List<string> states;
	private float[][] matrix;
	private Func<IStateMachineContext<T>, float[]>[] rows;
	private float[] minTimes;
	private float[] maxTimes;

	private float timeToStayInCurrentState;
	// The state and time in state seen by the last Check, to tell when a state has been entered.
	private string lastStateName;
	private float lastTimeInState;

	public ProbalisticMatrixTransition(List<string> states, float[][] matrix, float[] minTimes, float[] maxTimes)
	{
		this.states = states;
		this.matrix = matrix;
		this.minTimes = minTimes;
		this.maxTimes = maxTimes;
	}

	public ProbalisticMatrixTransition(List<string> states, Func<IStateMachineContext<T>, float[]>[] rows, float[] minTimes, float[] maxTimes)
	{
		this.states = states;
		this.rows = rows;
		this.minTimes = minTimes;
		this.maxTimes = maxTimes;
	}

	public float TimeToStayInCurrentState
	{
		get { return timeToStayInCurrentState; }
		set { timeToStayInCurrentState = value; }
	}

	public string SourceState { get { return null; } }

	public bool Check(IStateMachineContext<T> stateContext, out string gotoState)
	{
		gotoState = null;

		int index = states.IndexOf(stateContext.CurrentStateName);
		if (index < 0)
		{
			lastStateName = null;
			return false;
		}

		// A state other than the last one seen, or the same one restarted, begins a new wait.
		if (stateContext.CurrentStateName != lastStateName || stateContext.TimeInCurrentState < lastTimeInState)
		{
			timeToStayInCurrentState = UnityEngine.Random.Range(minTimes[index], maxTimes[index]);
		}
		lastStateName = stateContext.CurrentStateName;
		lastTimeInState = stateContext.TimeInCurrentState;

		if (stateContext.TimeInCurrentState < timeToStayInCurrentState)
		{
			return false;
		}

		float[] row = rows != null ? rows[index](stateContext) : matrix[index];
		float total = 0;
		for (int i = 0; i < row.Length; ++i)
		{
			total += row[i];
		}

		float pick = UnityEngine.Random.Range(0f, total);
		float cumulative = 0;
		for (int i = 0; i < row.Length; ++i)
		{
			cumulative += row[i];
			if (row[i] > 0 && pick <= cumulative)
			{
				gotoState = states[i];
				// The next state, even this one again, begins a new wait.
				lastStateName = null;
				return true;
			}
		}
		return false;
	}
}
