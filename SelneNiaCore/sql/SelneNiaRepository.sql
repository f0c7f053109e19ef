-- SelneNiaRepository: the repository database of SelneNia (tables, seed rows, stored procedures).
-- Plain T-SQL in GO-separated batches. Safe to run again: tables are created when missing, procedures are
-- dropped and created anew, the seed rows are inserted once.
-- Conventions: SDTI (registry of Server/Database/Table/Index/Partition objects) and analysis_state ids are chosen
-- by the client from id blocks (p_GetSDTIIDBlock, p_GetAnalysisStateIDBlock); -2000000001 is the "not applicable"
-- id; flags are tinyint 0/1; times are UTC.

IF DB_ID('SelneNiaRepository') IS NULL CREATE DATABASE SelneNiaRepository
GO

USE SelneNiaRepository
GO

IF OBJECT_ID('dbo.SDTI') IS NULL
CREATE TABLE dbo.SDTI
(
    ID int NOT NULL PRIMARY KEY,
    ServerID int NOT NULL,
    DatabaseID int NOT NULL,
    TableID int NOT NULL,
    IndexID int NOT NULL,
    PartitionID int NOT NULL,
    SqlID int NOT NULL,
    ServerVersion int NOT NULL,
    EngineEdition int NOT NULL,
    Name nvarchar(256) NULL,
    SchemaName nvarchar(256) NULL,
    IsSystem tinyint NOT NULL,
    IsClustered tinyint NOT NULL,
    IsAutomated tinyint NOT NULL,
    AnalysisState int NOT NULL,
    AuthenticationType int NULL,
    LoginName nvarchar(256) NULL,
    Password nvarchar(1024) NULL
)
GO

IF OBJECT_ID('dbo.analysis_state') IS NULL
CREATE TABLE dbo.analysis_state
(
    ID int NOT NULL PRIMARY KEY,
    TargetItemID int NOT NULL,
    WhenCounted datetime NULL,
    AvgFragPercent float NULL,
    AvgPages float NULL,
    AvgPageDensity float NULL,
    AvgRecordSize float NULL,
    CountPages bigint NULL
)
GO

IF OBJECT_ID('dbo.batch_log') IS NULL
CREATE TABLE dbo.batch_log
(
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description nvarchar(1024) NULL,
    ActionType int NOT NULL,
    BatchStart datetime NULL,
    BatchFinish datetime NULL,
    OwnerID int NOT NULL,
    DatabaseCount int NOT NULL,
    TableCount int NOT NULL,
    IndexCount int NOT NULL,
    PartitionCount int NOT NULL,
    IsScheduled tinyint NOT NULL,
    HasEscalation tinyint NOT NULL,
    Success tinyint NOT NULL,
    Details nvarchar(max) NULL,
    idPolicy int NOT NULL,
    QueueTime datetime NULL
)
GO

IF OBJECT_ID('dbo.activity_log') IS NULL
CREATE TABLE dbo.activity_log
(
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchID int NOT NULL,
    TargetItemID int NOT NULL,
    ActionType int NOT NULL,
    AnalysisStateStart int NOT NULL,
    AnalysisStateFinish int NOT NULL,
    ActualStart datetime NULL,
    ActualFinish datetime NULL,
    IsScheduled tinyint NOT NULL,
    IsEscalation tinyint NOT NULL,
    Success tinyint NOT NULL,
    Details nvarchar(max) NULL
)
GO

IF OBJECT_ID('dbo.ToDo') IS NULL
CREATE TABLE dbo.ToDo
(
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TargetItemID int NOT NULL,
    DetectedOn datetime NULL,
    Problem int NOT NULL,
    RecommendedAction int NOT NULL,
    idPolicy int NOT NULL
)
GO

IF OBJECT_ID('dbo.Policy') IS NULL
CREATE TABLE dbo.Policy
(
    idPolicy int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(256) NOT NULL,
    Description nvarchar(max) NULL,
    Created datetime NULL,
    LastModified datetime NULL,
    IsEnabled tinyint NOT NULL,
    SeverityLevel int NOT NULL,
    IsToDo tinyint NOT NULL,
    ResponseType int NOT NULL,
    AnalyzeType int NOT NULL,
    AnalyzeFrequencyType int NOT NULL,
    AnalyzeFrequencyEvery int NOT NULL,
    IsFragmentation tinyint NOT NULL,
    FragmentationThreshold float NOT NULL,
    IsScanDensity tinyint NOT NULL,
    ScanDensityThreshold float NOT NULL,
    IsMinPageCount tinyint NOT NULL,
    MinPageCount bigint NOT NULL,
    IsMaxPageCount tinyint NOT NULL,
    MaxPageCount bigint NOT NULL,
    IndexType int NOT NULL,
    IndexPriorityType int NOT NULL,
    OptimizeScope int NOT NULL,
    OptimizeTopX int NOT NULL,
    OptimizeTopPercent int NOT NULL,
    IsRebuildOnline tinyint NOT NULL,
    IsRebuildSortInTemp tinyint NOT NULL,
    PartitionResponse int NOT NULL,
    RevertResponse int NOT NULL,
    UpdateStatistics int NOT NULL,
    UpdateStatisticsWith int NOT NULL,
    UpdateStatisticsNumber int NOT NULL,
    UpdateStatisticsAutoRecompute tinyint NOT NULL,
    ScheduleType int NOT NULL,
    StartTime datetime NULL,
    IntervalMinutes int NOT NULL,
    OnSunday tinyint NOT NULL,
    OnMonday tinyint NOT NULL,
    OnTuesday tinyint NOT NULL,
    OnWednesday tinyint NOT NULL,
    OnThursday tinyint NOT NULL,
    OnFriday tinyint NOT NULL,
    OnSaturday tinyint NOT NULL,
    IsRestrictedToWindow tinyint NOT NULL,
    WindowStart datetime NULL,
    WindowEnd datetime NULL,
    IsForceStop tinyint NOT NULL,
    IsScheduled tinyint NOT NULL,
    CancelRCKAfterDelayDuration int NOT NULL,
    CancelRCKAfterDelayFreq int NOT NULL,
    EmailDefaultRecipient tinyint NOT NULL,
    SendEmailAlerts tinyint NOT NULL,
    AlertEmailAddresses nvarchar(max) NULL,
    LastAutoRun datetime NULL,
    NextAutoRun datetime NULL,
    LastRunSuccess tinyint NULL,
    LastSuccessfulRun datetime NULL
)
GO

IF OBJECT_ID('dbo.PolicyToSDTI') IS NULL
CREATE TABLE dbo.PolicyToSDTI
(
    idPolicy int NOT NULL,
    idTargetItem int NOT NULL,
    IsExcluded tinyint NOT NULL,
    IsFinal tinyint NOT NULL,
    RuleIndex int NOT NULL
)
GO

IF OBJECT_ID('dbo.PolicyToResourceCheck') IS NULL
CREATE TABLE dbo.PolicyToResourceCheck
(
    idPolicy int NOT NULL,
    idResourceCheck int NOT NULL,
    IsEnabled bit NOT NULL,
    Comparison tinyint NOT NULL,
    Value nvarchar(1024) NULL,
    UniqueIndex int NOT NULL
)
GO

IF OBJECT_ID('dbo.PolicyToAlert') IS NULL
CREATE TABLE dbo.PolicyToAlert
(
    idPolicy int NOT NULL,
    idAlert int NOT NULL,
    Email bit NOT NULL,
    EventLog bit NOT NULL,
    Value nvarchar(1024) NULL
)
GO

IF OBJECT_ID('dbo.ServerConfiguration') IS NULL
CREATE TABLE dbo.ServerConfiguration
(
    idSDTI int NOT NULL PRIMARY KEY,
    automationTestResult nvarchar(max) NULL
)
GO

IF OBJECT_ID('dbo.configuration') IS NULL
CREATE TABLE dbo.configuration
(
    LastModified datetime NULL,
    ServerPort int NOT NULL,
    Server nvarchar(256) NOT NULL,
    SchemaVersion int NOT NULL,
    LicenseKey nvarchar(1024) NULL,
    SDTIWatermark int NOT NULL,
    AnalysisStateWatermark int NOT NULL,
    AutoDiscover datetime NULL
)
GO

IF OBJECT_ID('dbo.applicationlicense') IS NULL
CREATE TABLE dbo.applicationlicense
(
    licenseid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    licensekey nvarchar(1024) NOT NULL,
    createdtm datetime NULL,
    createdby nvarchar(256) NULL
)
GO

IF OBJECT_ID('dbo.EmailAddresses') IS NULL
CREATE TABLE dbo.EmailAddresses
(
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EmailAddress nvarchar(256) NOT NULL
)
GO

IF OBJECT_ID('dbo.SMTPSettings') IS NULL
CREATE TABLE dbo.SMTPSettings
(
    ID int NOT NULL PRIMARY KEY,
    SenderEmail nvarchar(256) NULL,
    SenderName nvarchar(256) NULL,
    Server nvarchar(256) NULL,
    Port int NOT NULL,
    RequiresAuthentication tinyint NOT NULL,
    UserName nvarchar(256) NULL,
    Password nvarchar(1024) NULL,
    HTMLFormat tinyint NOT NULL,
    DefaultEmail nvarchar(256) NULL
)
GO

IF OBJECT_ID('dbo.AlertHistory') IS NULL
CREATE TABLE dbo.AlertHistory
(
    RecordID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AlertID int NOT NULL,
    AlertType int NOT NULL,
    AlertValue nvarchar(256) NULL,
    Details nvarchar(max) NULL,
    idPolicy int NOT NULL,
    PolicyName nvarchar(256) NULL,
    TargetItemID int NOT NULL,
    ActionType int NOT NULL,
    ServerName nvarchar(256) NULL,
    DatabaseName nvarchar(256) NULL,
    TableName nvarchar(256) NULL,
    IndexName nvarchar(256) NULL,
    PartitionNumber int NOT NULL,
    AlertDateTime datetime NOT NULL
)
GO

IF NOT EXISTS (SELECT * FROM dbo.configuration)
    INSERT INTO dbo.configuration (LastModified, ServerPort, Server, SchemaVersion, LicenseKey, SDTIWatermark,
        AnalysisStateWatermark, AutoDiscover)
    VALUES (GETUTCDATE(), 5280, '.', 310, '', 0, 0, '2000-01-01T02:00:00')
GO

IF NOT EXISTS (SELECT * FROM dbo.SMTPSettings)
    INSERT INTO dbo.SMTPSettings (ID, SenderEmail, SenderName, Server, Port, RequiresAuthentication, UserName,
        Password, HTMLFormat, DefaultEmail)
    VALUES (1, '', '', '', 0, 0, '', '', 0, '')
GO

-- PART_ROW (CentralDal.ReadPartition): the partition rows of the registry with their names and last analysis
IF OBJECT_ID('dbo.v_PartitionRow') IS NOT NULL DROP VIEW dbo.v_PartitionRow
GO

CREATE VIEW dbo.v_PartitionRow
AS
SELECT p.ID, p.ServerID, p.DatabaseID, p.TableID, p.IndexID, p.PartitionID, d.SqlID AS DatabaseSqlID,
    t.SqlID AS TableSqlID, i.SqlID AS IndexSqlID, p.SqlID, s.ServerVersion, s.EngineEdition, s.Name AS ServerName,
    d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName, p.Name, t.SchemaName, t.IsSystem,
    i.IsClustered, p.IsAutomated, p.AnalysisState,
    a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.AvgRecordSize, a.WhenCounted
FROM dbo.SDTI p
    INNER JOIN dbo.SDTI i ON i.ID = p.IndexID
    INNER JOIN dbo.SDTI t ON t.ID = p.TableID
    INNER JOIN dbo.SDTI d ON d.ID = p.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = p.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = p.AnalysisState
WHERE p.ID = p.PartitionID
GO

