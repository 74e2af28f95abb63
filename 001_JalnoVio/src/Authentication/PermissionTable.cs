using System;
using JalnoVio.Globals;
using System.Data.SqlClient;

namespace JalnoVio.Authentication
{
    /// <summary>
    /// The permission table is the single point of truth for the
    /// permission within the system the idea is that all permission 
    /// assignments and checks point back to this table so items can 
    /// be changed to translate the system easily
    /// </summary>
    public class PermissionTable
    {
        /// <summary>
        /// Id is the PermissionListTable row id. PermissionId is the value that group link lists
        /// and menu checks match against. Type holds the category, such as "Menu".
        /// </summary>
        public int Id { get; set; }
        public int PermissionId { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string GuiName { get; set; }
    }
}
