using Xunit;

// The program keeps its state in static classes (log, settings, database path): tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