-- TABLE_ROW (CentralDal.ReadTable): the table rows of the registry with their names
IF OBJECT_ID('dbo.v_TableRow') IS NOT NULL DROP VIEW dbo.v_TableRow
GO

CREATE VIEW dbo.v_TableRow
AS
SELECT t.ID, t.ServerID, t.DatabaseID, t.TableID, d.SqlID AS DatabaseSqlID, t.SqlID, s.ServerVersion,
    s.EngineEdition, s.Name AS ServerName, d.Name AS DatabaseName, t.Name, t.SchemaName, t.IsSystem, t.IsAutomated
FROM dbo.SDTI t
    INNER JOIN dbo.SDTI d ON d.ID = t.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = t.ServerID
WHERE t.ID = t.TableID
GO

-- DB_ROW (CentralDal.ReadDatabase): the database rows of the registry with their server
IF OBJECT_ID('dbo.v_DatabaseRow') IS NOT NULL DROP VIEW dbo.v_DatabaseRow
GO

CREATE VIEW dbo.v_DatabaseRow
AS
SELECT d.ID, d.ServerID, d.DatabaseID, d.SqlID, s.ServerVersion, s.EngineEdition, s.Name AS ServerName,
    d.Name, d.IsSystem, d.IsAutomated, d.AnalysisState
FROM dbo.SDTI d
    INNER JOIN dbo.SDTI s ON s.ID = d.ServerID
WHERE d.ID = d.DatabaseID
GO

-- INDEX_ROW (CentralDal.ReadIndex): the index rows of the registry with their names and last analysis
IF OBJECT_ID('dbo.v_IndexRow') IS NOT NULL DROP VIEW dbo.v_IndexRow
GO

CREATE VIEW dbo.v_IndexRow
AS
SELECT i.ID, i.ServerID, i.DatabaseID, i.TableID, i.IndexID, d.SqlID AS DatabaseSqlID, t.SqlID AS TableSqlID,
    i.SqlID, s.ServerVersion, s.EngineEdition, s.Name AS ServerName, d.Name AS DatabaseName, t.Name AS TableName,
    i.Name, t.SchemaName, t.IsSystem, i.IsClustered, i.IsAutomated, i.AnalysisState,
    a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.AvgRecordSize, a.WhenCounted
FROM dbo.SDTI i
    INNER JOIN dbo.SDTI t ON t.ID = i.TableID
    INNER JOIN dbo.SDTI d ON d.ID = i.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = i.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
WHERE i.ID = i.IndexID
GO

IF OBJECT_ID('dbo.p_SelectConfiguration') IS NOT NULL DROP PROCEDURE dbo.p_SelectConfiguration
GO

CREATE PROCEDURE dbo.p_SelectConfiguration
AS
SELECT LastModified, ServerPort, Server, SchemaVersion, LicenseKey, SDTIWatermark, AnalysisStateWatermark,
    AutoDiscover
FROM dbo.configuration
GO

IF OBJECT_ID('dbo.p_SelectSchemaVersion') IS NOT NULL DROP PROCEDURE dbo.p_SelectSchemaVersion
GO

CREATE PROCEDURE dbo.p_SelectSchemaVersion
AS
SELECT SchemaVersion FROM dbo.configuration
GO

IF OBJECT_ID('dbo.p_UpdateConfigurationServer') IS NOT NULL DROP PROCEDURE dbo.p_UpdateConfigurationServer
GO

CREATE PROCEDURE dbo.p_UpdateConfigurationServer
    @Server nvarchar(256)
AS
UPDATE dbo.configuration SET Server = @Server, LastModified = GETUTCDATE()
GO

IF OBJECT_ID('dbo.p_GetSDTIIDBlock') IS NOT NULL DROP PROCEDURE dbo.p_GetSDTIIDBlock
GO

CREATE PROCEDURE dbo.p_GetSDTIIDBlock
    @NumIDs int
AS
DECLARE @Last int
BEGIN TRANSACTION
UPDATE dbo.configuration SET SDTIWatermark = SDTIWatermark + @NumIDs
SELECT @Last = SDTIWatermark FROM dbo.configuration
COMMIT TRANSACTION
SELECT @Last - @NumIDs + 1 AS FirstID
GO

IF OBJECT_ID('dbo.p_GetAnalysisStateIDBlock') IS NOT NULL DROP PROCEDURE dbo.p_GetAnalysisStateIDBlock
GO

CREATE PROCEDURE dbo.p_GetAnalysisStateIDBlock
    @NumIDs int
AS
DECLARE @Last int
BEGIN TRANSACTION
UPDATE dbo.configuration SET AnalysisStateWatermark = AnalysisStateWatermark + @NumIDs
SELECT @Last = AnalysisStateWatermark FROM dbo.configuration
COMMIT TRANSACTION
SELECT @Last - @NumIDs + 1 AS FirstID
GO

IF OBJECT_ID('dbo.p_GetServers') IS NOT NULL DROP PROCEDURE dbo.p_GetServers
GO

CREATE PROCEDURE dbo.p_GetServers
AS
SELECT s.ID, s.ServerID, s.ServerVersion, s.EngineEdition, s.Name, s.IsAutomated, s.AnalysisState,
    s.AuthenticationType, s.LoginName, s.Password
FROM dbo.SDTI s
WHERE s.ID = s.ServerID
ORDER BY s.Name
GO

IF OBJECT_ID('dbo.p_GetServer') IS NOT NULL DROP PROCEDURE dbo.p_GetServer
GO

CREATE PROCEDURE dbo.p_GetServer
    @ServerID int
AS
SELECT s.ID, s.ServerID, s.ServerVersion, s.EngineEdition, s.Name, s.IsAutomated, s.AnalysisState,
    s.AuthenticationType, s.LoginName, s.Password
FROM dbo.SDTI s
WHERE s.ID = s.ServerID
    AND s.ID = @ServerID
GO

IF OBJECT_ID('dbo.p_GetServerCount') IS NOT NULL DROP PROCEDURE dbo.p_GetServerCount
GO

CREATE PROCEDURE dbo.p_GetServerCount
AS
SELECT CAST(COUNT(*) AS int) FROM dbo.SDTI WHERE ID = ServerID
GO

IF OBJECT_ID('dbo.p_GetSDTI') IS NOT NULL DROP PROCEDURE dbo.p_GetSDTI
GO

CREATE PROCEDURE dbo.p_GetSDTI
    @ID int
AS
SELECT ID, ServerID, DatabaseID, TableID, IndexID, ServerVersion, EngineEdition, Name, SchemaName, IsAutomated,
    AnalysisState, AuthenticationType, LoginName, Password, PartitionID
FROM dbo.SDTI
WHERE ID = @ID
GO

IF OBJECT_ID('dbo.p_GetDatabases') IS NOT NULL DROP PROCEDURE dbo.p_GetDatabases
GO

CREATE PROCEDURE dbo.p_GetDatabases
    @ServerID int
AS
SELECT * FROM dbo.v_DatabaseRow d
WHERE d.ServerID = @ServerID
ORDER BY d.Name
GO

IF OBJECT_ID('dbo.p_GetDatabase') IS NOT NULL DROP PROCEDURE dbo.p_GetDatabase
GO

CREATE PROCEDURE dbo.p_GetDatabase
    @DatabaseID int
AS
SELECT * FROM dbo.v_DatabaseRow d
WHERE d.ID = @DatabaseID
GO

IF OBJECT_ID('dbo.p_GetDatabaseCount') IS NOT NULL DROP PROCEDURE dbo.p_GetDatabaseCount
GO

CREATE PROCEDURE dbo.p_GetDatabaseCount
AS
SELECT CAST(COUNT(*) AS int) FROM dbo.SDTI WHERE ID = DatabaseID
GO

IF OBJECT_ID('dbo.p_GetTables') IS NOT NULL DROP PROCEDURE dbo.p_GetTables
GO

CREATE PROCEDURE dbo.p_GetTables
    @DatabaseID int
AS
SELECT * FROM dbo.v_TableRow t
WHERE t.DatabaseID = @DatabaseID
ORDER BY t.SchemaName, t.Name
GO

IF OBJECT_ID('dbo.p_GetServerTables') IS NOT NULL DROP PROCEDURE dbo.p_GetServerTables
GO

CREATE PROCEDURE dbo.p_GetServerTables
    @ServerID int
AS
SELECT * FROM dbo.v_TableRow t
WHERE t.ServerID = @ServerID
ORDER BY t.DatabaseName, t.SchemaName, t.Name
GO

IF OBJECT_ID('dbo.p_GetTable') IS NOT NULL DROP PROCEDURE dbo.p_GetTable
GO

CREATE PROCEDURE dbo.p_GetTable
    @TableID int
AS
SELECT * FROM dbo.v_TableRow t
WHERE t.ID = @TableID
GO

IF OBJECT_ID('dbo.p_GetTableCount') IS NOT NULL DROP PROCEDURE dbo.p_GetTableCount
GO

CREATE PROCEDURE dbo.p_GetTableCount
AS
SELECT CAST(COUNT(*) AS int) FROM dbo.SDTI WHERE ID = TableID
GO

IF OBJECT_ID('dbo.p_GetAllIndexes') IS NOT NULL DROP PROCEDURE dbo.p_GetAllIndexes
GO

CREATE PROCEDURE dbo.p_GetAllIndexes
AS
SELECT * FROM dbo.v_IndexRow i
ORDER BY i.ID
GO

IF OBJECT_ID('dbo.p_GetIndexes') IS NOT NULL DROP PROCEDURE dbo.p_GetIndexes
GO

CREATE PROCEDURE dbo.p_GetIndexes
    @TableID int
AS
SELECT * FROM dbo.v_IndexRow i
WHERE i.TableID = @TableID
ORDER BY i.Name
GO

IF OBJECT_ID('dbo.p_GetDatabaseIndexes') IS NOT NULL DROP PROCEDURE dbo.p_GetDatabaseIndexes
GO

CREATE PROCEDURE dbo.p_GetDatabaseIndexes
    @DatabaseID int
AS
SELECT * FROM dbo.v_IndexRow i
WHERE i.DatabaseID = @DatabaseID
ORDER BY i.ID
GO

IF OBJECT_ID('dbo.p_GetServerIndexes') IS NOT NULL DROP PROCEDURE dbo.p_GetServerIndexes
GO

CREATE PROCEDURE dbo.p_GetServerIndexes
    @ServerID int
AS
SELECT * FROM dbo.v_IndexRow i
WHERE i.ServerID = @ServerID
ORDER BY i.ID
GO

IF OBJECT_ID('dbo.p_GetIndexesByIndexType') IS NOT NULL DROP PROCEDURE dbo.p_GetIndexesByIndexType
GO

CREATE PROCEDURE dbo.p_GetIndexesByIndexType
    @TableID int,
    @IsClustered tinyint
AS
SELECT * FROM dbo.v_IndexRow i
WHERE i.TableID = @TableID
    AND i.IsClustered = @IsClustered
ORDER BY i.Name
GO

IF OBJECT_ID('dbo.p_GetIndex') IS NOT NULL DROP PROCEDURE dbo.p_GetIndex
GO

CREATE PROCEDURE dbo.p_GetIndex
    @IndexID int
AS
SELECT * FROM dbo.v_IndexRow i
WHERE i.ID = @IndexID
GO

IF OBJECT_ID('dbo.p_GetIndexCount') IS NOT NULL DROP PROCEDURE dbo.p_GetIndexCount
GO

CREATE PROCEDURE dbo.p_GetIndexCount
AS
SELECT CAST(COUNT(*) AS int) FROM dbo.SDTI WHERE ID = IndexID
GO

IF OBJECT_ID('dbo.p_GetPartitions') IS NOT NULL DROP PROCEDURE dbo.p_GetPartitions
GO

CREATE PROCEDURE dbo.p_GetPartitions
    @IndexID int
