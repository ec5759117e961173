using Xunit;

// The project's facades (Api, Log, LucioConfig, ...) are static: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
