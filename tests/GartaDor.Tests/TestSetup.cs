using Xunit;

// The agent keeps its state in static classes (Startup, mddefaults, wcfNetworkAgentClient), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