AS
SELECT * FROM dbo.v_PartitionRow p
WHERE p.IndexID = @IndexID
ORDER BY p.SqlID
GO

IF OBJECT_ID('dbo.p_GetPartition') IS NOT NULL DROP PROCEDURE dbo.p_GetPartition
GO

CREATE PROCEDURE dbo.p_GetPartition
    @PartitionID int
AS
SELECT * FROM dbo.v_PartitionRow p
WHERE p.ID = @PartitionID
GO

IF OBJECT_ID('dbo.p_GetAllIndexesAndPartitions') IS NOT NULL DROP PROCEDURE dbo.p_GetAllIndexesAndPartitions
GO

CREATE PROCEDURE dbo.p_GetAllIndexesAndPartitions
AS
-- index rows (PartitionID = -2000000001) and partition rows (PartitionID = ID), each index before its partitions
SELECT p.ID, p.ServerID, p.DatabaseID, p.TableID, p.IndexID, p.PartitionID, d.SqlID AS DatabaseSqlID,
    t.SqlID AS TableSqlID, i.SqlID AS IndexSqlID, p.SqlID, s.ServerVersion, s.EngineEdition, s.Name AS ServerName,
    d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName, p.Name, t.SchemaName, t.IsSystem,
    i.IsClustered, p.IsAutomated, p.AnalysisState,
    a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.AvgRecordSize, a.WhenCounted
FROM dbo.SDTI p
    INNER JOIN dbo.SDTI i ON i.ID = p.IndexID
    INNER JOIN dbo.SDTI t ON t.ID = p.TableID
    INNER JOIN dbo.SDTI d ON d.ID = p.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = p.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = p.AnalysisState
WHERE p.ID = p.IndexID OR p.ID = p.PartitionID
ORDER BY p.IndexID, p.PartitionID
GO

IF OBJECT_ID('dbo.p_GetAllIndexesAndPartitionsForObject') IS NOT NULL DROP PROCEDURE dbo.p_GetAllIndexesAndPartitionsForObject
GO

CREATE PROCEDURE dbo.p_GetAllIndexesAndPartitionsForObject
    @ParentObjectID int
AS
SELECT p.ID, p.ServerID, p.DatabaseID, p.TableID, p.IndexID, p.PartitionID, d.SqlID AS DatabaseSqlID,
    t.SqlID AS TableSqlID, i.SqlID AS IndexSqlID, p.SqlID, s.ServerVersion, s.EngineEdition, s.Name AS ServerName,
    d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName, p.Name, t.SchemaName, t.IsSystem,
    i.IsClustered, p.IsAutomated, p.AnalysisState,
    a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.AvgRecordSize, a.WhenCounted
FROM dbo.SDTI p
    INNER JOIN dbo.SDTI i ON i.ID = p.IndexID
    INNER JOIN dbo.SDTI t ON t.ID = p.TableID
    INNER JOIN dbo.SDTI d ON d.ID = p.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = p.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = p.AnalysisState
WHERE (p.ID = p.IndexID OR p.ID = p.PartitionID)
    AND (p.ServerID = @ParentObjectID OR p.DatabaseID = @ParentObjectID OR p.TableID = @ParentObjectID
        OR p.IndexID = @ParentObjectID OR p.ID = @ParentObjectID)
ORDER BY p.IndexID, p.PartitionID
GO

IF OBJECT_ID('dbo.p_GetAllSDTI') IS NOT NULL DROP PROCEDURE dbo.p_GetAllSDTI
GO

CREATE PROCEDURE dbo.p_GetAllSDTI
AS
SELECT s.ID, s.ServerID, s.ServerVersion, s.EngineEdition, s.Name, s.IsAutomated, s.AnalysisState,
    s.AuthenticationType, s.LoginName, s.Password
FROM dbo.SDTI s
WHERE s.ID = s.ServerID
ORDER BY s.ID

SELECT * FROM dbo.v_DatabaseRow d
ORDER BY d.ID

SELECT * FROM dbo.v_TableRow t
ORDER BY t.ID

SELECT * FROM dbo.v_IndexRow i
ORDER BY i.ID

SELECT * FROM dbo.v_PartitionRow p
ORDER BY p.ID
GO

IF OBJECT_ID('dbo.p_InsertSDTI') IS NOT NULL DROP PROCEDURE dbo.p_InsertSDTI
GO

CREATE PROCEDURE dbo.p_InsertSDTI
    @ID int,
    @ServerID int,
    @DatabaseID int,
    @TableID int,
    @IndexID int,
    @PartitionID int,
    @SqlID int,
    @ServerVersion int,
    @EngineEdition int,
    @Name nvarchar(256),
    @SchemaName nvarchar(256),
    @IsSystem tinyint,
    @IsClustered tinyint,
    @IsAutomated tinyint,
    @AnalysisState int,
    @AuthenticationType int = NULL,
    @LoginName nvarchar(256) = NULL,
    @Password nvarchar(1024) = NULL
AS
IF @AnalysisState IS NULL SET @AnalysisState = -2000000001
IF EXISTS (SELECT * FROM dbo.SDTI WHERE ID = @ID)
    UPDATE dbo.SDTI
    SET ServerID = @ServerID, DatabaseID = @DatabaseID, TableID = @TableID, IndexID = @IndexID,
        PartitionID = @PartitionID, SqlID = @SqlID, ServerVersion = @ServerVersion, EngineEdition = @EngineEdition,
        Name = @Name, SchemaName = @SchemaName, IsSystem = @IsSystem, IsClustered = @IsClustered,
        IsAutomated = @IsAutomated, AnalysisState = @AnalysisState, AuthenticationType = @AuthenticationType,
        LoginName = @LoginName, Password = @Password
    WHERE ID = @ID
ELSE
    INSERT INTO dbo.SDTI (ID, ServerID, DatabaseID, TableID, IndexID, PartitionID, SqlID, ServerVersion,
        EngineEdition, Name, SchemaName, IsSystem, IsClustered, IsAutomated, AnalysisState, AuthenticationType,
        LoginName, Password)
    VALUES (@ID, @ServerID, @DatabaseID, @TableID, @IndexID, @PartitionID, @SqlID, @ServerVersion,
        @EngineEdition, @Name, @SchemaName, @IsSystem, @IsClustered, @IsAutomated, @AnalysisState,
        @AuthenticationType, @LoginName, @Password)
GO

IF OBJECT_ID('dbo.p_UpdateServerConfiguration') IS NOT NULL DROP PROCEDURE dbo.p_UpdateServerConfiguration
GO

CREATE PROCEDURE dbo.p_UpdateServerConfiguration
    @ID int,
    @AuthenticationType int,
    @LoginName nvarchar(256),
    @Password nvarchar(1024)
AS
UPDATE dbo.SDTI
SET AuthenticationType = @AuthenticationType, LoginName = @LoginName, Password = @Password
WHERE ID = @ID AND ID = ServerID
GO

IF OBJECT_ID('dbo.p_UpdateRegisteredServer') IS NOT NULL DROP PROCEDURE dbo.p_UpdateRegisteredServer
GO

CREATE PROCEDURE dbo.p_UpdateRegisteredServer
    @ID int,
    @ServerVersion int,
    @EngineEdition int
AS
UPDATE dbo.SDTI
SET ServerVersion = @ServerVersion, EngineEdition = @EngineEdition
WHERE ServerID = @ID
GO

IF OBJECT_ID('dbo.p_UpdateSDTIAnalysisState') IS NOT NULL DROP PROCEDURE dbo.p_UpdateSDTIAnalysisState
GO

CREATE PROCEDURE dbo.p_UpdateSDTIAnalysisState
    @ID int,
    @AnalysisState int
AS
UPDATE dbo.SDTI SET AnalysisState = @AnalysisState WHERE ID = @ID
GO

IF OBJECT_ID('dbo.p_DeleteSDTI') IS NOT NULL DROP PROCEDURE dbo.p_DeleteSDTI
GO

CREATE PROCEDURE dbo.p_DeleteSDTI
    @ID int
AS
-- the object and its descendants, with their analysis states
DELETE FROM dbo.analysis_state
WHERE TargetItemID IN (SELECT ID FROM dbo.SDTI WHERE ID = @ID OR ServerID = @ID OR DatabaseID = @ID OR TableID = @ID OR IndexID = @ID)
DELETE FROM dbo.SDTI WHERE ID = @ID OR ServerID = @ID OR DatabaseID = @ID OR TableID = @ID OR IndexID = @ID
GO

IF OBJECT_ID('dbo.p_DeleteSDTIByServerId') IS NOT NULL DROP PROCEDURE dbo.p_DeleteSDTIByServerId
GO

CREATE PROCEDURE dbo.p_DeleteSDTIByServerId
    @ServerID int
AS
-- the object and its descendants, with their analysis states
DELETE FROM dbo.analysis_state
WHERE TargetItemID IN (SELECT ID FROM dbo.SDTI WHERE ServerID = @ServerID)
DELETE FROM dbo.SDTI WHERE ServerID = @ServerID
GO

IF OBJECT_ID('dbo.p_DeleteSDTIByDatabaseId') IS NOT NULL DROP PROCEDURE dbo.p_DeleteSDTIByDatabaseId
GO

CREATE PROCEDURE dbo.p_DeleteSDTIByDatabaseId
    @DatabaseID int
AS
-- the object and its descendants, with their analysis states
DELETE FROM dbo.analysis_state
WHERE TargetItemID IN (SELECT ID FROM dbo.SDTI WHERE DatabaseID = @DatabaseID)
DELETE FROM dbo.SDTI WHERE DatabaseID = @DatabaseID
GO

IF OBJECT_ID('dbo.p_DeleteSDTIByTableId') IS NOT NULL DROP PROCEDURE dbo.p_DeleteSDTIByTableId
GO

CREATE PROCEDURE dbo.p_DeleteSDTIByTableId
    @TableID int
AS
-- the object and its descendants, with their analysis states
DELETE FROM dbo.analysis_state
WHERE TargetItemID IN (SELECT ID FROM dbo.SDTI WHERE TableID = @TableID)
DELETE FROM dbo.SDTI WHERE TableID = @TableID
GO

IF OBJECT_ID('dbo.p_InsertAnalysisState') IS NOT NULL DROP PROCEDURE dbo.p_InsertAnalysisState
GO

CREATE PROCEDURE dbo.p_InsertAnalysisState
    @ID int,
    @TargetItemID int,
    @WhenCounted datetime,
    @AvgFragPercent float,
    @AvgPages float,
    @AvgPageDensity float,
    @AvgRecordSize float,
    @CountPages bigint
AS
-- -2000000001 = no id was reserved for this state: nothing to store
IF @ID = -2000000001 RETURN
IF EXISTS (SELECT * FROM dbo.analysis_state WHERE ID = @ID)
    UPDATE dbo.analysis_state
    SET TargetItemID = @TargetItemID, WhenCounted = @WhenCounted, AvgFragPercent = @AvgFragPercent,
        AvgPages = @AvgPages, AvgPageDensity = @AvgPageDensity, AvgRecordSize = @AvgRecordSize,
        CountPages = @CountPages
    WHERE ID = @ID
ELSE
    INSERT INTO dbo.analysis_state (ID, TargetItemID, WhenCounted, AvgFragPercent, AvgPages, AvgPageDensity,
        AvgRecordSize, CountPages)
    VALUES (@ID, @TargetItemID, @WhenCounted, @AvgFragPercent, @AvgPages, @AvgPageDensity, @AvgRecordSize,
        @CountPages)
UPDATE dbo.SDTI SET AnalysisState = @ID WHERE ID = @TargetItemID
GO

IF OBJECT_ID('dbo.p_DeleteAnalysisStates') IS NOT NULL DROP PROCEDURE dbo.p_DeleteAnalysisStates
GO

CREATE PROCEDURE dbo.p_DeleteAnalysisStates
    @TargetItemID int
