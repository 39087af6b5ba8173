// The plug-ins keep process-wide singletons (the host keeps one of each per process): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
