/*
 * These tests point AFWideSettings at a settings file under the temporary Dir and run
 * DatabaseConfiguration against it. They check that a fresh file reads back with a blank
 * connection string and the default licence server. They check that connection strings built by
 * MakeConnectionString read back unchanged through GetDatabaseConfiguration for both kinds of
 * authentication. They also check how DatabaseActions.QuoteName brackets database names.
 */
using System.IO;
using JalnoVio.Globals;
using JalnoVioConfigurator.Configuration;
using Xunit;

namespace JalnoVio.Tests
{
    /// <summary>
    /// The configurator's side of the client's settings file, pointed at a temporary folder that
    /// does not exist until the configurator creates it.
    /// </summary>
    public class ConfigurationTests : TemporarySettings
    {
        public ConfigurationTests() : base(null)
        {
            AFWideSettings.AppSettingsXmlLocation = Path.Combine(Dir, "JalnoVio", "ApplicationSettings.xml");
        }

        [Fact]
        public void NewSettingsFileHoldsEveryElementTheClientReads()
        {
            Assert.True(new DatabaseConfiguration().InitaliseApplicationSettings());

            // Blank but present, so the Save button's SaveConfigurationItem has an element to update.
            Assert.Equal("", AFWideSettings.SqlConnectionString);
            Assert.Equal("http://127.0.0.1:8095/", AFWideSettings.LicenseServerString);
        }

        [Fact]
        public void ConnectionStringWrittenByTheWizardReadsBackForBothAuthenticationKinds()
        {
            var dc = new DatabaseConfiguration();
            // Username and password are filled in, but Windows authentication is chosen.
            // MakeConnectionString therefore leaves them out, and they read back as empty strings,
            // as the assertions below expect.
            var windows = new DatabaseConfigurationItems { ServerInstance = @"db1\SQLEXPRESS", DatabaseName = "JalnoVio", SqlUsername = "unused", SqlPassword = "unused" };
            // The database name holds a semicolon, and the password holds '=', ';' and both kinds
            // of quote, all of which are special in a connection string.
            // SqlConnectionStringBuilder quotes them when writing and unquotes them when reading,
            // so they must come back unchanged.
            var sql = new DatabaseConfigurationItems { ServerInstance = "db1,1433", DatabaseName = "Jalno;Vio", IsSqlAuthentication = true, SqlUsername = "jv", SqlPassword = "p=w;'d\"" };

            // The second pass writes over the file the first one created.
            foreach (var items in new[] { windows, sql })
            {
                Assert.True(dc.InitaliseApplicationSettings(dc.MakeConnectionString(items)));
                var read = dc.GetDatabaseConfiguration();

                Assert.Equal(items.ServerInstance, read.ServerInstance);
                Assert.Equal(items.DatabaseName, read.DatabaseName);
                Assert.Equal(items.IsSqlAuthentication, read.IsSqlAuthentication);
                Assert.Equal(items.IsSqlAuthentication ? items.SqlUsername : "", read.SqlUsername);
                Assert.Equal(items.IsSqlAuthentication ? items.SqlPassword : "", read.SqlPassword);
                // Rewriting the file with a new connection string must also write the
                // LicenceServer element again, or this read would fail on the second pass.
                Assert.Equal("http://127.0.0.1:8095/", AFWideSettings.LicenseServerString);
            }
        }

        [Fact]
        public void DatabaseNameIsQuotedForTheCreateAndRestoreStatements()
        {
            Assert.Equal("[Jalno Vio]", DatabaseActions.QuoteName("Jalno Vio"));
            // A closing bracket inside the name is doubled, so it cannot end the bracketed
            // identifier early, and the rest of the text stays part of the name.
            Assert.Equal("[x]]; DROP DATABASE master; --]", DatabaseActions.QuoteName("x]; DROP DATABASE master; --"));
        }
    }
}