AS
DELETE FROM dbo.analysis_state WHERE TargetItemID = @TargetItemID
UPDATE dbo.SDTI SET AnalysisState = -2000000001 WHERE ID = @TargetItemID
GO

IF OBJECT_ID('dbo.p_InsertBatchLog') IS NOT NULL DROP PROCEDURE dbo.p_InsertBatchLog
GO

CREATE PROCEDURE dbo.p_InsertBatchLog
    @Description nvarchar(1024),
    @ActionType int,
    @BatchStart datetime,
    @BatchFinish datetime = NULL,
    @OwnerID int,
    @DatabaseCount int,
    @TableCount int,
    @IndexCount int,
    @PartitionCount int,
    @IsScheduled tinyint,
    @HasEscalation tinyint,
    @Success tinyint,
    @Details nvarchar(max) = NULL,
    @idPolicy int,
    @QueueTime datetime = NULL
AS
INSERT INTO dbo.batch_log (Description, ActionType, BatchStart, BatchFinish, OwnerID, DatabaseCount, TableCount,
    IndexCount, PartitionCount, IsScheduled, HasEscalation, Success, Details, idPolicy, QueueTime)
VALUES (@Description, @ActionType, @BatchStart, @BatchFinish, @OwnerID, @DatabaseCount, @TableCount,
    @IndexCount, @PartitionCount, @IsScheduled, @HasEscalation, @Success, @Details, @idPolicy, @QueueTime)
SELECT SCOPE_IDENTITY()
GO

IF OBJECT_ID('dbo.p_UpdateBatchLog') IS NOT NULL DROP PROCEDURE dbo.p_UpdateBatchLog
GO

CREATE PROCEDURE dbo.p_UpdateBatchLog
    @ID int,
    @Description nvarchar(1024),
    @BatchFinish datetime = NULL,
    @HasEscalation tinyint,
    @Success tinyint,
    @Details nvarchar(max) = NULL
AS
UPDATE dbo.batch_log
SET Description = @Description, BatchFinish = @BatchFinish, HasEscalation = @HasEscalation, Success = @Success,
    Details = @Details
WHERE ID = @ID
GO

IF OBJECT_ID('dbo.p_DeleteBatchLogsByOwnerID') IS NOT NULL DROP PROCEDURE dbo.p_DeleteBatchLogsByOwnerID
GO

CREATE PROCEDURE dbo.p_DeleteBatchLogsByOwnerID
    @OwnerID int
AS
DELETE FROM dbo.activity_log WHERE BatchID IN (SELECT ID FROM dbo.batch_log WHERE OwnerID = @OwnerID)
DELETE FROM dbo.batch_log WHERE OwnerID = @OwnerID
GO

IF OBJECT_ID('dbo.p_DeleteBatchLogs') IS NOT NULL DROP PROCEDURE dbo.p_DeleteBatchLogs
GO

CREATE PROCEDURE dbo.p_DeleteBatchLogs
    @TargetItemID int
AS
DELETE FROM dbo.activity_log WHERE TargetItemID = @TargetItemID
DELETE FROM dbo.activity_log WHERE BatchID IN (SELECT ID FROM dbo.batch_log WHERE OwnerID = @TargetItemID)
DELETE FROM dbo.batch_log WHERE OwnerID = @TargetItemID
GO

IF OBJECT_ID('dbo.p_DeleteBatchAndActivityLogs') IS NOT NULL DROP PROCEDURE dbo.p_DeleteBatchAndActivityLogs
GO

CREATE PROCEDURE dbo.p_DeleteBatchAndActivityLogs
    @ID int
AS
DELETE FROM dbo.activity_log WHERE BatchID = @ID
DELETE FROM dbo.batch_log WHERE ID = @ID
GO

IF OBJECT_ID('dbo.p_DeleteAllBatchAndActivityLogs') IS NOT NULL DROP PROCEDURE dbo.p_DeleteAllBatchAndActivityLogs
GO

CREATE PROCEDURE dbo.p_DeleteAllBatchAndActivityLogs
AS
DELETE FROM dbo.activity_log
DELETE FROM dbo.batch_log
GO

IF OBJECT_ID('dbo.p_InsertActivityLog') IS NOT NULL DROP PROCEDURE dbo.p_InsertActivityLog
GO

CREATE PROCEDURE dbo.p_InsertActivityLog
    @BatchID int,
    @TargetItemID int,
    @ActionType int,
    @AnalysisStateStart int,
    @AnalysisStateFinish int,
    @ActualStart datetime = NULL,
    @ActualFinish datetime = NULL,
    @IsScheduled tinyint,
    @IsEscalation tinyint,
    @Success tinyint,
    @Details nvarchar(max) = NULL
AS
INSERT INTO dbo.activity_log (BatchID, TargetItemID, ActionType, AnalysisStateStart, AnalysisStateFinish,
    ActualStart, ActualFinish, IsScheduled, IsEscalation, Success, Details)
VALUES (@BatchID, @TargetItemID, @ActionType, @AnalysisStateStart, @AnalysisStateFinish, @ActualStart,
    @ActualFinish, @IsScheduled, @IsEscalation, @Success, @Details)
-- a to-do item is done once its recommended action has run successfully on its object
IF @Success = 1
    DELETE FROM dbo.ToDo WHERE TargetItemID = @TargetItemID AND RecommendedAction = @ActionType
GO

IF OBJECT_ID('dbo.p_DeleteActivityLogsByTargetObject') IS NOT NULL DROP PROCEDURE dbo.p_DeleteActivityLogsByTargetObject
GO

CREATE PROCEDURE dbo.p_DeleteActivityLogsByTargetObject
    @TargetItemID int
AS
DELETE FROM dbo.activity_log WHERE TargetItemID = @TargetItemID
GO

IF OBJECT_ID('dbo.p_GetRecentBatchActivity') IS NOT NULL DROP PROCEDURE dbo.p_GetRecentBatchActivity
GO

CREATE PROCEDURE dbo.p_GetRecentBatchActivity
    @ActivityFilterResult int = -1,
    @ActivityFilterAction int = -1,
    @ActivityFilterType int = -1,
    @PolicyId int = -2000000001
AS
-- result: -1 any, 0 success, 1 failure, 2 running; action: -1 any or an ActionType;
-- type: -1 any, 0 manual, 1 policy runs (of @PolicyId unless it is -2000000001)
SELECT b.ID, b.Description, b.ActionType, b.BatchStart, b.BatchFinish, b.OwnerID, b.DatabaseCount,
    b.TableCount, b.IndexCount, b.IsScheduled, b.HasEscalation, b.Success, b.Details, b.idPolicy, b.QueueTime,
    s.ID AS ServerID, d.ID AS DatabaseID, t.ID AS TableID, i.ID AS IndexID,
    s.Name AS ServerName, d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName,
    pol.Name AS PolicyName, p.SqlID AS PartitionNumber, b.PartitionCount
FROM dbo.batch_log b
    LEFT OUTER JOIN dbo.SDTI o ON o.ID = b.OwnerID
    LEFT OUTER JOIN dbo.SDTI s ON s.ID = o.ServerID
    LEFT OUTER JOIN dbo.SDTI d ON d.ID = o.DatabaseID
    LEFT OUTER JOIN dbo.SDTI t ON t.ID = o.TableID
    LEFT OUTER JOIN dbo.SDTI i ON i.ID = o.IndexID
    LEFT OUTER JOIN dbo.SDTI p ON p.ID = o.PartitionID
    LEFT OUTER JOIN dbo.Policy pol ON pol.idPolicy = b.idPolicy
WHERE (@ActivityFilterResult = -1
        OR (@ActivityFilterResult = 0 AND b.BatchFinish IS NOT NULL AND b.Success = 1)
        OR (@ActivityFilterResult = 1 AND b.BatchFinish IS NOT NULL AND b.Success = 0)
        OR (@ActivityFilterResult = 2 AND b.BatchFinish IS NULL))
    AND (@ActivityFilterAction = -1 OR b.ActionType = @ActivityFilterAction)
    AND (@ActivityFilterType = -1
        OR (@ActivityFilterType = 0 AND b.idPolicy = -2000000001)
        OR (@ActivityFilterType = 1 AND b.idPolicy <> -2000000001
            AND (@PolicyId = -2000000001 OR b.idPolicy = @PolicyId)))
ORDER BY b.BatchStart DESC, b.ID DESC
GO

IF OBJECT_ID('dbo.p_GetRecentActivity') IS NOT NULL DROP PROCEDURE dbo.p_GetRecentActivity
GO

CREATE PROCEDURE dbo.p_GetRecentActivity
    @ActivityFilterSuccess int = -1,
    @ActivityFilterIsScheduled int = -1
AS
-- -1 = any; otherwise the Success and IsScheduled values (1 or 0) to show
SELECT l.ID, l.BatchID, l.TargetItemID, l.ActionType, l.AnalysisStateStart, l.AnalysisStateFinish,
    l.ActualStart, l.ActualFinish, l.IsScheduled, l.IsEscalation, l.Success, l.Details,
    x.ServerID, x.DatabaseID, x.TableID, x.IndexID,
    s.Name AS ServerName, d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName,
    a1.CountPages AS CountPagesBefore, a2.CountPages AS CountPagesAfter,
    ISNULL(a1.AvgFragPercent, -1.0) AS FragPercentBefore, a2.AvgFragPercent AS FragPercentAfter
FROM dbo.activity_log l
    LEFT OUTER JOIN dbo.SDTI x ON x.ID = l.TargetItemID
    LEFT OUTER JOIN dbo.SDTI s ON s.ID = x.ServerID
    LEFT OUTER JOIN dbo.SDTI d ON d.ID = x.DatabaseID
    LEFT OUTER JOIN dbo.SDTI t ON t.ID = x.TableID
    LEFT OUTER JOIN dbo.SDTI i ON i.ID = x.IndexID
    LEFT OUTER JOIN dbo.SDTI p ON p.ID = x.PartitionID
    LEFT OUTER JOIN dbo.analysis_state a1 ON a1.ID = l.AnalysisStateStart
    LEFT OUTER JOIN dbo.analysis_state a2 ON a2.ID = l.AnalysisStateFinish
WHERE (@ActivityFilterSuccess = -1 OR l.Success = @ActivityFilterSuccess)
    AND (@ActivityFilterIsScheduled = -1 OR l.IsScheduled = @ActivityFilterIsScheduled)
ORDER BY l.ActualStart DESC, l.ID DESC
GO

IF OBJECT_ID('dbo.p_GetRecentActivityForBatchID') IS NOT NULL DROP PROCEDURE dbo.p_GetRecentActivityForBatchID
GO

CREATE PROCEDURE dbo.p_GetRecentActivityForBatchID
    @GetBatchID int,
    @ActivityFilterResult int = -1,
    @ActivityFilterAction int = -1,
    @ActivityFilterType int = -1
AS
-- result: -1 any, 0 success, 1 failure; action: -1 any or an ActionType; type: -1 any, 0 manual, 1 scheduled
SELECT l.ID, l.BatchID, l.TargetItemID, l.ActionType, l.AnalysisStateStart, l.AnalysisStateFinish,
    l.ActualStart, l.ActualFinish, l.IsScheduled, l.IsEscalation, l.Success, l.Details,
    x.ServerID, x.DatabaseID, x.TableID, x.IndexID,
    s.Name AS ServerName, d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName,
    a1.CountPages AS CountPagesBefore, a2.CountPages AS CountPagesAfter,
    ISNULL(a1.AvgFragPercent, -1.0) AS FragPercentBefore, a2.AvgFragPercent AS FragPercentAfter,
    p.SqlID AS PartitionNumber
