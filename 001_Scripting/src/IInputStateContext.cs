/// <summary>
/// Input context: the move parameters and time delta, plus the current InputState.
/// </summary>
public interface IInputStateContext : IMoveParameters, ITimeDeltaContext {
    IInputState InputState { get; }
}
