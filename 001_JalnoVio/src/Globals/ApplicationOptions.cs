/*
 * Maintains the route and asset-type lookup tables. Reads go through Data, while adds, saves and
 * deletes open their own SQL connections. Both delete methods first count the rows that still
 * refer to the entry and refuse with a warning unless the count is zero. Database errors are
 * caught and passed to AFWideSettings.GeneralErrorMessage, so callers see no exception from them.
 * Only the id checks in the delete methods and the type-name check in AddType throw to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Data.SqlClient;
using JalnoVio.AssetProcessing;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.Globals
{
    internal class ApplicationOptions
    {
        /// <summary>
        /// Turns each key/value pair from Data.GetRoutes into a RouteItem, with the key as RouteId
        /// and the value as RouteName, keeping the order GetRoutes yields.
        /// </summary>
        internal List<RouteItem> CollectRoutes()
        {
            var localData = new Data();

            var routes = localData.GetRoutes().ToList();

            return routes.Select(keyValuePair => new RouteItem
            {
                RouteId = keyValuePair.Key, 
                RouteName = keyValuePair.Value
            }).ToList();
        }

        internal void AddRoute(RouteItem routeItem)
        {
            try
            {
                // This throw lands in the catch below, so a null name shows the error message and
                // the method returns normally. An empty string is not rejected and is inserted.
                if (routeItem.RouteName == null) throw new Exception("Route item is null in Add Route");

                using (var dbconnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    dbconnection.Open();

                    using (var dbCommand = new SqlCommand("Insert into Routes (routename) values (@routename)", dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("routename", routeItem.RouteName);
                        dbCommand.ExecuteNonQuery();
                    }
                    dbconnection.Close();
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        internal void DeleteRoute(RouteItem routeItem)
        {
            // Thrown before the try, so a zero id reaches the caller as an exception rather than a
            // message.
            if (routeItem.RouteId == 0) throw new Exception("route id is 0 in Delete Route");

            // Starts as in use, so the route counts as free only when the count is read and is
            // exactly zero; any positive count blocks the delete.
            var gotData = true;
            try
            {
                using (var dbconnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    dbconnection.Open();
                    using (var dbCommand = new SqlCommand("select COUNT(*) from Locations where locationroute = @id", dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("id", routeItem.RouteId);
                        var dbDataReader = dbCommand.ExecuteReader();

                        dbDataReader.Read();

                        if (dbDataReader.HasRows && dbDataReader.GetInt32(0) == 0) gotData = false;
                        dbDataReader.Close();
                        dbCommand.Dispose();
                    }

                    if(gotData)
                    {
                        MessageBox.Show("Group is currently in use" + "\n\n" + "Remove all locations from the Group first", "Group Still In Use",
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Runs only after the usage check on the same open connection, so a route
                    // still set as any location's locationroute is kept.
                    using (var dbCommand = new SqlCommand("Delete from Routes where routeid = @id", dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("id", routeItem.RouteId);
                        dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        internal List<AssetType> CollectTypes()
        {
            return new Data().CollectTypes();
        }

        /// <summary>
        /// Stores the chosen validation fields as their enum numbers joined by commas, e.g. members
        /// valued 2 and 5 give "2,5". An empty list leaves the builder empty, and NULL is written
        /// instead.
        /// </summary>
        internal void SaveTypeValidationFields(List<Data.AssetValidationRequired> validationFields, int selectedType)
        {
            var validationString = new StringBuilder();

            if (validationFields.Count != 0)
            {
                foreach (var validationField in validationFields)
                {
                    validationString.Append((int)validationField);
                    validationString.Append(",");
                }
                // Removes the comma after the last number.
                validationString.Remove(validationString.Length - 1, 1);
            }

            try
            {
                using (var connection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    connection.Open();

                    using (
                        var command =
                            new
                                SqlCommand(
                                "UPDATE AssetTypes SET typefieldvalidation = @validationstring WHERE typeid = @id",
                                connection))
                    {
                        command.Parameters.AddWithValue("validationstring",
                                                        !string.IsNullOrWhiteSpace(validationString.ToString())
                                                            ? validationString.ToString()
                                                            : (object) DBNull.Value);
                        command.Parameters.AddWithValue("id", selectedType);
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        internal void AddType(AssetType assetType)
        {
            if (assetType.TypeName == null) throw new Exception("Asset item is null in Add Type");

            // Rejects a name containing a digit anywhere, e.g. "Pump2", with a warning and no
            // insert.
            if (System.Text.RegularExpressions.Regex.IsMatch(assetType.TypeName, "[0-9]"))
            {
                MessageBox.Show("Cannot use numbers in Asset Type Name", "Asset Type Name Error",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using (var dbconnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    dbconnection.Open();

                    using (
                        var dbCommand =
                            new
                                SqlCommand(
                                "Insert into AssetTypes (typename,typefieldvalidation) values (@typename,@typefieldvalidation)",
                                dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("typename", assetType.TypeName);
                        // New types start with AssetType and Location required. Joining enum
                        // members with a string writes their names, not their numbers.
                        dbCommand.Parameters.AddWithValue("typefieldvalidation", Data.AssetValidationRequired.AssetType + "," + Data.AssetValidationRequired.Location);
                        dbCommand.ExecuteNonQuery();
                    }
                    dbconnection.Close();
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        internal void DeleteType(AssetType assetType)
        {
            // Same check-then-delete order as DeleteRoute, counting Assets rows whose assettype is
            // this id. A zero id throws to the caller.
            if (assetType.TypeId == 0) throw new Exception("type id is 0 in Delete Type");

            var gotData = true;
            try
            {
                using (var dbconnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    dbconnection.Open();
                    using (var dbCommand = new SqlCommand("select COUNT(*) from Assets where assettype = @id", dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("id", assetType.TypeId);
                        var dbDataReader = dbCommand.ExecuteReader();

                        dbDataReader.Read();

                        if (dbDataReader.HasRows && dbDataReader.GetInt32(0) == 0) gotData = false;
                        dbDataReader.Close();
                        dbCommand.Dispose();
                    }

                    if(gotData)
                    {
                        MessageBox.Show("Type is currently in use" + "\n\n" + "Remove all assets from the Asset Type first", "Type Still In Use",
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    using (var dbCommand = new SqlCommand("Delete from AssetTypes where typeid = @id", dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("id", assetType.TypeId);
                        dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }
    }
}