FROM dbo.activity_log l
    LEFT OUTER JOIN dbo.SDTI x ON x.ID = l.TargetItemID
    LEFT OUTER JOIN dbo.SDTI s ON s.ID = x.ServerID
    LEFT OUTER JOIN dbo.SDTI d ON d.ID = x.DatabaseID
    LEFT OUTER JOIN dbo.SDTI t ON t.ID = x.TableID
    LEFT OUTER JOIN dbo.SDTI i ON i.ID = x.IndexID
    LEFT OUTER JOIN dbo.SDTI p ON p.ID = x.PartitionID
    LEFT OUTER JOIN dbo.analysis_state a1 ON a1.ID = l.AnalysisStateStart
    LEFT OUTER JOIN dbo.analysis_state a2 ON a2.ID = l.AnalysisStateFinish
WHERE l.BatchID = @GetBatchID
    AND (@ActivityFilterResult = -1
        OR (@ActivityFilterResult = 0 AND l.Success = 1)
        OR (@ActivityFilterResult = 1 AND l.Success = 0))
    AND (@ActivityFilterAction = -1 OR l.ActionType = @ActivityFilterAction)
    AND (@ActivityFilterType = -1
        OR (@ActivityFilterType = 0 AND l.IsScheduled = 0)
        OR (@ActivityFilterType = 1 AND l.IsScheduled = 1))
ORDER BY l.ActualStart, l.ID
GO

IF OBJECT_ID('dbo.p_GetRecentActivityForIndex') IS NOT NULL DROP PROCEDURE dbo.p_GetRecentActivityForIndex
GO

CREATE PROCEDURE dbo.p_GetRecentActivityForIndex
    @indexID int
AS
SELECT l.ActualStart, l.ActionType, ISNULL(a2.AvgFragPercent, 0.0) AS AvgFragPercent,
    ISNULL(a2.AvgFragPercent, 0.0) - ISNULL(a1.AvgFragPercent, 0.0) AS FragChange,
    ISNULL(a2.CountPages, CAST(0 AS bigint)) AS CountPages,
    ISNULL(a2.CountPages, CAST(0 AS bigint)) - ISNULL(a1.CountPages, CAST(0 AS bigint)) AS PageChange
FROM dbo.activity_log l
    INNER JOIN dbo.SDTI x ON x.ID = l.TargetItemID
    LEFT OUTER JOIN dbo.analysis_state a1 ON a1.ID = l.AnalysisStateStart
    LEFT OUTER JOIN dbo.analysis_state a2 ON a2.ID = l.AnalysisStateFinish
WHERE x.IndexID = @indexID
ORDER BY l.ActualStart DESC, l.ID DESC
GO

IF OBJECT_ID('dbo.p_GetToDoList') IS NOT NULL DROP PROCEDURE dbo.p_GetToDoList
GO

CREATE PROCEDURE dbo.p_GetToDoList
AS
SELECT td.ID, x.ServerID, x.DatabaseID, x.TableID, x.IndexID, i.IsClustered, td.TargetItemID, td.DetectedOn,
    s.Name AS ServerName, d.Name AS DatabaseName, t.Name AS TableName, i.Name AS IndexName,
    td.Problem, td.RecommendedAction, td.idPolicy, pol.Name AS PolicyName, p.SqlID AS PartitionNumber
FROM dbo.ToDo td
    INNER JOIN dbo.SDTI x ON x.ID = td.TargetItemID
    INNER JOIN dbo.SDTI s ON s.ID = x.ServerID
    INNER JOIN dbo.SDTI d ON d.ID = x.DatabaseID
    INNER JOIN dbo.SDTI t ON t.ID = x.TableID
    INNER JOIN dbo.SDTI i ON i.ID = x.IndexID
    LEFT OUTER JOIN dbo.SDTI p ON p.ID = x.PartitionID
    LEFT OUTER JOIN dbo.Policy pol ON pol.idPolicy = td.idPolicy
ORDER BY td.Problem, td.DetectedOn DESC
GO

IF OBJECT_ID('dbo.p_AddToDo') IS NOT NULL DROP PROCEDURE dbo.p_AddToDo
GO

CREATE PROCEDURE dbo.p_AddToDo
    @TargetItemID int,
    @DetectedOn datetime,
    @Problem int,
    @RecommendedAction int,
    @idPolicy int
AS
-- one to-do entry per object: a new finding replaces the old one
DELETE FROM dbo.ToDo WHERE TargetItemID = @TargetItemID
INSERT INTO dbo.ToDo (TargetItemID, DetectedOn, Problem, RecommendedAction, idPolicy)
VALUES (@TargetItemID, @DetectedOn, @Problem, @RecommendedAction, @idPolicy)
SELECT SCOPE_IDENTITY()
GO

IF OBJECT_ID('dbo.p_InsertToDo') IS NOT NULL DROP PROCEDURE dbo.p_InsertToDo
GO

CREATE PROCEDURE dbo.p_InsertToDo
    @TargetItemID int,
    @DetectedOn datetime,
    @Problem int,
    @RecommendedAction int,
    @idPolicy int
AS
-- one to-do entry per object: a new finding replaces the old one
DELETE FROM dbo.ToDo WHERE TargetItemID = @TargetItemID
INSERT INTO dbo.ToDo (TargetItemID, DetectedOn, Problem, RecommendedAction, idPolicy)
VALUES (@TargetItemID, @DetectedOn, @Problem, @RecommendedAction, @idPolicy)
SELECT SCOPE_IDENTITY()
GO

IF OBJECT_ID('dbo.p_DeleteToDo') IS NOT NULL DROP PROCEDURE dbo.p_DeleteToDo
GO

CREATE PROCEDURE dbo.p_DeleteToDo
    @TargetItemID int
AS
DELETE FROM dbo.ToDo WHERE TargetItemID = @TargetItemID
GO

IF OBJECT_ID('dbo.p_DeleteAllToDo') IS NOT NULL DROP PROCEDURE dbo.p_DeleteAllToDo
GO

CREATE PROCEDURE dbo.p_DeleteAllToDo
AS
DELETE FROM dbo.ToDo
GO

IF OBJECT_ID('dbo.p_GetAllPolicies') IS NOT NULL DROP PROCEDURE dbo.p_GetAllPolicies
GO

CREATE PROCEDURE dbo.p_GetAllPolicies
AS
SELECT idPolicy, Name, Description, Created, LastModified, IsEnabled, SeverityLevel, IsToDo, ResponseType,
    AnalyzeType, AnalyzeFrequencyType, AnalyzeFrequencyEvery, IsFragmentation, FragmentationThreshold,
    IsScanDensity, ScanDensityThreshold, IsMinPageCount, MinPageCount, IsMaxPageCount, MaxPageCount,
    IndexType, IndexPriorityType, OptimizeScope, OptimizeTopX, OptimizeTopPercent, IsRebuildOnline,
    IsRebuildSortInTemp, PartitionResponse, RevertResponse, UpdateStatistics, UpdateStatisticsWith,
    UpdateStatisticsNumber, UpdateStatisticsAutoRecompute, ScheduleType, StartTime, IntervalMinutes,
    OnSunday, OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday, IsRestrictedToWindow,
    WindowStart, WindowEnd, IsForceStop, IsScheduled, LastAutoRun, NextAutoRun, CancelRCKAfterDelayDuration,
    CancelRCKAfterDelayFreq, EmailDefaultRecipient, SendEmailAlerts, AlertEmailAddresses
FROM dbo.Policy
ORDER BY Name
GO

IF OBJECT_ID('dbo.p_GetPolicy') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicy
GO

CREATE PROCEDURE dbo.p_GetPolicy
    @idPolicy int
AS
SELECT idPolicy, Name, Description, Created, LastModified, IsEnabled, SeverityLevel, IsToDo, ResponseType,
    AnalyzeType, AnalyzeFrequencyType, AnalyzeFrequencyEvery, IsFragmentation, FragmentationThreshold,
    IsScanDensity, ScanDensityThreshold, IsMinPageCount, MinPageCount, IsMaxPageCount, MaxPageCount,
    IndexType, IndexPriorityType, OptimizeScope, OptimizeTopX, OptimizeTopPercent, IsRebuildOnline,
    IsRebuildSortInTemp, PartitionResponse, RevertResponse, UpdateStatistics, UpdateStatisticsWith,
    UpdateStatisticsNumber, UpdateStatisticsAutoRecompute, ScheduleType, StartTime, IntervalMinutes,
    OnSunday, OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday, IsRestrictedToWindow,
    WindowStart, WindowEnd, IsForceStop, IsScheduled, LastAutoRun, NextAutoRun, CancelRCKAfterDelayDuration,
    CancelRCKAfterDelayFreq, EmailDefaultRecipient, SendEmailAlerts, AlertEmailAddresses
FROM dbo.Policy
WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_GetEnabledPolicies') IS NOT NULL DROP PROCEDURE dbo.p_GetEnabledPolicies
GO

CREATE PROCEDURE dbo.p_GetEnabledPolicies
AS
SELECT idPolicy, Name, Description, Created, LastModified, IsEnabled, SeverityLevel, IsToDo, ResponseType,
    AnalyzeType, AnalyzeFrequencyType, AnalyzeFrequencyEvery, IsFragmentation, FragmentationThreshold,
    IsScanDensity, ScanDensityThreshold, IsMinPageCount, MinPageCount, IsMaxPageCount, MaxPageCount,
    IndexType, IndexPriorityType, OptimizeScope, OptimizeTopX, OptimizeTopPercent, IsRebuildOnline,
    IsRebuildSortInTemp, PartitionResponse, RevertResponse, UpdateStatistics, UpdateStatisticsWith,
    UpdateStatisticsNumber, UpdateStatisticsAutoRecompute, ScheduleType, StartTime, IntervalMinutes,
    OnSunday, OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday, IsRestrictedToWindow,
    WindowStart, WindowEnd, IsForceStop, IsScheduled, LastAutoRun, NextAutoRun, CancelRCKAfterDelayDuration,
    CancelRCKAfterDelayFreq, EmailDefaultRecipient, SendEmailAlerts, AlertEmailAddresses
FROM dbo.Policy
WHERE IsEnabled = 1
ORDER BY Name
GO

IF OBJECT_ID('dbo.p_GetPolicyCountByName') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyCountByName
GO

CREATE PROCEDURE dbo.p_GetPolicyCountByName
    @Name nvarchar(256)
AS
SELECT CAST(COUNT(*) AS int) FROM dbo.Policy WHERE Name = @Name
GO

IF OBJECT_ID('dbo.p_GetPolicyCount') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyCount
GO

CREATE PROCEDURE dbo.p_GetPolicyCount
AS
SELECT CAST(COUNT(*) AS int) FROM dbo.Policy
GO

IF OBJECT_ID('dbo.p_InsertPolicy') IS NOT NULL DROP PROCEDURE dbo.p_InsertPolicy
GO

CREATE PROCEDURE dbo.p_InsertPolicy
    @Name nvarchar(256),
    @Description nvarchar(max) = NULL,
    @Created datetime = NULL,
    @LastModified datetime = NULL,
    @IsEnabled tinyint,
    @SeverityLevel int,
    @IsToDo tinyint,
    @ResponseType int,
    @AnalyzeType int,
    @AnalyzeFrequencyType int,
    @AnalyzeFrequencyEvery int,
    @IsFragmentation tinyint,
    @FragmentationThreshold float,
    @IsScanDensity tinyint,
    @ScanDensityThreshold float,
    @IsMinPageCount tinyint,
    @MinPageCount bigint,
    @IsMaxPageCount tinyint,
    @MaxPageCount bigint,
    @IndexType int,
    @IndexPriorityType int,
    @OptimizeScope int,
    @OptimizeTopX int,
    @OptimizeTopPercent int,
    @IsRebuildOnline tinyint,
    @IsRebuildSortInTemp tinyint,
    @PartitionResponse int,
    @RevertResponse int,
    @UpdateStatistics int,
    @UpdateStatisticsWith int,
    @UpdateStatisticsNumber int,
    @UpdateStatisticsAutoRecompute tinyint,
    @ScheduleType int,
    @StartTime datetime = NULL,
    @IntervalMinutes int,
    @OnSunday tinyint,
    @OnMonday tinyint,
    @OnTuesday tinyint,
    @OnWednesday tinyint,
    @OnThursday tinyint,
    @OnFriday tinyint,
    @OnSaturday tinyint,
    @IsRestrictedToWindow tinyint,
    @WindowStart datetime = NULL,
    @WindowEnd datetime = NULL,
    @IsForceStop tinyint,
    @IsScheduled tinyint,
    @CancelRCKAfterDelayDuration int,
    @CancelRCKAfterDelayFreq int,
    @EmailDefaultRecipient tinyint,
    @SendEmailAlerts tinyint,
    @AlertEmailAddresses nvarchar(max) = NULL
