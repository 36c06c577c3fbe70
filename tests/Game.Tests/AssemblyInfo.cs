using Xunit;

// The stand-in engine is one static player: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
