using System;
using System.IO;
using JalnoVio.Globals;
using Xunit;

// Every test points AFWideSettings.AppSettingsXmlLocation, a static field, at its own temporary
// settings file, so the tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalnoVio.Tests
{
    /// <summary>
    /// Points the client's settings file into a new temporary folder for one test, holding the
    /// given elements (no file when null), and puts the machine's path back afterwards.
    /// </summary>
    public abstract class TemporarySettings : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _oldSettings = AFWideSettings.AppSettingsXmlLocation;

        protected TemporarySettings(string elements)
        {
            Directory.CreateDirectory(Dir);
            AFWideSettings.AppSettingsXmlLocation = Path.Combine(Dir, "ApplicationSettings.xml");
            if (elements != null)
                File.WriteAllText(AFWideSettings.AppSettingsXmlLocation,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ApplicationSettings>" + elements + "</ApplicationSettings>");
        }

        public virtual void Dispose()
        {
            AFWideSettings.AppSettingsXmlLocation = _oldSettings;
            Directory.Delete(Dir, true);
        }
    }
}