AS
INSERT INTO dbo.Policy (
    Name, Description, Created, LastModified, IsEnabled, SeverityLevel,
    IsToDo, ResponseType, AnalyzeType, AnalyzeFrequencyType, AnalyzeFrequencyEvery, IsFragmentation,
    FragmentationThreshold, IsScanDensity, ScanDensityThreshold, IsMinPageCount, MinPageCount, IsMaxPageCount,
    MaxPageCount, IndexType, IndexPriorityType, OptimizeScope, OptimizeTopX, OptimizeTopPercent,
    IsRebuildOnline, IsRebuildSortInTemp, PartitionResponse, RevertResponse, UpdateStatistics, UpdateStatisticsWith,
    UpdateStatisticsNumber, UpdateStatisticsAutoRecompute, ScheduleType, StartTime, IntervalMinutes, OnSunday,
    OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday,
    IsRestrictedToWindow, WindowStart, WindowEnd, IsForceStop, IsScheduled, CancelRCKAfterDelayDuration,
    CancelRCKAfterDelayFreq, EmailDefaultRecipient, SendEmailAlerts, AlertEmailAddresses)
VALUES (
    @Name, @Description, @Created, @LastModified, @IsEnabled, @SeverityLevel,
    @IsToDo, @ResponseType, @AnalyzeType, @AnalyzeFrequencyType, @AnalyzeFrequencyEvery, @IsFragmentation,
    @FragmentationThreshold, @IsScanDensity, @ScanDensityThreshold, @IsMinPageCount, @MinPageCount, @IsMaxPageCount,
    @MaxPageCount, @IndexType, @IndexPriorityType, @OptimizeScope, @OptimizeTopX, @OptimizeTopPercent,
    @IsRebuildOnline, @IsRebuildSortInTemp, @PartitionResponse, @RevertResponse, @UpdateStatistics, @UpdateStatisticsWith,
    @UpdateStatisticsNumber, @UpdateStatisticsAutoRecompute, @ScheduleType, @StartTime, @IntervalMinutes, @OnSunday,
    @OnMonday, @OnTuesday, @OnWednesday, @OnThursday, @OnFriday, @OnSaturday,
    @IsRestrictedToWindow, @WindowStart, @WindowEnd, @IsForceStop, @IsScheduled, @CancelRCKAfterDelayDuration,
    @CancelRCKAfterDelayFreq, @EmailDefaultRecipient, @SendEmailAlerts, @AlertEmailAddresses)
SELECT SCOPE_IDENTITY()
GO

IF OBJECT_ID('dbo.p_UpdatePolicy') IS NOT NULL DROP PROCEDURE dbo.p_UpdatePolicy
GO

CREATE PROCEDURE dbo.p_UpdatePolicy
    @idPolicy int,
    @Name nvarchar(256),
    @Description nvarchar(max) = NULL,
    @Created datetime = NULL,
    @LastModified datetime = NULL,
    @IsEnabled tinyint,
    @SeverityLevel int,
    @IsToDo tinyint,
    @ResponseType int,
    @AnalyzeType int,
    @AnalyzeFrequencyType int,
    @AnalyzeFrequencyEvery int,
    @IsFragmentation tinyint,
    @FragmentationThreshold float,
    @IsScanDensity tinyint,
    @ScanDensityThreshold float,
    @IsMinPageCount tinyint,
    @MinPageCount bigint,
    @IsMaxPageCount tinyint,
    @MaxPageCount bigint,
    @IndexType int,
    @IndexPriorityType int,
    @OptimizeScope int,
    @OptimizeTopX int,
    @OptimizeTopPercent int,
    @IsRebuildOnline tinyint,
    @IsRebuildSortInTemp tinyint,
    @PartitionResponse int,
    @RevertResponse int,
    @UpdateStatistics int,
    @UpdateStatisticsWith int,
    @UpdateStatisticsNumber int,
    @UpdateStatisticsAutoRecompute tinyint,
    @ScheduleType int,
    @StartTime datetime = NULL,
    @IntervalMinutes int,
    @OnSunday tinyint,
    @OnMonday tinyint,
    @OnTuesday tinyint,
    @OnWednesday tinyint,
    @OnThursday tinyint,
    @OnFriday tinyint,
    @OnSaturday tinyint,
    @IsRestrictedToWindow tinyint,
    @WindowStart datetime = NULL,
    @WindowEnd datetime = NULL,
    @IsForceStop tinyint,
    @IsScheduled tinyint,
    @CancelRCKAfterDelayDuration int,
    @CancelRCKAfterDelayFreq int,
    @EmailDefaultRecipient tinyint,
    @SendEmailAlerts tinyint,
    @AlertEmailAddresses nvarchar(max) = NULL
AS
UPDATE dbo.Policy
SET Name = @Name,
    Description = @Description,
    Created = @Created,
    LastModified = @LastModified,
    IsEnabled = @IsEnabled,
    SeverityLevel = @SeverityLevel,
    IsToDo = @IsToDo,
    ResponseType = @ResponseType,
    AnalyzeType = @AnalyzeType,
    AnalyzeFrequencyType = @AnalyzeFrequencyType,
    AnalyzeFrequencyEvery = @AnalyzeFrequencyEvery,
    IsFragmentation = @IsFragmentation,
    FragmentationThreshold = @FragmentationThreshold,
    IsScanDensity = @IsScanDensity,
    ScanDensityThreshold = @ScanDensityThreshold,
    IsMinPageCount = @IsMinPageCount,
    MinPageCount = @MinPageCount,
    IsMaxPageCount = @IsMaxPageCount,
    MaxPageCount = @MaxPageCount,
    IndexType = @IndexType,
    IndexPriorityType = @IndexPriorityType,
    OptimizeScope = @OptimizeScope,
    OptimizeTopX = @OptimizeTopX,
    OptimizeTopPercent = @OptimizeTopPercent,
    IsRebuildOnline = @IsRebuildOnline,
    IsRebuildSortInTemp = @IsRebuildSortInTemp,
    PartitionResponse = @PartitionResponse,
    RevertResponse = @RevertResponse,
    UpdateStatistics = @UpdateStatistics,
    UpdateStatisticsWith = @UpdateStatisticsWith,
    UpdateStatisticsNumber = @UpdateStatisticsNumber,
    UpdateStatisticsAutoRecompute = @UpdateStatisticsAutoRecompute,
    ScheduleType = @ScheduleType,
    StartTime = @StartTime,
    IntervalMinutes = @IntervalMinutes,
    OnSunday = @OnSunday,
    OnMonday = @OnMonday,
    OnTuesday = @OnTuesday,
    OnWednesday = @OnWednesday,
    OnThursday = @OnThursday,
    OnFriday = @OnFriday,
    OnSaturday = @OnSaturday,
    IsRestrictedToWindow = @IsRestrictedToWindow,
    WindowStart = @WindowStart,
    WindowEnd = @WindowEnd,
    IsForceStop = @IsForceStop,
    IsScheduled = @IsScheduled,
    CancelRCKAfterDelayDuration = @CancelRCKAfterDelayDuration,
    CancelRCKAfterDelayFreq = @CancelRCKAfterDelayFreq,
    EmailDefaultRecipient = @EmailDefaultRecipient,
    SendEmailAlerts = @SendEmailAlerts,
    AlertEmailAddresses = @AlertEmailAddresses
WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_UpdatePolicyRunTimes') IS NOT NULL DROP PROCEDURE dbo.p_UpdatePolicyRunTimes
GO

CREATE PROCEDURE dbo.p_UpdatePolicyRunTimes
    @idPolicy int,
    @LastAutoRun datetime = NULL,
    @NextAutoRun datetime = NULL
AS
UPDATE dbo.Policy SET LastAutoRun = @LastAutoRun, NextAutoRun = @NextAutoRun WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_UpdatePolicyOutcome') IS NOT NULL DROP PROCEDURE dbo.p_UpdatePolicyOutcome
GO

CREATE PROCEDURE dbo.p_UpdatePolicyOutcome
    @idPolicy int,
    @Success tinyint,
    @RunFinish datetime = NULL
AS
-- records a run's outcome; returns the last successful run (NULL = never)
UPDATE dbo.Policy SET LastRunSuccess = @Success WHERE idPolicy = @idPolicy
IF @Success = 1
    UPDATE dbo.Policy SET LastSuccessfulRun = ISNULL(@RunFinish, GETUTCDATE()) WHERE idPolicy = @idPolicy
SELECT LastSuccessfulRun FROM dbo.Policy WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_DeletePolicyAndTargets') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyAndTargets
GO

CREATE PROCEDURE dbo.p_DeletePolicyAndTargets
    @idPolicy int
AS
DELETE FROM dbo.PolicyToSDTI WHERE idPolicy = @idPolicy
DELETE FROM dbo.PolicyToResourceCheck WHERE idPolicy = @idPolicy
DELETE FROM dbo.PolicyToAlert WHERE idPolicy = @idPolicy
DELETE FROM dbo.Policy WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_GetPolicyToSDTIByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyToSDTIByPolicyId
GO

CREATE PROCEDURE dbo.p_GetPolicyToSDTIByPolicyId
    @idPolicy int
AS
SELECT idTargetItem, IsExcluded, IsFinal, RuleIndex FROM dbo.PolicyToSDTI WHERE idPolicy = @idPolicy ORDER BY RuleIndex
GO

IF OBJECT_ID('dbo.p_GetPolicyToSDTI') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyToSDTI
GO

CREATE PROCEDURE dbo.p_GetPolicyToSDTI
    @idPolicy int
AS
SELECT idPolicy, idTargetItem, IsExcluded, IsFinal, RuleIndex FROM dbo.PolicyToSDTI WHERE idPolicy = @idPolicy
ORDER BY RuleIndex
GO

