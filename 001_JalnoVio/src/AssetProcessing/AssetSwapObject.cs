/*
 * Plain data shapes with auto-properties and no logic: a swap request pairs two linked asset
 * bundles with optional flags and a mode string, and each bundle groups an asset record with its
 * group, location, route, type and infrastructure records.
 */
using JalnoVio.LocationProcessing;

namespace JalnoVio.AssetProcessing
{
    public class AssetSwapObject
    {
        public AssetLinked AssetA { get; set; }
        public AssetLinked AssetB { get; set; }

        /// <summary>
        /// These flags are nullable, so each Maintain flag can be true, false or null when not
        /// supplied; this class gives none of them a default.
        /// </summary>
        public bool? MaintainNotes { get; set; }

        public bool? MaintainLocation { get; set; }

        public bool? MaintainMedia { get; set; }

        /// <summary>
        /// Free text; nothing here restricts which values are accepted.
        /// </summary>
        public string WriteMode { get; set; }
    }

    public class AssetLinked
    {
        /// <summary>
        /// The property names are plural, but each holds a single object, not a collection.
        /// </summary>
        public AssetItem AssetItems { get; set; }

        public GroupItem GroupItems { get; set; }

        public LocationItem LocationItems { get; set; }

        public RouteItem RouteItems { get; set; }

        public AssetType AssetTypes { get; set; }

        public InfrastructureItem InfrastructureItems { get; set; }
    }

    public class AssetItem
    {
        public int AssetId { get; set; }

        /// <summary>
        /// This is a plain int, separate from the AssetType class; nothing in this file links the
        /// two.
        /// </summary>
        public int AssetType { get; set; }

        public int AssetLocation { get; set; }

        public string AssetCommonName { get; set; }

        public string AssetCode { get; set; }

        public string AssetSerial { get; set; }

        public string AssetInternalLocation { get; set; }

        public string AssetMake { get; set; }

        public string AssetModel { get; set; }

        public string AssetMac { get; set; }

        public string AssetNotes { get; set; }

        public int AssetInfrastructureId { get; set; }

        public string AssetMedia { get; set; }

        public string AssetsLinked { get; set; }
    }

    public class GroupItem
    {
        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public string GroupAddress { get; set; }

        public string GroupContact { get; set; }

        public string GroupContactTel { get; set; }
    }

    public class RouteItem
    {
        public int RouteId { get; set; }

        public string RouteName { get; set; }
    }

    public class AssetType
    {
        public int TypeId { get; set; }

        public string TypeName { get; set; }

        public string TypeValidation { get; set; }
    }
}
