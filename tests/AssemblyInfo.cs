using Xunit;

// The native side keeps one state for the whole process, and so does BaseCommon's callback
// container, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
