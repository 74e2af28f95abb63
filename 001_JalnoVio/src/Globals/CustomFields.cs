/*
 * A plain holder with five string properties named like the infracustomfield keys that
 * ReturnCustomFields reads; it has no logic and no database code.
 */
using System.Data.SqlClient;

namespace JalnoVio.Globals
{
    /// <summary>
    /// System Custom Fields
    /// </summary>
    public class CustomFields
    {
        #region Customfields

        public string infracustomfield1 { get; set; }
        public string infracustomfield2 { get; set; }
        public string infracustomfield3 { get; set; }
        public string infracustomfield4 { get; set; }
        public string infracustomfield5 { get; set; }

        #endregion
    }
}