IF OBJECT_ID('dbo.p_GetPolicyServerTargetsByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyServerTargetsByPolicyId
GO

CREATE PROCEDURE dbo.p_GetPolicyServerTargetsByPolicyId
    @idPolicy int
AS
SELECT DISTINCT s.Name
FROM dbo.PolicyToSDTI r
    INNER JOIN dbo.SDTI x ON x.ID = r.idTargetItem
    INNER JOIN dbo.SDTI s ON s.ID = x.ServerID
WHERE r.idPolicy = @idPolicy AND r.IsExcluded = 0
ORDER BY s.Name
GO

IF OBJECT_ID('dbo.p_InsertPolicyToSDTI') IS NOT NULL DROP PROCEDURE dbo.p_InsertPolicyToSDTI
GO

CREATE PROCEDURE dbo.p_InsertPolicyToSDTI
    @idPolicy int,
    @idSDTI int,
    @IsExcluded tinyint,
    @IsFinal tinyint,
    @RuleIndex int
AS
INSERT INTO dbo.PolicyToSDTI (idPolicy, idTargetItem, IsExcluded, IsFinal, RuleIndex)
VALUES (@idPolicy, @idSDTI, @IsExcluded, @IsFinal, @RuleIndex)
GO

IF OBJECT_ID('dbo.p_AppendPolicyRule') IS NOT NULL DROP PROCEDURE dbo.p_AppendPolicyRule
GO

CREATE PROCEDURE dbo.p_AppendPolicyRule
    @idPolicy int,
    @idSDTI int,
    @IsExcluded tinyint,
    @IsFinal tinyint
AS
DECLARE @RuleIndex int
SELECT @RuleIndex = MAX(RuleIndex) FROM dbo.PolicyToSDTI WHERE idPolicy = @idPolicy
IF @RuleIndex IS NULL
    SET @RuleIndex = 0
ELSE
    SET @RuleIndex = @RuleIndex + 1
INSERT INTO dbo.PolicyToSDTI (idPolicy, idTargetItem, IsExcluded, IsFinal, RuleIndex)
VALUES (@idPolicy, @idSDTI, @IsExcluded, @IsFinal, @RuleIndex)
GO

IF OBJECT_ID('dbo.p_DeletePolicyToSDTIByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToSDTIByPolicyId
GO

CREATE PROCEDURE dbo.p_DeletePolicyToSDTIByPolicyId
    @idPolicy int
AS
DELETE FROM dbo.PolicyToSDTI WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_DeletePolicyToSDTIByServerID') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToSDTIByServerID
GO

CREATE PROCEDURE dbo.p_DeletePolicyToSDTIByServerID
    @ServerID int
AS
-- rules on the object or on one of its descendants
DELETE FROM dbo.PolicyToSDTI
WHERE idTargetItem = @ServerID
    OR idTargetItem IN (SELECT ID FROM dbo.SDTI WHERE ServerID = @ServerID)
GO

IF OBJECT_ID('dbo.p_DeletePolicyToSDTIByDatabaseID') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToSDTIByDatabaseID
GO

CREATE PROCEDURE dbo.p_DeletePolicyToSDTIByDatabaseID
    @DatabaseID int
AS
-- rules on the object or on one of its descendants
DELETE FROM dbo.PolicyToSDTI
WHERE idTargetItem = @DatabaseID
    OR idTargetItem IN (SELECT ID FROM dbo.SDTI WHERE DatabaseID = @DatabaseID)
GO

IF OBJECT_ID('dbo.p_DeletePolicyToSDTIByTableID') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToSDTIByTableID
GO

CREATE PROCEDURE dbo.p_DeletePolicyToSDTIByTableID
    @TableID int
AS
-- rules on the object or on one of its descendants
DELETE FROM dbo.PolicyToSDTI
WHERE idTargetItem = @TableID
    OR idTargetItem IN (SELECT ID FROM dbo.SDTI WHERE TableID = @TableID)
GO

IF OBJECT_ID('dbo.p_DeletePolicyToSDTIByIndexID') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToSDTIByIndexID
GO

CREATE PROCEDURE dbo.p_DeletePolicyToSDTIByIndexID
    @IndexID int
AS
-- rules on the object or on one of its descendants
DELETE FROM dbo.PolicyToSDTI
WHERE idTargetItem = @IndexID
    OR idTargetItem IN (SELECT ID FROM dbo.SDTI WHERE IndexID = @IndexID)
GO

IF OBJECT_ID('dbo.p_GetPolicyToResourceCheckByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyToResourceCheckByPolicyId
GO

CREATE PROCEDURE dbo.p_GetPolicyToResourceCheckByPolicyId
    @idPolicy int
AS
SELECT idPolicy, idResourceCheck, IsEnabled, Comparison, Value, UniqueIndex
FROM dbo.PolicyToResourceCheck
WHERE idPolicy = @idPolicy
ORDER BY UniqueIndex
GO

IF OBJECT_ID('dbo.p_InsertPolicyToResourceCheck') IS NOT NULL DROP PROCEDURE dbo.p_InsertPolicyToResourceCheck
GO

CREATE PROCEDURE dbo.p_InsertPolicyToResourceCheck
    @idPolicy int,
    @idResourceCheck int,
    @Comparison tinyint,
    @IsEnabled bit,
    @Value nvarchar(1024) = NULL,
    @UniqueIndex int
AS
INSERT INTO dbo.PolicyToResourceCheck (idPolicy, idResourceCheck, IsEnabled, Comparison, Value, UniqueIndex)
VALUES (@idPolicy, @idResourceCheck, @IsEnabled, @Comparison, @Value, @UniqueIndex)
GO

IF OBJECT_ID('dbo.p_DeletePolicyToResourceCheckByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToResourceCheckByPolicyId
GO

CREATE PROCEDURE dbo.p_DeletePolicyToResourceCheckByPolicyId
    @idPolicy int
AS
DELETE FROM dbo.PolicyToResourceCheck WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_GetPolicyToAlertByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_GetPolicyToAlertByPolicyId
GO

CREATE PROCEDURE dbo.p_GetPolicyToAlertByPolicyId
    @idPolicy int
AS
SELECT idPolicy, idAlert, Email, EventLog, Value FROM dbo.PolicyToAlert WHERE idPolicy = @idPolicy ORDER BY idAlert
GO

IF OBJECT_ID('dbo.p_InsertPolicyToAlert') IS NOT NULL DROP PROCEDURE dbo.p_InsertPolicyToAlert
GO

CREATE PROCEDURE dbo.p_InsertPolicyToAlert
    @idPolicy int,
    @idAlert int,
    @Email bit,
    @EventLog bit,
    @Value nvarchar(1024) = NULL
AS
INSERT INTO dbo.PolicyToAlert (idPolicy, idAlert, Email, EventLog, Value)
VALUES (@idPolicy, @idAlert, @Email, @EventLog, @Value)
GO

IF OBJECT_ID('dbo.p_DeletePolicyToAlertByPolicyId') IS NOT NULL DROP PROCEDURE dbo.p_DeletePolicyToAlertByPolicyId
GO

CREATE PROCEDURE dbo.p_DeletePolicyToAlertByPolicyId
    @idPolicy int
AS
DELETE FROM dbo.PolicyToAlert WHERE idPolicy = @idPolicy
GO

IF OBJECT_ID('dbo.p_GetAllServerConfiguration') IS NOT NULL DROP PROCEDURE dbo.p_GetAllServerConfiguration
GO

CREATE PROCEDURE dbo.p_GetAllServerConfiguration
AS
SELECT idSDTI, automationTestResult FROM dbo.ServerConfiguration
GO

IF OBJECT_ID('dbo.p_InsertServerConfiguration') IS NOT NULL DROP PROCEDURE dbo.p_InsertServerConfiguration
GO

CREATE PROCEDURE dbo.p_InsertServerConfiguration
    @idSDTI int,
    @automationTestResult nvarchar(max) = NULL
AS
DELETE FROM dbo.ServerConfiguration WHERE idSDTI = @idSDTI
INSERT INTO dbo.ServerConfiguration (idSDTI, automationTestResult) VALUES (@idSDTI, @automationTestResult)
GO

IF OBJECT_ID('dbo.p_DeleteServerConfiguration') IS NOT NULL DROP PROCEDURE dbo.p_DeleteServerConfiguration
GO

CREATE PROCEDURE dbo.p_DeleteServerConfiguration
    @idSDTI int
AS
DELETE FROM dbo.ServerConfiguration WHERE idSDTI = @idSDTI
GO

IF OBJECT_ID('dbo.p_AddLicense') IS NOT NULL DROP PROCEDURE dbo.p_AddLicense
GO

CREATE PROCEDURE dbo.p_AddLicense
    @licensekey nvarchar(1024)
AS
INSERT INTO dbo.applicationlicense (licensekey, createdtm, createdby) VALUES (@licensekey, GETUTCDATE(), SUSER_SNAME())
GO

IF OBJECT_ID('dbo.p_RemoveLicense') IS NOT NULL DROP PROCEDURE dbo.p_RemoveLicense
GO

CREATE PROCEDURE dbo.p_RemoveLicense
    @licenseid int
AS
DELETE FROM dbo.applicationlicense WHERE licenseid = @licenseid
GO

IF OBJECT_ID('dbo.p_GetSMTPSettings') IS NOT NULL DROP PROCEDURE dbo.p_GetSMTPSettings
GO

CREATE PROCEDURE dbo.p_GetSMTPSettings
AS
SELECT SenderEmail, SenderName, Server, Port, RequiresAuthentication, UserName, Password, HTMLFormat, DefaultEmail
FROM dbo.SMTPSettings
WHERE ID = 1
GO

IF OBJECT_ID('dbo.p_UpdateSMTPSettings') IS NOT NULL DROP PROCEDURE dbo.p_UpdateSMTPSettings
GO

CREATE PROCEDURE dbo.p_UpdateSMTPSettings
    @SenderEmail nvarchar(256) = NULL,
    @SenderName nvarchar(256) = NULL,
    @Server nvarchar(256) = NULL,
    @Port int,
    @RequiresAuthentication tinyint,
    @UserName nvarchar(256) = NULL,
    @Password nvarchar(1024) = NULL,
    @HTMLFormat tinyint,
    @DefaultEmail nvarchar(256) = NULL
AS
IF EXISTS (SELECT * FROM dbo.SMTPSettings WHERE ID = 1)
    UPDATE dbo.SMTPSettings
    SET SenderEmail = @SenderEmail, SenderName = @SenderName, Server = @Server, Port = @Port,
        RequiresAuthentication = @RequiresAuthentication, UserName = @UserName, Password = @Password,
        HTMLFormat = @HTMLFormat, DefaultEmail = @DefaultEmail
    WHERE ID = 1
ELSE
    INSERT INTO dbo.SMTPSettings (ID, SenderEmail, SenderName, Server, Port, RequiresAuthentication, UserName,
        Password, HTMLFormat, DefaultEmail)
    VALUES (1, @SenderEmail, @SenderName, @Server, @Port, @RequiresAuthentication, @UserName, @Password,
        @HTMLFormat, @DefaultEmail)
GO

IF OBJECT_ID('dbo.p_InsertAlertHistory') IS NOT NULL DROP PROCEDURE dbo.p_InsertAlertHistory
GO

CREATE PROCEDURE dbo.p_InsertAlertHistory
    @AlertID int,
    @AlertType int,
    @AlertValue nvarchar(256) = NULL,
    @Details nvarchar(max) = NULL,
    @idPolicy int,
    @PolicyName nvarchar(256) = NULL,
    @TargetItemID int,
    @ActionType int,
    @AlertDateTime datetime
AS
-- the names of the target object are copied, so the history outlives the object
DECLARE @ServerName nvarchar(256)
DECLARE @DatabaseName nvarchar(256)
DECLARE @TableName nvarchar(256)
DECLARE @IndexName nvarchar(256)
DECLARE @PartitionNumber int
SET @ServerName = (SELECT s.Name FROM dbo.SDTI x INNER JOIN dbo.SDTI s ON s.ID = x.ServerID WHERE x.ID = @TargetItemID)
SET @DatabaseName = (SELECT d.Name FROM dbo.SDTI x INNER JOIN dbo.SDTI d ON d.ID = x.DatabaseID WHERE x.ID = @TargetItemID)
SET @TableName = (SELECT t.Name FROM dbo.SDTI x INNER JOIN dbo.SDTI t ON t.ID = x.TableID WHERE x.ID = @TargetItemID)
SET @IndexName = (SELECT i.Name FROM dbo.SDTI x INNER JOIN dbo.SDTI i ON i.ID = x.IndexID WHERE x.ID = @TargetItemID)
SET @PartitionNumber = (SELECT SqlID FROM dbo.SDTI WHERE ID = @TargetItemID AND ID = PartitionID)
IF @PartitionNumber IS NULL SET @PartitionNumber = 0
INSERT INTO dbo.AlertHistory (AlertID, AlertType, AlertValue, Details, idPolicy, PolicyName, TargetItemID, ActionType,
    ServerName, DatabaseName, TableName, IndexName, PartitionNumber, AlertDateTime)
VALUES (@AlertID, @AlertType, @AlertValue, @Details, @idPolicy, @PolicyName, @TargetItemID, @ActionType,
    @ServerName, @DatabaseName, @TableName, @IndexName, @PartitionNumber, @AlertDateTime)
SELECT SCOPE_IDENTITY()
GO

IF OBJECT_ID('dbo.p_GetAlertHistory') IS NOT NULL DROP PROCEDURE dbo.p_GetAlertHistory
GO

CREATE PROCEDURE dbo.p_GetAlertHistory
    @AlertType int = -1,
    @DateFrom datetime = NULL,
    @DateTo datetime = NULL
AS
-- @AlertType -1 = all types; NULL dates = no bound
SELECT RecordID, AlertID, AlertType, AlertValue, Details, idPolicy, PolicyName, TargetItemID, ActionType, ServerName,
    DatabaseName, TableName, IndexName, PartitionNumber, AlertDateTime
FROM dbo.AlertHistory
WHERE (@AlertType = -1 OR AlertType = @AlertType)
    AND (@DateFrom IS NULL OR AlertDateTime >= @DateFrom)
    AND (@DateTo IS NULL OR AlertDateTime <= @DateTo)
ORDER BY AlertDateTime DESC, RecordID DESC
GO

IF OBJECT_ID('dbo.p_DeleteAlertHistory') IS NOT NULL DROP PROCEDURE dbo.p_DeleteAlertHistory
GO

CREATE PROCEDURE dbo.p_DeleteAlertHistory
    @RecordID int
AS
DELETE FROM dbo.AlertHistory WHERE RecordID = @RecordID
GO

IF OBJECT_ID('dbo.p_DeleteAllAlertHistory') IS NOT NULL DROP PROCEDURE dbo.p_DeleteAllAlertHistory
GO

CREATE PROCEDURE dbo.p_DeleteAllAlertHistory
AS
DELETE FROM dbo.AlertHistory
GO

IF OBJECT_ID('dbo.rs_GetAllRegisteredObjects') IS NOT NULL DROP PROCEDURE dbo.rs_GetAllRegisteredObjects
GO

CREATE PROCEDURE dbo.rs_GetAllRegisteredObjects
    @ServerName nvarchar(256) = NULL
AS
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, i.Name AS IndexName,
    i.IsClustered, a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.WhenCounted
FROM dbo.SDTI i
    INNER JOIN dbo.SDTI t ON t.ID = i.TableID
    INNER JOIN dbo.SDTI d ON d.ID = i.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = i.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
WHERE i.ID = i.IndexID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
ORDER BY s.Name, d.Name, t.SchemaName, t.Name, i.Name
GO

IF OBJECT_ID('dbo.rs_GetFragmentationHistory') IS NOT NULL DROP PROCEDURE dbo.rs_GetFragmentationHistory
GO

CREATE PROCEDURE dbo.rs_GetFragmentationHistory
    @StartingDate datetime = NULL,
    @EndingDate datetime = NULL,
    @ServerName nvarchar(256) = NULL,
    @DatabaseName nvarchar(256) = NULL,
    @TableName nvarchar(256) = NULL,
    @MinPageCount bigint = 0
AS
-- every stored analysis of the indexes (and partitions) in the range, oldest first
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, i.Name AS IndexName,
    p.SqlID AS PartitionNumber, a.WhenCounted, a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.AvgRecordSize
FROM dbo.analysis_state a
    INNER JOIN dbo.SDTI x ON x.ID = a.TargetItemID
    INNER JOIN dbo.SDTI i ON i.ID = x.IndexID
    INNER JOIN dbo.SDTI t ON t.ID = x.TableID
    INNER JOIN dbo.SDTI d ON d.ID = x.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = x.ServerID
    LEFT OUTER JOIN dbo.SDTI p ON p.ID = x.PartitionID
WHERE (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
    AND (@DatabaseName IS NULL OR @DatabaseName = '' OR d.Name = @DatabaseName)
    AND (@TableName IS NULL OR @TableName = '' OR t.Name = @TableName)
    AND (@StartingDate IS NULL OR a.WhenCounted >= @StartingDate)
    AND (@EndingDate IS NULL OR a.WhenCounted <= @EndingDate)
    AND (@MinPageCount IS NULL OR a.CountPages >= @MinPageCount)
ORDER BY s.Name, d.Name, t.Name, i.Name, a.WhenCounted
GO

IF OBJECT_ID('dbo.rs_GetLinkedServers') IS NOT NULL DROP PROCEDURE dbo.rs_GetLinkedServers
GO

CREATE PROCEDURE dbo.rs_GetLinkedServers
    @StartingDate datetime = NULL,
    @EndingDate datetime = NULL,
    @ServerName nvarchar(256) = NULL,
    @MinPageCount bigint = 0
AS
-- one row per registered server: its objects and the state of its indexes analysed in the range
SELECT s.Name AS ServerName, s.ServerVersion, s.EngineEdition,
    COUNT(i.ID) AS IndexCount,
    SUM(a.CountPages) AS TotalPages,
    AVG(a.AvgFragPercent) AS AvgFragPercent,
    AVG(a.AvgPageDensity) AS AvgPageDensity,
    MAX(a.WhenCounted) AS LastAnalyzed
FROM dbo.SDTI s
    LEFT OUTER JOIN dbo.SDTI i ON i.ServerID = s.ID AND i.ID = i.IndexID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
        AND (@StartingDate IS NULL OR a.WhenCounted >= @StartingDate)
        AND (@EndingDate IS NULL OR a.WhenCounted <= @EndingDate)
        AND (@MinPageCount IS NULL OR a.CountPages >= @MinPageCount)
WHERE s.ID = s.ServerID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
GROUP BY s.Name, s.ServerVersion, s.EngineEdition
ORDER BY s.Name
GO

IF OBJECT_ID('dbo.rs_GetDatabaseProperties') IS NOT NULL DROP PROCEDURE dbo.rs_GetDatabaseProperties
GO

CREATE PROCEDURE dbo.rs_GetDatabaseProperties
    @ServerName nvarchar(256) = NULL
AS
SELECT s.Name AS ServerName, d.Name AS DatabaseName, d.SqlID AS DatabaseSqlID, d.IsSystem,
    COUNT(i.ID) AS IndexCount, SUM(a.CountPages) AS TotalPages, AVG(a.AvgFragPercent) AS AvgFragPercent
FROM dbo.SDTI d
    INNER JOIN dbo.SDTI s ON s.ID = d.ServerID
    LEFT OUTER JOIN dbo.SDTI i ON i.DatabaseID = d.ID AND i.ID = i.IndexID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
WHERE d.ID = d.DatabaseID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
GROUP BY s.Name, d.Name, d.SqlID, d.IsSystem
ORDER BY s.Name, d.Name
GO

IF OBJECT_ID('dbo.rs_GetTableProperties') IS NOT NULL DROP PROCEDURE dbo.rs_GetTableProperties
GO

CREATE PROCEDURE dbo.rs_GetTableProperties
    @ServerName nvarchar(256) = NULL,
    @MinPageCount bigint = 0
AS
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, t.IsSystem,
    COUNT(i.ID) AS IndexCount, SUM(a.CountPages) AS TotalPages, AVG(a.AvgFragPercent) AS AvgFragPercent
FROM dbo.SDTI t
    INNER JOIN dbo.SDTI d ON d.ID = t.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = t.ServerID
    LEFT OUTER JOIN dbo.SDTI i ON i.TableID = t.ID AND i.ID = i.IndexID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
WHERE t.ID = t.TableID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
GROUP BY s.Name, d.Name, t.SchemaName, t.Name, t.IsSystem
HAVING @MinPageCount IS NULL OR @MinPageCount <= 0 OR SUM(a.CountPages) >= @MinPageCount
ORDER BY s.Name, d.Name, t.SchemaName, t.Name
GO

IF OBJECT_ID('dbo.rs_GetIndexProperties') IS NOT NULL DROP PROCEDURE dbo.rs_GetIndexProperties
GO

CREATE PROCEDURE dbo.rs_GetIndexProperties
    @ServerName nvarchar(256) = NULL,
    @MinPageCount bigint = 0,
    @Clustered int = 0
AS
-- @Clustered 1 = clustered indexes, 0 = nonclustered indexes
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, i.Name AS IndexName,
    i.IsClustered, a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.AvgRecordSize, a.WhenCounted
FROM dbo.SDTI i
    INNER JOIN dbo.SDTI t ON t.ID = i.TableID
    INNER JOIN dbo.SDTI d ON d.ID = i.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = i.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
WHERE i.ID = i.IndexID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
    AND i.IsClustered = @Clustered
    AND (@MinPageCount IS NULL OR @MinPageCount <= 0 OR a.CountPages >= @MinPageCount)
ORDER BY s.Name, d.Name, t.SchemaName, t.Name, i.Name
GO

IF OBJECT_ID('dbo.rs_GetPartitionProperties') IS NOT NULL DROP PROCEDURE dbo.rs_GetPartitionProperties
GO

CREATE PROCEDURE dbo.rs_GetPartitionProperties
    @ServerName nvarchar(256) = NULL
AS
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, i.Name AS IndexName,
    p.SqlID AS PartitionNumber, a.CountPages, a.AvgFragPercent, a.AvgPageDensity, a.WhenCounted
FROM dbo.SDTI p
    INNER JOIN dbo.SDTI i ON i.ID = p.IndexID
    INNER JOIN dbo.SDTI t ON t.ID = p.TableID
    INNER JOIN dbo.SDTI d ON d.ID = p.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = p.ServerID
    LEFT OUTER JOIN dbo.analysis_state a ON a.ID = p.AnalysisState
WHERE p.ID = p.PartitionID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
ORDER BY s.Name, d.Name, t.SchemaName, t.Name, i.Name, p.SqlID
GO

IF OBJECT_ID('dbo.rs_GetAvgPageDensity') IS NOT NULL DROP PROCEDURE dbo.rs_GetAvgPageDensity
GO

CREATE PROCEDURE dbo.rs_GetAvgPageDensity
    @ServerName nvarchar(256) = NULL,
    @Clustered int = 0
AS
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, i.Name AS IndexName,
    i.IsClustered, a.AvgPageDensity, a.CountPages, a.WhenCounted
FROM dbo.SDTI i
    INNER JOIN dbo.SDTI t ON t.ID = i.TableID
    INNER JOIN dbo.SDTI d ON d.ID = i.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = i.ServerID
    INNER JOIN dbo.analysis_state a ON a.ID = i.AnalysisState
WHERE i.ID = i.IndexID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
    AND i.IsClustered = @Clustered
ORDER BY a.AvgPageDensity, s.Name, d.Name, t.Name, i.Name
GO

IF OBJECT_ID('dbo.rs_GetRowForwardingTablesOnly') IS NOT NULL DROP PROCEDURE dbo.rs_GetRowForwardingTablesOnly
GO

CREATE PROCEDURE dbo.rs_GetRowForwardingTablesOnly
    @ServerName nvarchar(256) = NULL
AS
-- tables without a clustered index (heaps), the only tables that can hold forwarded rows
SELECT s.Name AS ServerName, d.Name AS DatabaseName, t.SchemaName, t.Name AS TableName, t.IsSystem
FROM dbo.SDTI t
    INNER JOIN dbo.SDTI d ON d.ID = t.DatabaseID
    INNER JOIN dbo.SDTI s ON s.ID = t.ServerID
WHERE t.ID = t.TableID AND (@ServerName IS NULL OR @ServerName = '' OR s.Name = @ServerName)
    AND NOT EXISTS (SELECT * FROM dbo.SDTI c WHERE c.TableID = t.ID AND c.ID = c.IndexID AND c.IsClustered = 1)
ORDER BY s.Name, d.Name, t.SchemaName, t.Name
GO
