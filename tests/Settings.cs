using Xunit;

// The stand-in engine is one world for the whole process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
