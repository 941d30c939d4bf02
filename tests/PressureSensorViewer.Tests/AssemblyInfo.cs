// The device stand-ins answer on threads of their own while the project's serial code polls for replies:
// the test classes run one at a time so that no reply misses its time-out on a loaded machine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
