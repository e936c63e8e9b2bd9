using Xunit;

// The app keeps one settings file and one working folder per user (SettingsStore, BackendService), as the
// program does; tests that go through them must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
