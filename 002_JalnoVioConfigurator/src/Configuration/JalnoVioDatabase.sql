/*
    JalnoVio database schema and first-run seed rows.

    Run by the configurator (CreateNewDatabase) against the new, empty database through
    SMO ServerConnection.ExecuteNonQuery; GO separates the batches.

    Column names, types and the column order of every view come from the SQL in the client and
    the configurator: views read with SELECT * are read by position, so their column order must
    not change. Infrastucture is spelt as the code spells it.
*/

CREATE TABLE AfSystem (
    afkey nvarchar(50) NOT NULL PRIMARY KEY,
    afvalue nvarchar(max) NULL
);

CREATE TABLE Groups (
    groupid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    groupname nvarchar(255) NULL,
    groupaddress nvarchar(max) NULL,
    groupcontact nvarchar(255) NULL,
    groupcontacttel nvarchar(255) NULL
);

CREATE TABLE Routes (
    routeid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    routename nvarchar(255) NULL
);

CREATE TABLE AssetTypes (
    typeid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    typename nvarchar(255) NULL,
    typefieldvalidation nvarchar(255) NULL
);

CREATE TABLE Infrastucture (
    connectionid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    connectiontype int NULL,
    hostname nvarchar(255) NULL,
    password nvarchar(255) NULL,
    subnet nvarchar(255) NULL,
    routerhostname nvarchar(255) NULL,
    gateway nvarchar(255) NULL,
    wanaddress nvarchar(255) NULL,
    dialiernumber nvarchar(255) NULL,
    accountnumbertelco nvarchar(255) NULL,
    accountnumberlocal nvarchar(255) NULL,
    custmfield1 nvarchar(255) NULL,
    custmfield2 nvarchar(255) NULL,
    custmfield3 nvarchar(255) NULL
);

CREATE TABLE Locations (
    locationid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    groupid int NULL,
    locationame nvarchar(255) NULL,
    locationaddress nvarchar(max) NULL,
    locationtel nvarchar(255) NULL,
    locationcontactname nvarchar(255) NULL,
    locationcategory nvarchar(255) NULL,
    locationpostcode nvarchar(255) NULL,
    locationroute int NULL,
    locationinfrastructureid int NULL,
    locationinfrastructureid2 int NULL,
    locationinfrastructureid3 int NULL,
    locationinfrastructureid4 int NULL,
    numberinfrastructures int NULL
);

CREATE TABLE Assets (
    assetid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    assetcommonname nvarchar(255) NULL,
    assetcode nvarchar(255) NULL,
    assetserial nvarchar(255) NULL,
    assetinternallocation nvarchar(255) NULL,
    assetmake nvarchar(255) NULL,
    assetmodel nvarchar(255) NULL,
    assetmac nvarchar(255) NULL,
    assetnotes nvarchar(max) NULL,
    assettype int NULL,
    assetlocation int NULL,
    assetinfrastructureid int NULL,
    linkedmedia nvarchar(max) NULL,
    linkedassets nvarchar(max) NULL
);

CREATE TABLE Users (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    username nvarchar(255) NULL,
    password nvarchar(255) NULL,
    fullname nvarchar(255) NULL,
    permissiongroup int NULL,
    datecreated datetime NULL DEFAULT GETDATE(),
    lastlogon datetime NULL,
    enabled bit NULL,
    email nvarchar(255) NULL,
    locktogroup int NULL
);

CREATE TABLE PermissionGroups (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    groupname nvarchar(255) NULL,
    permissionlinklist nvarchar(max) NULL,
    description nvarchar(max) NULL
);

CREATE TABLE PermissionListTable (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    permissionid int NOT NULL,
    type nvarchar(50) NOT NULL,
    name nvarchar(255) NOT NULL,
    guiname nvarchar(255) NULL
);

/* tabletolock holds DatabaseLocks.AfTables, which AddWithValue sends as its int value. */
CREATE TABLE Locks (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tabletolock int NULL,
    recordtolock int NULL,
    lockedbyuser int NULL,
    dateoflock datetime NULL
);

CREATE TABLE DataActions (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    afuser int NULL,
    aftable nvarchar(255) NULL,
    afrecordid int NULL,
    changetype nvarchar(50) NULL,
    originaldata nvarchar(max) NULL,
    newdata nvarchar(max) NULL,
    [timestamp] datetime NULL
);

CREATE TABLE HistoryTrace (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    afuser int NULL,
    actionrecorded nvarchar(max) NULL,
    [timestamp] datetime NULL
);
GO

/*
    One row per asset, read by position (Data.OneAssetQuery, Data.populateGridAssetsWorker_DoWork,
    Search.bgSearch_DoWork). Column 12 is read by none of them.
*/
CREATE VIEW AfViewAssetLinked
AS
SELECT
    a.assetid,                  -- 0
    a.assetcommonname,          -- 1
    a.assetcode,                -- 2
    a.assetserial,              -- 3
    a.assetinternallocation,    -- 4
    a.assetmodel,               -- 5
    a.assetmake,                -- 6
    a.assetmac,                 -- 7
    a.assetnotes,               -- 8
    t.typename,                 -- 9
    l.locationame,              -- 10
    r.routename,                -- 11
    i.hostname,                 -- 12
    a.assetlocation AS locationid,  -- 13
    l.locationroute AS routeid,     -- 14
    a.assettype AS typeid,          -- 15
    l.locationcategory,         -- 16
    l.locationaddress,          -- 17
    l.locationtel,              -- 18
    l.locationcontactname,      -- 19
    l.locationpostcode,         -- 20
    g.groupname,                -- 21
    l.groupid,                  -- 22
    i.gateway,                  -- 23
    a.assetinfrastructureid,    -- 24
    a.linkedmedia,              -- 25
    a.linkedassets              -- 26
