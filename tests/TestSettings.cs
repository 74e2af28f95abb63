using Xunit;

// Every test points AFWideSettings.AppSettingsXmlLocation, a static field, at its own temporary
// settings file, so the tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
