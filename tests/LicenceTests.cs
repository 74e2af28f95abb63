using System.Net;
using System.Net.Sockets;
using JalnoVio.Licensing;
using LicenceServer;
using Xunit;

namespace JalnoVio.Tests
{
    public class LicenceTests : TemporarySettings
    {
        private static readonly int Port = FreePort();

        // No SqlConnectionString: there is no SQL Server here, so the stored key reads as unset
        // and IsLicensed has nothing to send; the key is sent through License instead.
        public LicenceTests() : base("<LicenceServer>http://127.0.0.1:" + Port + "/</LicenceServer>")
        {
        }

        private static int FreePort()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        [Fact]
        public void KeyRefusedByLicenceServerLeavesClientUnlicensed()
        {
            var server = new LicenceListener("http://127.0.0.1:" + Port + "/");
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
            }
        }
    }
}
