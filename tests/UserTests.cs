using System;
using System.IO;
using JalnoVio.Authentication;
using JalnoVio.Globals;
using Xunit;

namespace JalnoVio.Tests
{
    /// <summary>
    /// Sign-in and permission group rules that are decided before any database is reached. Each
    /// test gets a temporary settings file with no connection string, so nothing reaches a server.
    /// </summary>
    public class UserTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _oldSettings = AFWideSettings.AppSettingsXmlLocation;

        public UserTests()
        {
            Directory.CreateDirectory(_dir);
            AFWideSettings.AppSettingsXmlLocation = Path.Combine(_dir, "ApplicationSettings.xml");
            File.WriteAllText(AFWideSettings.AppSettingsXmlLocation,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ApplicationSettings>\n</ApplicationSettings>");
        }

        public void Dispose()
        {
            AFWideSettings.AppSettingsXmlLocation = _oldSettings;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void PasswordIsStoredInTheFormTheSeededAdminLoginComparesAgainst()
        {
            Assert.Equal("21-23-2F-29-7A-57-A5-A7-43-89-4A-0E-4A-80-1F-C3", new PasswordActions().EncryptPassword("admin"));
        }

        [Fact]
        public void BlankUsernameOrPasswordIsRefusedAsWrongCredentials()
        {
            Assert.Equal(-1, new User().AuthenticateUser(new User { Username = " ", Password = "admin" }).Id);
            Assert.Equal(-1, new User().AuthenticateUser(new User { Username = "admin", Password = "" }).Id);
        }

        [Fact]
        public void DefaultAdministratorGroupIsNeverDeleted()
        {
            Assert.False(new Permission().DeleteOne(new Permission { Id = 10 }, 1));
        }
    }
}
