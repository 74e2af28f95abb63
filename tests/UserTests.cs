using JalnoVio.Authentication;
using Xunit;

namespace JalnoVio.Tests
{
    /// <summary>
    /// Sign-in and permission group rules that are decided before any database is reached. Each
    /// test gets a temporary settings file with no connection string, so nothing reaches a server.
    /// </summary>
    public class UserTests : TemporarySettings
    {
        public UserTests() : base("")
        {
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
