/*
 * Holds static settings used across the application, read from two stores. Connection details come
 * from an XML file in the common application-data folder, which is reopened and scanned on every
 * read. Other settings are key/value rows in the AfSystem table, reached through the connection
 * string from that XML file. The reading helpers return null on any failure, while the database
 * update and the infrastructure-record method let exceptions propagate. There are also
 * error-reporting helpers that write to the Windows Application event log, one of which ends the
 * process, plus a few string-cleaning helpers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.Globals
{
    public class AFWideSettings
    {
        /// <summary>
        /// A folder under the all-users application data path; the settings file below sits inside
        /// it.
        /// </summary>
        public static string AppSettingsLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lorbedor\\JalnoVio\\";
        public static string AppSettingsXmlLocation = AppSettingsLocation + "ApplicationSettings.xml";

        /// <summary>
        /// Compared by exact string with AfSystem's dbversion value at login.
        /// </summary>
        public static string CompatableDbVersion = "0.0.4";

        public static string SqlConnectionString
        {
            get
            {
                // Evaluated on every access, so each call rereads the XML file and a change to the
                // file takes effect on the next read.
                return ReturnConfigurationItem("SqlConnectionString");
            }
           
        }

        public static string LicenseServerString
        {
            get { return ReturnConfigurationItem("LicenceServer"); }
        }

        public static string MediaStoreUri
        {
            get
            {
                return ReturnDatabaseConfigurationItem("mediastoreurl");
            }
            set
            {
                SaveDatabaseConfigurationItem("mediastoreurl", value);
            }
        }

        /// <summary>
        /// Each get runs two database queries and returns a new dictionary. A set needs both the
        /// "Username" and "Password" keys, or the indexer throws before anything is saved.
        /// </summary>
        public static Dictionary<string, string> MediaStoreCredentials
        {
            get
            {
                return new Dictionary<string,string>()
                                    { { "Username", ReturnDatabaseConfigurationItem("mediastoreuser") }, { "Password", ReturnDatabaseConfigurationItem("mediastorepass") } };
            }
            set 
            {
                SaveDatabaseConfigurationItem("mediastoreuser",value["Username"]);
                SaveDatabaseConfigurationItem("mediastorepass", value["Password"]);
            }
        }

        /// <summary>
        /// Shows the message, logs it, then exits with code 0, so callers never resume after this
        /// call.
        /// </summary>
        public static void GeneralErrorMessage(string message)
        {
            MessageBox.Show("JalnoVio Error\n\n" + message + "\n\nThe application will now close", "JalnoVio Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            const string eventSource = "JalnoVio";
            const string eventLog = "Application";

            // The event source is registered on first use, before any entry is written under it.
            if (!EventLog.SourceExists(eventSource))
            {
                EventLog.CreateEventSource(eventSource, eventLog);
            }

            EventLog.WriteEntry(eventSource, message, EventLogEntryType.Error, 0);
            
            Environment.Exit(0);
        }

        public static void WriteErrorEventToApplicationLog(string message)
        {
            const string eventSource = "JalnoVio";
            const string eventLog = "Application";

            if (!EventLog.SourceExists(eventSource))
            {
                EventLog.CreateEventSource(eventSource, eventLog);
            }

            EventLog.WriteEntry(eventSource, message, EventLogEntryType.Error, 0);
        }

        /// <summary>
        /// Scans every element in document order. If the key appears more than once, the last match
        /// wins; if there is none, or the file is missing or malformed, the result is null.
        /// </summary>
        private static string ReturnConfigurationItem(string key)
        {
            string result = null;
            try
            {
                using (XmlReader reader = XmlReader.Create(AppSettingsXmlLocation))
                {
                    reader.MoveToContent();

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == key)
                            {
                                // ReadFrom takes the whole element and moves the reader past it,
                                // so nested content is returned as the element's combined text.
                                var el = XNode.ReadFrom(reader) as XElement;
                                if (el != null)
                                {
                                    result = el.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) {}
            return result;
        }

        /// <summary>
        /// Returns silently on a blank key or value. Only a direct child of the root with that name
        /// is updated; a missing element is not created. Load errors propagate, while save errors
        /// are only shown in a message box.
        /// </summary>
        public static void SaveConfigurationItem(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            var doc = new XmlDocument();
            // With no resolver, no external DTD or entity referenced by the file is fetched while
            // it loads.
            doc.XmlResolver = null;
            doc.Load(AppSettingsXmlLocation);
            XmlNode root = doc.DocumentElement;
            if (root != null)
            {
                XmlNode node = root.SelectSingleNode(key);
                if (node != null)
                    node.InnerText = value;
            }
            try
            {
                doc.Save(AppSettingsXmlLocation);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        /// <summary>
        /// Runs one database query per key, six in all; a key with no AfSystem row maps to null
        /// rather than being left out.
        /// </summary>
        public static Dictionary<string, string> ReturnCustomFields()
        {
            var retDic = new Dictionary<string, string>();
            var customFields = new[]
                                   {
                                       "subgroupname", "infracustomfield1", "infracustomfield2", "infracustomfield3",
                                       "infracustomfield4", "infracustomfield5"
                                   };

            foreach (string field in customFields)
            {
                retDic.Add(field, ReturnDatabaseConfigurationItem(field));
            }
            return retDic;
        }

        /// <summary>
        /// Parameterized lookup in AfSystem. Returns null when no row matches, when the value is
        /// NULL, or when anything throws, including an unreadable connection string.
        /// </summary>
        public static string ReturnDatabaseConfigurationItem(string key)
        {
            string result = null;
            try
            {
                using (var sqlcon = new SqlConnection(SqlConnectionString))
                {
                    sqlcon.Open();
                    using (var cmd = new SqlCommand("SELECT afvalue from AfSystem where afkey = @afkey", sqlcon))
                    {
                        cmd.Parameters.AddWithValue("afkey", key);
                        using (SqlDataReader dbr = cmd.ExecuteReader())
                        {
                            // HasRows reports whether the query returned rows at all, so checking
                            // it after Read still guards GetString against an empty result.
                            dbr.Read();
                            if (dbr.HasRows)
                            {
                                result = (dbr.IsDBNull(0)) ? null : dbr.GetString(0);
                            }
                            dbr.Close();
                            dbr.Dispose();
                        }
                    }
                    sqlcon.Close();
                    sqlcon.Dispose();
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// UPDATE only: a key with no existing AfSystem row changes nothing and raises no error.
        /// Connection or query exceptions reach the caller.
        /// </summary>
        public static void SaveDatabaseConfigurationItem(string key, string afvalue)
        {
            using (var sqlcon = new SqlConnection(SqlConnectionString))
            {
                sqlcon.Open();
                using (var cmd = new SqlCommand("UPDATE AfSystem SET afvalue = @afvalue WHERE afkey = @afkey ", sqlcon))
                {
                    cmd.Parameters.AddWithValue("afkey", key);
                    cmd.Parameters.AddWithValue("afvalue", afvalue);
                    cmd.ExecuteNonQuery();
                }
                sqlcon.Close();
            }
        }
        
        /// <summary>
        /// Gives every Locations row whose given column is 0 its own new Infrastucture row, then
        /// stores that row's id in the column. For example, with locations 7 and 9 at 0, two rows
        /// are inserted and each location gets a different id.
        /// </summary>
        public void CreateMissingInfrastructureRecords(string field)
        {
            #region InfraRecordCreator

            // The field names a column, which SQL cannot take as a parameter, so only the four
            // infrastructure columns of Locations are let into the statements.
            if (Array.IndexOf(new[] { "locationinfrastructureid", "locationinfrastructureid2", "locationinfrastructureid3", "locationinfrastructureid4" }, field) == -1)
                throw new ArgumentException("Not an infrastructure column of Locations: " + field);

            // The ids are collected and the reader closed first, because the same connection then
            // runs further commands, which cannot start while the reader is still open.
            var locationIds = new List<int>();
            using (var sqlcon = new SqlConnection(SqlConnectionString))
            {   
                sqlcon.Open();
                using (var cmd = new SqlCommand("select locationid from Locations where " + field + " = 0", sqlcon))
                {
                    SqlDataReader dbr = cmd.ExecuteReader();
                    while (dbr.Read())
                    {
                        locationIds.Add(dbr.GetInt32(0));
                    }
                    dbr.Close();
                }

                foreach (int locationId in locationIds)
                {
                    int infrastructureId;
                    using (var cmd = new SqlCommand("insert into Infrastucture (connectiontype) VALUES (1); SELECT SCOPE_IDENTITY()", sqlcon))
                    {
                        // SCOPE_IDENTITY returns the id made by this insert in this scope as a
                        // decimal, so it goes through ToString and int.Parse to become an int.
                        infrastructureId = int.Parse(cmd.ExecuteScalar().ToString());
                        cmd.Dispose();
                    }

                    using (var cmd = new SqlCommand("UPDATE Locations SET " + field + " = @returnid WHERE locationid = @locid", sqlcon))
                    {
                        cmd.Parameters.AddWithValue("returnid", infrastructureId);
                        cmd.Parameters.AddWithValue("locid", locationId);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Keeps digits, '.', '_' and every character from ASCII 'A' through 'z', a range that also
        /// covers the few characters between 'Z' and 'a'. For example, "my file-1.txt" becomes
        /// "myfile1.txt".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            var sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'z' || (c == '.' || c == '_')))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops tab, newline, carriage return and space. For '\v' and '\f', break only leaves the
        /// switch, so they are appended and kept. For example, "a b\tc\f" becomes "abc\f". A null
        /// input throws at str.Length.
        /// </summary>
        public static string ExceptBlanks(string str)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                switch (c)
                {
                    case '\t':
                        continue;
                    case '\n':
                        continue;
                    case '\v':
                        break;
                    case '\f':
                        break;
                    case '\r':
                        continue;
                    case ' ':
                        continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The lookbehind stops a split before the first character. Each piece gets a trailing
        /// space, so "JalnoVio" becomes "JalnoVio " and "ID" becomes "I D ".
        /// </summary>
        public static string InsertSpaceOnUpperCase(string str)
        {
            // An empty input splits into one empty piece, so the result is a single space.
            string[] splitIt = Regex.Split(str, "(?<!^)(?=[A-Z])");
            var sb = new StringBuilder();
            foreach (string s in splitIt)
            {
                sb.Append(s);
                sb.Append(" ");
            }
            return sb.ToString();
        }
    }
}