FROM Assets a
    LEFT JOIN AssetTypes t ON t.typeid = a.assettype
    LEFT JOIN Locations l ON l.locationid = a.assetlocation
    LEFT JOIN Routes r ON r.routeid = l.locationroute
    LEFT JOIN Groups g ON g.groupid = l.groupid
    LEFT JOIN Infrastucture i ON i.connectionid = a.assetinfrastructureid;
GO

/* One row per location, with its route name and its first infrastructure record. */
CREATE VIEW AfLocationLinkedGridView
AS
SELECT
    l.locationid,
    l.locationame,
    l.locationcategory,
    l.locationpostcode,
    r.routename,
    i.connectiontype,
    l.groupid
FROM Locations l
    LEFT JOIN Routes r ON r.routeid = l.locationroute
    LEFT JOIN Infrastucture i ON i.connectionid = l.locationinfrastructureid;
GO

/* One row per location, with its first infrastructure record (LocationData.Bgd_DoWork). */
CREATE VIEW AfLocationLinkedAllLocData
AS
SELECT
    l.locationame,
    l.locationaddress,
    l.locationtel,
    l.locationcontactname,
    l.locationcategory,
    l.locationpostcode,
    l.locationroute,
    i.connectiontype,
    i.hostname,
    i.password,
    i.subnet,
    i.routerhostname,
    i.gateway,
    i.wanaddress,
    i.dialiernumber,
    i.accountnumbertelco,
    i.accountnumberlocal,
    i.connectionid,
    l.locationid,
    l.locationinfrastructureid,
    l.locationinfrastructureid2,
    l.locationinfrastructureid3,
    l.locationinfrastructureid4,
    l.numberinfrastructures
FROM Locations l
    LEFT JOIN Infrastucture i ON i.connectionid = l.locationinfrastructureid;
GO

CREATE VIEW AfOneInfrastructure
AS
SELECT
    connectionid,
    connectiontype,
    password,
    hostname,
    subnet,
    routerhostname,
    gateway,
    wanaddress,
    dialiernumber,
    accountnumbertelco,
    accountnumberlocal,
    custmfield1,
    custmfield2,
    custmfield3
FROM Infrastucture;
GO

/*
    Settings. SaveDatabaseConfigurationItem only UPDATEs, so every key it writes needs a row.
    dbversion must equal AFWideSettings.CompatableDbVersion. masterpassword is set by the
    configurator once the database is created; the licence keys are set by the licence code.
    The custom field captions start empty (an empty caption hides its field) and not NULL,
    because closing the options window saves all five back and a NULL value cannot be sent.
    subgroupname is the caption of the Routes (sub group) lists and columns.
*/
INSERT INTO AfSystem (afkey, afvalue) VALUES ('dbversion', '0.0.4');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('masterpassword', NULL);
INSERT INTO AfSystem (afkey, afvalue) VALUES ('mediastoreurl', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('mediastoreuser', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('mediastorepass', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('subgroupname', 'Route');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('infracustomfield1', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('infracustomfield2', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('infracustomfield3', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('infracustomfield4', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('infracustomfield5', '');
INSERT INTO AfSystem (afkey, afvalue) VALUES ('licensekey', NULL);
INSERT INTO AfSystem (afkey, afvalue) VALUES ('licensedto', NULL);

/*
    Permissions. Menu rows are named after the side buttons' x:Name (AfMainWindow.xaml).
    Function rows are the ids the code checks: 4 application options (AfMainWindow),
    8 add/edit/delete assets (AfAssetListing, AfAssetAddEditForm), 9 add/edit/delete locations
    (AfLocationListing, AfLocationAddEditForm), 10 save groups (AfGroupAddEditForm).
    Names are also used as check box names in the permission form, so they are identifiers.
*/
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (1, 'Menu', 'BtnAssets', 'Assets');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (2, 'Menu', 'BtnLocations', 'Locations');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (3, 'Menu', 'BtnGroups', 'Groups');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (4, 'Function', 'ApplicationOptions', 'Application Options');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (5, 'Menu', 'BtnUserManagement', 'User Management');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (6, 'Menu', 'BtnPreferences', 'Preferences');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (8, 'Function', 'AssetAddEditDelete', 'Add, Edit and Delete Assets');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (9, 'Function', 'LocationAddEditDelete', 'Add, Edit and Delete Locations');
INSERT INTO PermissionListTable (permissionid, type, name, guiname) VALUES (10, 'Function', 'GroupAddEdit', 'Add and Edit Groups');

/*
    Group 10 is the default administrator group (Permission.DeleteOne refuses to delete it; the
    permission form locks the group named Administration). Its list is the comma list of
    permission ids that AfPermissionAddEditForm writes.
*/
SET IDENTITY_INSERT PermissionGroups ON;
INSERT INTO PermissionGroups (id, groupname, permissionlinklist, description)
    VALUES (10, 'Administration', '1,2,3,4,5,6,8,9,10', 'Default administrator group with every permission');
SET IDENTITY_INSERT PermissionGroups OFF;

/* First user: admin / admin (PasswordActions.EncryptPassword("admin")), no group lock. */
INSERT INTO Users (username, password, fullname, permissiongroup, datecreated, enabled, email, locktogroup)
    VALUES ('admin', '21-23-2F-29-7A-57-A5-A7-43-89-4A-0E-4A-80-1F-C3', 'Administrator', 10, GETDATE(), 1, NULL, -1);
GO
