/// <summary>
/// Callback with the same shape as the element listener methods: a context plus the sequence's
/// state object.
/// </summary>
public delegate void SequenceEvent<T>(ISequenceContext context, T state);
