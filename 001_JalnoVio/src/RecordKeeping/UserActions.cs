using System;
using System.Data.SqlClient;
using JalnoVio.Globals;

namespace JalnoVio.RecordKeeping
{
    /// <summary>
    /// This class records user actions in the system via the 
    /// record database contact class method
    /// To use it create a userActions class
    /// pull out details you want
    /// and poke it into the RecordDatabaseContact method
    /// 
    /// A further method has been written to record user actions 
    /// that are of relevance to the account IE login etc
    /// This popluates the history trace table
    /// </summary>
    class UserActions
    {
        /// <summary>
        /// Id is never set in this class.
        /// </summary>
        public int Id { get; private set; }
        public int AfUser { get; set; }
        public string AfTable { get; set; }
        public int AfRecordId { get; set; }
        public string ChangeType { get; set; }
        public string OriginalData { get; set; }
        public string NewData { get; set; }
        public string RecordedAction { get; set; }

        /// <summary>
        /// Database contact to record user actions
        /// </summary>
        /// <param name="userActions"></param>
        internal static void RecordDatabaseContact(UserActions userActions)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                              "insert into DataActions " +
                              "(afuser, aftable, afrecordid, changetype, originaldata, newdata, timestamp) " +
                              "values " +
                              "(@afuser, @aftable, @afrecordid, @changetype, @originaldata, @newdata, @timestamp);", sqlConnection))
                    {

                        // A SqlParameter whose value is null counts as not supplied, and the
                        // insert fails. Null text fields therefore become "-". This changes the
                        // object that was passed in.
                        if (userActions.AfTable == null) userActions.AfTable = "-";
                        if (userActions.OriginalData == null) userActions.OriginalData = "-";
                        if (userActions.ChangeType == null) userActions.ChangeType = "-";
                        if (userActions.NewData == null) userActions.NewData = "-";

                        sqlCommand.Parameters.Add(new SqlParameter("afuser", userActions.AfUser));
                        sqlCommand.Parameters.Add(new SqlParameter("aftable", userActions.AfTable));
                        // An unset AfRecordId is stored as 0.
                        sqlCommand.Parameters.Add(new SqlParameter("afrecordid", userActions.AfRecordId));
                        sqlCommand.Parameters.Add(new SqlParameter("changetype", userActions.ChangeType));
                        sqlCommand.Parameters.Add(new SqlParameter("originaldata", userActions.OriginalData));
                        sqlCommand.Parameters.Add(new SqlParameter("newdata", userActions.NewData));
                        // The timestamp is local time from the machine running the program.
                        sqlCommand.Parameters.Add(new SqlParameter("timestamp", DateTime.Now));
                        sqlCommand.ExecuteNonQuery();
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, not thrown, so a failed audit write never stops the
                // caller's action.
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }
        }


        /// <summary>
        /// Records important user actions track
        /// at least the user and action needs to be supplied or 
        /// an exception is thrown
        /// </summary>
        /// <param name="userActions"></param>
        internal static void RecordUserHistoryAction(UserActions userActions)
        {
            // This check is outside the try, so the exception always reaches the caller. AfUser 0
            // is also the int default when it is left unset.
            if (userActions.AfUser == 0 || string.IsNullOrWhiteSpace(userActions.RecordedAction))
                throw new Exception("Method requires AfUser & Recorded Action");

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                        "insert into HistoryTrace "+
                        "(afuser, actionrecorded, timestamp) " +
                        "values " +
                        "(@afuser, @actionrecorded, @timestamp);", sqlConnection))
                    {
                        if(userActions.RecordedAction == null) userActions.RecordedAction = "-";

                        sqlCommand.Parameters.Add(new SqlParameter("afuser", userActions.AfUser));
                        sqlCommand.Parameters.Add(new SqlParameter("actionrecorded", userActions.RecordedAction));
                        sqlCommand.Parameters.Add(new SqlParameter("timestamp", DateTime.Now));
                        sqlCommand.ExecuteNonQuery();
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }
        }
    }
}
