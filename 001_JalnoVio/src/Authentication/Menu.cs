using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using JalnoVio.Globals;

namespace JalnoVio.Authentication
{
    /// <summary>
    /// The menu class sits inside the menu permission data
    /// it is also used to see what menu items a logged in user
    /// can see 
    /// 
    /// AllMenuItemsInSystem loops through all the menu items in the
    /// system so that the user can then be matched against to see what
    /// menu items they are allowed to see
    /// </summary>
    class Menu
    {
        public int Id { get; set; }
        public string MenuItemName { get; set; }
        public bool Visable { get; set; }

        /// <summary>
        /// Model details are collected and the logged in user
        /// menu items are added to a list
        /// 
        /// At the same time menu items not allowed are added with false
        /// </summary>
        /// <param name="userDetails"></param>
        /// <returns></returns>
        public List<Menu> CalculateMenuAccessForUser(User userDetails)
        {
            // Every menu item starts with Visable false, and only items matched by the user's
            // "Menu" permissions are set to true. The list returned always holds every menu item,
            // visible or not.
            List<Menu> allMenuItemsInSystem = AllMenuItemsInSystem();

            foreach (PermissionTable pt in userDetails.PermissionTable)
            {
                if (pt.Type == "Menu")
                {
                    // A menu item matches when its Id, filled from permissionid, equals the
                    // permission's PermissionId. Permission ids with no menu item are ignored, and
                    // a duplicate permission just sets the same flag again.
                    if (allMenuItemsInSystem.Exists(x => x.Id.Equals(pt.PermissionId)))
                    {
                        int idxFound = allMenuItemsInSystem.FindIndex(y => y.Id.Equals(pt.PermissionId));
                        allMenuItemsInSystem[idxFound].Visable = true;
                    }
                }
            }

            return allMenuItemsInSystem;
        }

        /// <summary>
        /// All menu items in the system are collected
        /// </summary>
        /// <returns></returns>
        private List<Menu> AllMenuItemsInSystem()
        {
            List<Menu> menuItems = new List<Menu>();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                         "select name, permissionid from PermissionListTable where type = 'Menu'", sqlConnection))
                    {
                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        while (reader.Read())
                        {
                            menuItems.Add(
                                new Menu()
                                {
                                    MenuItemName = reader.GetString(0),
                                    Id = reader.GetInt32(1),
                                    Visable = false
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a database error only the items read so far are returned, so the user may see
                // fewer menu items or none.
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return menuItems;
        }
    }
}
