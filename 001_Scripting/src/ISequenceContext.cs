/**
 * Gives sequence elements access to the state of the running sequence.
 */
public interface ISequenceContext {
    /// <summary>
    /// Also the first argument of SequenceEvent and of every ISequenceElementListener callback.
    /// </summary>
    ISequenceState SequenceState { get; }
}
