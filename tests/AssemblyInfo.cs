using Xunit;

// The library's singletons (SystemContext, SystemConfig) are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
