// The backend's ports are fixed, so tests that use them must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
