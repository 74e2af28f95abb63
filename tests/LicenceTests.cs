using System.IO;
using System.Net;
using System.Net.Sockets;
using JalnoVio.Globals;
using JalnoVio.Licensing;
using LicenceServer;
using Xunit;

namespace JalnoVio.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void KeyRefusedByLicenceServerLeavesClientUnlicensed()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string oldSettings = AFWideSettings.AppSettingsXmlLocation;
            AFWideSettings.AppSettingsXmlLocation = Path.Combine(dir, "ApplicationSettings.xml");
            // No SqlConnectionString: there is no SQL Server here, so the stored key reads as
            // unset and IsLicensed has nothing to send; the key is sent through License instead.
            File.WriteAllText(AFWideSettings.AppSettingsXmlLocation,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ApplicationSettings>\n  <LicenceServer>http://127.0.0.1:" + port + "/</LicenceServer>\n</ApplicationSettings>");
            var server = new LicenceListener("http://127.0.0.1:" + port + "/");
            server.Start();
            try
            {
                var handler = new LicenseHandler();
                Assert.False(handler.License("ABCD-EFGH-1234", false));
                Assert.Equal(1, server.Refused); // the key did reach the configured server
                Assert.False(handler.IsLicensed());
                Assert.Equal("Unlicensed", handler.CollectLicenseToName());
            }
            finally
            {
                server.Stop();
                AFWideSettings.AppSettingsXmlLocation = oldSettings;
                Directory.Delete(dir, true);
            }
        }
    }
}
