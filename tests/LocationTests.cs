using JalnoVio.LocationProcessing;
using Xunit;

namespace JalnoVio.Tests
{
    /// <summary>
    /// Location rules that need no database: the names shown for the connection types that the
    /// location form stores.
    /// </summary>
    public class LocationTests
    {
        [Fact]
        public void ConnectionTypeStoredByTheLocationFormIsNamedAsTheFormNamesIt()
        {
            Assert.Equal("Broadband", new InfrastructureItem { ConnectionType = 1 }.ConnectionTypeName);
            Assert.Equal("Mobile", new InfrastructureItem { ConnectionType = 4 }.ConnectionTypeName);
        }
    }
}
