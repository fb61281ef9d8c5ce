// Each test class starts its own API; on a fresh server two of them starting at once would both try to create the
// project's database, so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
