using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SelneNiaCore
{
    /// <summary>
    /// The central data store for SelneNia
    /// </summary>
    /// <remarks>
    /// Since many objects do different things depending upon what 
    /// stage of processing SelneNia is currently in,
    /// any object stored here should be kept as simple as possible.
    /// </remarks>
    public class CentralDal
    {
        #region CONSTANTS - Stored Proc Names

        private const string ProcGetServerCount = "p_GetServerCount";
        private const string ProcGetServers = "p_GetServers";
        private const string ProcGetDatabaseCount = "p_GetDatabaseCount";
        private const string ProcGetDatabases = "p_GetDatabases";
        private const string ProcGetTableCount = "p_GetTableCount";
        private const string ProcGetTables = "p_GetTables";
        private const string ProcGetIndexCount = "p_GetIndexCount";
        private const string ProcGetIndexes = "p_GetIndexes";
        private const string ProcGetPartitions = "p_GetPartitions";
        private const string ProcGetPartition = "p_GetPartition";
        private const string ProcGetIndexesByIndexType = "p_GetIndexesByIndexType";
        private const string ProcGetAllIndexes = "p_GetAllIndexes";       
        private const string ProcGetAllIndexesAndPartitions = "p_GetAllIndexesAndPartitions";
        private const string ProcGetAllIndexesAndPartitionsForObject = "p_GetAllIndexesAndPartitionsForObject";
        private const string ProcGetDatabaseIndexes = "p_GetDatabaseIndexes";
        private const string ProcGetServerIndexes = "p_GetServerIndexes";
        private const string ProcGetServerTables = "p_GetServerTables";  
  
        /// <summary>
        /// Single-row lookups used by GetSDTI, GetServer, GetDatabase, GetTable and GetIndex. Each
        /// of those methods maps at most the first row returned and yields null when there is none.
        /// </summary>
        private const string ProcGetSDTI = "p_GetSDTI"; 
        private const string ProcGetServer = "p_GetServer";       
        private const string ProcGetDatabase = "p_GetDatabase";
        private const string ProcGetTable = "p_GetTable";
        private const string ProcGetIndex = "p_GetIndex";

        /// <summary>
        /// AddToDo runs ProcAddToDo with ExecuteScalar and treats only a decimal result as the new
        /// row's id.
        /// </summary>
        private const string ProcGetToDoList = "p_GetToDoList";
        private const string ProcGetRecentActivity = "p_GetRecentActivity";
        private const string ProcAddToDo = "p_AddToDo";
        
        /// <summary>
        /// This procedure returns several result sets in one call. GetAllSDTI reads up to five of
        /// them, in the order servers, databases, tables, indexes, partitions.
        /// </summary>
        private const string ProcGetAllSDTI = "p_GetAllSDTI";


        #region Persistent Activity 
        private const string ProcGetRecentActivityForBatchID = "p_GetRecentActivityForBatchID";

        private const string ProcGetRecentBatchActivity = "p_GetRecentBatchActivity";
        
        private const string ProcGetRecentActivityForIndex = "p_GetRecentActivityForIndex";
        
        #endregion

        #region Policies
        /// <summary>
        /// The two count procedures here back private overloads that throw unless the scalar comes
        /// back as a boxed int.
        /// </summary>
        private const string ProcGetAllPolicies = "p_GetAllPolicies";
        private const string ProcGetPolicy = "p_GetPolicy";
        private const string ProcGetPolicyCountByName = "p_GetPolicyCountByName";
        private const string ProcGetPolicyToSDTIByPolicyId = "p_GetPolicyToSDTIByPolicyId";
        private const string ProcGetPolicyServerTargetsByPolicyId = "p_GetPolicyServerTargetsByPolicyId";
        private const string ProcGetEnabledPolicies = "p_GetEnabledPolicies";
        private const string ProcGetPolicyCount = "p_GetPolicyCount";
        #endregion

        /// <summary>
        /// The verbatim @ prefix changes nothing for these names, because they contain no escape
        /// sequences. UpdateServerConfiguration and UpdateRegisteredServer use them, and both
        /// return the ExecuteNonQuery row count.
        /// </summary>
        private const string ProcUpdateServerConfiguration = @"p_UpdateServerConfiguration";
        private const string ProcUpdateRegisteredServer = @"p_UpdateRegisteredServer";
        #endregion

        #region 3.1 stuff
        /// <summary>
        /// Return the recent activity for one index.
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static List<IndexActivity> GetRecentActivityForIndex( int indexId, SqlConnection conn )
        {
            // Collects one IndexActivity per row returned for the index. If the procedure returns
            // no rows, the caller gets an empty list rather than null.
            List<IndexActivity> result = new List<IndexActivity>();
            // The connection is checked before any command is built. This overload neither opens
            // nor closes it, so its lifetime belongs to the caller.
            DAL.GeneralDal.ValidateConnection( conn );
            using( SqlCommand cmd = new SqlCommand( ProcGetRecentActivityForIndex, conn ) )
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // Commands in this class take their timeout from CoreGlobals.SqlCommandTimeout,
                // the report query in GetReportDS being the exception. Changing that global
                // therefore affects almost every call here.
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.Parameters.Add( "@indexID", SqlDbType.Int ).Value = indexId;

                using( SqlDataReader reader = cmd.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        // Column ordinals restart at 0 for each row. The layout is start time (0),
                        // action type (1), average fragmentation (2), fragmentation change (3),
                        // page count (4) and page change (5). Inserting a column in the procedure
                        // shifts every later field.
                        int j = 0;

                        IndexActivity item = new IndexActivity();
                        item.ActualStart = DAL.SQLHelpers.GetDateTime( reader, j++ );
                        // The integer is cast straight to DAL.ActionType. C# accepts any int in
                        // such a cast, so a value with no named member is stored as-is rather than
                        // rejected.
                        item.ActionType = (DAL.ActionType)DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.AvgFragPercent = DAL.SQLHelpers.GetDouble( reader, j++ );
                        item.FragChange = DAL.SQLHelpers.GetDouble( reader, j++ );
                        item.CountPages = DAL.SQLHelpers.GetInt64( reader, j++ );
                        item.PageChange = DAL.SQLHelpers.GetInt64( reader, j++ );
                        result.Add( item );
                    } // next
                }
            }

            return result;
        }
        #endregion

        #region Persistent Job Activity       
        /// <summary>
        /// Return all activity, optionally filtered by status and job type.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<JobActivity> GetRecentBatchActivity( string connectionString )
        {
            // Unfiltered shortcut. It passes -1 for the result, action and type filters and
            // -2000000001 as the policy id, then opens its own connection through the string
            // overload below.
            return GetRecentBatchActivity( -1, -1, -1, -2000000001, connectionString );
        }
        /// <summary>
        /// Return all activity, optionally filtered by status and job type.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<JobActivity> GetRecentBatchActivity( SqlConnection connection )
        {
            // Same defaults as the connection-string shortcut, but it runs on a connection the
            // caller already holds and leaves that connection open afterwards.
            return GetRecentBatchActivity( -1, -1, -1, -2000000001, connection );
        }
        /// <summary>
        /// Return all activity, optionally filtered by status and job type.
        /// </summary>
        /// <param name="activityFilterResult">Success, Failure, Running (or -1 for any)</param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<JobActivity> GetRecentBatchActivity( int activityFilterResult, int activityFilterAction, int activityFilterType, int policyId, string connectionString )
        {
            // Null is rejected before any connection object is created, so the caller gets an
            // ArgumentNullException that names the parameter.
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            // The connection exists only for this call. It is opened here, handed to the
            // connection overload, and disposed when the using block exits. By then the list has
            // been fully read, so the returned objects do not depend on the connection.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetRecentBatchActivity( activityFilterResult, activityFilterAction, activityFilterType, policyId, connection );
            }
        }
        /// <summary>
        /// Return all activity, optionally filtered by status and job type.
        /// </summary>
        /// <param name="activityFilterResult">Success, Failure, Running (or -1 for any)</param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<JobActivity> GetRecentBatchActivity( int activityFilterResult, int activityFilterAction, int activityFilterType, int policyId, SqlConnection connection )
        {
            List<JobActivity> result = new List<JobActivity>();
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcGetRecentBatchActivity, connection ) )
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                // All four filters are sent as Int parameters without change. What -1 or
                // -2000000001 select is decided inside the procedure, not in this method.
                cmd.Parameters.Add( "@ActivityFilterResult", SqlDbType.Int ).Value = activityFilterResult;
                cmd.Parameters.Add( "@ActivityFilterAction", SqlDbType.Int ).Value = activityFilterAction;
                cmd.Parameters.Add( "@ActivityFilterType", SqlDbType.Int ).Value = activityFilterType;
                cmd.Parameters.Add( "@PolicyId", SqlDbType.Int ).Value = policyId;
                using( SqlDataReader reader = cmd.ExecuteReader() )
                {

                    while( reader.Read() )
                    {
                        // Each row is read by position, 26 columns in all: id and description at
                        // 0–1, action type at 2, batch start and finish at 3–4, owner id and the
                        // database/table/index counts at 5–8, three flags at 9–11, details at 12,
                        // policy id at 13, queue time at 14, the four object ids at 15–18, their
                        // names at 19–22, policy name at 23, partition number at 24 and partition
                        // count at 25.
                        int j = 0;

                        JobActivity item = new JobActivity();

                        // The three filter values are copied from the arguments onto every item,
                        // not read from the row, so each JobActivity records which filter produced
                        // it. The policyId argument is not copied.
                        item.ResultsFilter = activityFilterResult;
                        item.ActionFilter = activityFilterAction;
                        item.TypeFilter = activityFilterType;

                        item.Id = DAL.SQLHelpers.GetInt32(reader, j++);

                        item.Description = DAL.SQLHelpers.GetString( reader, j++ );
                        item.ActionType = (DAL.ActionType)DAL.SQLHelpers.GetInt32( reader, j++ );


                        item.BatchStart = DAL.SQLHelpers.GetDateTime( reader, j++ );
                        item.BatchFinish = DAL.SQLHelpers.GetDateTime( reader, j++ );


                        item.OwnerId = DAL.SQLHelpers.GetInt32(reader, j++);
                        item.DatabaseCount = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.TableCount = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.IndexCount = DAL.SQLHelpers.GetInt32( reader, j++ );

                        // Columns 9, 10 and 11 are converted with DAL.SQLHelpers.ByteToBool rather
                        // than read as booleans directly.
                        item.IsScheduled = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.HasEscalations = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.Success = DAL.SQLHelpers.ByteToBool( reader, j++ );

                        item.Details = DAL.SQLHelpers.GetString( reader, j++ );

                        // Column 13 fills idPolicy from the row. It is separate from the policyId
                        // filter argument.
                        item.idPolicy = DAL.SQLHelpers.GetInt32( reader, j++ );

                        item.QueueTime = DAL.SQLHelpers.GetDateTime( reader, j++ );

                        item.ServerId = DAL.SQLHelpers.GetInt32(reader, j++);
                        item.DatabaseId = DAL.SQLHelpers.GetInt32(reader, j++);
                        item.TableId = DAL.SQLHelpers.GetInt32(reader, j++);
                        item.IndexId = DAL.SQLHelpers.GetInt32(reader, j++);


                        item.ServerName = DAL.SQLHelpers.GetString(reader, j++);
                        item.DatabaseName = DAL.SQLHelpers.GetString(reader, j++);
                        item.TableName = DAL.SQLHelpers.GetString(reader, j++);
                        item.IndexName = DAL.SQLHelpers.GetString(reader, j++);     
                           
                        item.PolicyName = DAL.SQLHelpers.GetString(reader, j++);

                        // Column 24 is read as an integer and stored as text, so a partition
                        // number of 3 becomes the string "3".
                        item.PartitionNumberString = DAL.SQLHelpers.GetInt32( reader, j++ ).ToString();
                        // The final column (25) is read without advancing j because nothing
                        // follows it. If a column is appended to the procedure, j++ must be added
                        // here before it is read.
                        item.PartitionCount = DAL.SQLHelpers.GetInt32( reader, j );

                        result.Add( item );
                    } // next
                }
            }

            return result;
        }
        #endregion

        #region Persistent Activity Log
        /// <summary>
        /// Get the activity for a particular batch ID
        /// </summary>
        /// <param name="batchID"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivityForBatchID( int batchID, string connectionString )
        {
            // Shortcut for one batch with no further filtering: the result, action and type
            // filters are passed as -1.
            return GetRecentActivityForBatchID( batchID, -1, -1, -1, connectionString );
        }
        /// <summary>
        /// Get the activity for a particular batch ID
        /// </summary>
        /// <param name="batchID"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivityForBatchID( int batchID, SqlConnection connection )
        {
            // Connection-holding variant of the shortcut above. The same -1 defaults are
            // forwarded, and the caller's connection stays open.
            return GetRecentActivityForBatchID( batchID, -1, -1, -1, connection );
        }
        /// <summary>
        /// Get the activity for a particular batch ID
        /// </summary>
        /// <param name="batchID"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivityForBatchID( int batchID, int activityFilterResult, int activityFilterAction, int activityFilterType, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            // A private connection is opened for this lookup only. It is closed when the using
            // block is left, after the list has been built.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetRecentActivityForBatchID( batchID, activityFilterResult, activityFilterAction, activityFilterType, connection );
            }

        }

        /// <summary>
        /// Get the activity for a particular batch ID
        /// </summary>
        /// <param name="batchID"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivityForBatchID( int batchID, int activityFilterResult, int activityFilterAction, int activityFilterType, SqlConnection connection )
        {
            List<ActivityLog> result = new List<ActivityLog>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcGetRecentActivityForBatchID, connection ) )
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                // Unlike the other procedures here, this one takes the batch id as @GetBatchID.
                // The three filter parameters use the same names as in GetRecentBatchActivity.
                cmd.Parameters.Add( "@GetBatchID", SqlDbType.Int ).Value = batchID;
                cmd.Parameters.Add( "@ActivityFilterResult", SqlDbType.Int ).Value = activityFilterResult;
                cmd.Parameters.Add( "@ActivityFilterAction", SqlDbType.Int ).Value = activityFilterAction;
                cmd.Parameters.Add( "@ActivityFilterType", SqlDbType.Int ).Value = activityFilterType;
                using( SqlDataReader reader = cmd.ExecuteReader() )
                {

                    while( reader.Read() )
                    {
                        // Rows carry 25 columns. Ids for the log entry, batch and target are at
                        // 0–2, action type at 3, analysis state before and after at 4–5, start and
                        // finish times at 6–7, three flags at 8–10 and details at 11. Object ids
                        // are at 12–15, object names at 16–19, page counts before and after at
                        // 20–21, fragmentation before and after at 22–23, and partition number at
                        // 24.
                        int j = 0;

                        ActivityLog item = new ActivityLog();

                        item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );

                        item.BatchId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.TargetItemId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.ActionType = ( DAL.ActionType )DAL.SQLHelpers.GetInt32( reader, j++ );
                        // AnalysisStateStart and AnalysisStateFinish are kept as raw integers,
                        // unlike ActionType, which is cast to an enum.
                        item.AnalysisStateStart = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.AnalysisStateFinish = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.ActualStart = DAL.SQLHelpers.GetDateTime( reader, j++ );
                        item.ActualFinish = DAL.SQLHelpers.GetDateTime( reader, j++ );
                        item.IsScheduled = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.IsEscalation = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.Success = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.Details = DAL.SQLHelpers.GetString( reader, j++ );

                        item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.TableName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.IndexName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.CountPagesBefore = DAL.SQLHelpers.GetInt64( reader, j++ );
                        item.CountPagesAfter = DAL.SQLHelpers.GetInt64( reader, j++ );
                        item.FragPercentBefore = DAL.SQLHelpers.GetDouble( reader, j++ );
                        item.FragPercentAfter = DAL.SQLHelpers.GetDouble( reader, j++ );
                        // The partition number is the last column, so j is not advanced after
                        // reading it.
                        item.PartitionNumber = DAL.SQLHelpers.GetInt32( reader, j );
                        // A stored partition number of 0 is reported as 1, so a row with 0 and a
                        // row with 1 both show partition 1. Any other value, including a negative
                        // one, is kept unchanged.
                        if( item.PartitionNumber == 0 )
                        {
                            item.PartitionNumber = 1;
                        }

                        result.Add( item );
                    } // next
                }
            }

            return result;
        }
        #endregion

        #region Server         

        #region GetServers
        /// <summary>
        /// Gets a list of all servers being monitored/engaged
        /// </summary>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>A filled list of servers</returns>
        public static List<Server> GetServers( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            // Opens a connection for this one listing. It is disposed once the delegated call has
            // returned the finished list.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetServers( connection );
            }
        }
        #endregion

        #region GetServers
        /// <summary>
        /// Gets a list of all servers being monitored/engaged
        /// </summary>
        /// <param name="connection">The database connection</param>
        /// <returns>A filled list of servers</returns>
        public static List<Server> GetServers( SqlConnection connection )
        {
            // Builds one Server per row with ReadServer. GetServer and the first result set of
            // GetAllSDTI use the same mapper, so all three procedures must return server columns
            // in the same order.
            List<Server> items = new List<Server>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetServers, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Server item = ReadServer( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }
        #endregion

        /// <summary>
        /// Looks up one server by id on a connection opened just for this call. Null is passed
        /// through when the server is not found.
        /// </summary>
        public static Server GetServer( int serverId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetServer( serverId, connection );
            }
        }

        /// <summary>
        /// Returns the server for the id, or null when the procedure returns no rows. If more than
        /// one row comes back, only the first is mapped; the rest are discarded when the reader is
        /// disposed.
        /// </summary>
        public static Server GetServer( int serverId, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetServer, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@ServerID", SqlDbType.Int ).Value = serverId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    if( reader.Read() )
                    {
                        return ReadServer( reader );
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps one server row by position: id (0), server id (1), version (2), engine edition (3),
        /// name (4), automated flag (5), analysis state (6), authentication type (7), login (8) and
        /// stored password (9). GetServers, GetServer and GetAllSDTI all share it.
        /// </summary>
        private static Server ReadServer( SqlDataReader reader )
        {
            Server item = new Server();
            int j = 0;
            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            // Version and edition are stored as integers and cast to the DAL enum types. Undefined
            // values are kept as-is, because enum casts in C# do not validate.
            item.ServerVersion = (DAL.ServerVersionType)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = (DAL.EngineEdition)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.AnalysisState = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.AuthenticationType = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.LoginName = DAL.SQLHelpers.GetString( reader, j++ );
            // The password column goes through EncryptionHelper.QuickDecrypt only when it is
            // non-empty, so an empty stored password stays empty. UpdateServerConfiguration
            // applies QuickEncrypt under the same empty-string rule, so the read and write
            // directions match.
            string temp = DAL.SQLHelpers.GetString( reader, j++ );
            if( temp != "" )
            {
                temp = EncryptionHelper.QuickDecrypt( temp );
            }
            item.Password = temp;

            return item;
        }

        #region GetServerCount
        /// <summary>
        /// Get the number of servers being monitored/engaged
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>The number of servers</returns>
        public static int GetServerCount( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            // Opens a connection only long enough to run the count.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetServerCount( connection );
            }
        }
        #endregion

        #region GetServerCount
        /// <summary>
        /// Get the number of servers being monitored/engaged
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>The number of servers</returns>
        public static int GetServerCount( SqlConnection connection )
        {
            // Returns the scalar from the count procedure. The cast is an unboxing conversion, so
            // it succeeds only when the first column of the first row is a boxed int. A null
            // result (no rows), DBNull or another numeric type such as long makes it throw instead
            // of returning 0.
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetServerCount, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                return (int)command.ExecuteScalar();
            }
        }
        #endregion
        #endregion

        #region SDTI
        /// <summary>
        /// Maps one registered-object row into a DAL.SDTIRecord using 15 positional columns. The id
        /// and the server/database/table/index ids are at 0–4, version and edition at 5–6, name and
        /// schema at 7–8, automated flag at 9 and analysis state at 10. Authentication type, login
        /// and password are at 11–13, and partition id at 14.
        /// </summary>
        private static DAL.SDTIRecord ReadSDTI( SqlDataReader reader )
        {
            DAL.SDTIRecord item = new DAL.SDTIRecord();
            int j = 0;
            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerVersion = ( DAL.ServerVersionType )DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = ( DAL.EngineEdition )DAL.SQLHelpers.GetInt32( reader, j++ );
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.SchemaName = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.AnalysisState = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.AuthenticationType = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.LoginName = DAL.SQLHelpers.GetString( reader, j++ );
            // Same password handling as ReadServer: only a non-empty value is passed to
            // EncryptionHelper.QuickDecrypt.
            string temp = DAL.SQLHelpers.GetString( reader, j++ );
            if( temp != "" )
            {
                temp = EncryptionHelper.QuickDecrypt( temp );
            }
            item.Password = temp;
            item.PartitionId = DAL.SQLHelpers.GetInt32( reader, j++ );


            return item;
        }

        /// <summary>
        /// Fetches one registered-object record by id on its own connection.
        /// </summary>
        public static DAL.SDTIRecord GetSDTI( int Id, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetSDTI( Id, connection );
            }
        }

        /// <summary>
        /// Maps only the first row returned and returns null when the procedure yields none.
        /// </summary>
        public static DAL.SDTIRecord GetSDTI( int Id, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetSDTI, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@ID", SqlDbType.Int ).Value = Id;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    if( reader.Read() )
                    {
                        return ReadSDTI( reader );
                    }
                    return null;
                }
            }
        }
        #endregion SDTI

        #region Database
        /// <summary>
        /// Reads the analysis state columns, starting at the given column.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="reader"></param>
        /// <param name="column"></param>
        private static void ReadLinkedAnalysisState( LinkedSDTIRecord item, SqlDataReader reader, int column )
        {
            // Reads five consecutive columns from the given ordinal: page count, average
            // fragmentation, page density, record size and the time they were counted. column is a
            // by-value parameter, so its increments stay local and the caller's position does not
            // move. For example, ReadIndex passes 19 and this method reads columns 19 through 23.
            item.CountPages = DAL.SQLHelpers.GetInt64( reader, column++ );
            item.AvgFragPercent = DAL.SQLHelpers.GetDouble( reader, column++ );
            item.AvgPageDensity = DAL.SQLHelpers.GetDouble( reader, column++ );
            item.AvgRecordSize = DAL.SQLHelpers.GetDouble( reader, column++ );
            item.WhenCounted = DAL.SQLHelpers.GetDateTime( reader, column++ );
        }
        #endregion

        #region GetDatabase
        /// <summary>
        /// Gets a list of all the databases on a server
        /// </summary>
        /// <param name="serverId">The server ID</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>A filled list of databases</returns>
        public static List<Database> GetDatabases( int serverId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            // Opens a connection for this listing and disposes it after the list has been
            // returned.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetDatabases( serverId, connection );
            }
        }

        /// <summary>
        /// Gets a list of all the databases on a server
        /// </summary>
        /// <param name="serverId">The server ID</param>
        /// <param name="connection">The database connection</param>
        /// <returns>A filled list of databases</returns>
        public static List<Database> GetDatabases( int serverId, SqlConnection connection )
        {
            // Lists the databases registered under a server id, each mapped with ReadDatabase. A
            // result with zero rows yields an empty list.
            List<Database> items = new List<Database>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetDatabases, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@ServerID", SqlDbType.Int ).Value = serverId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Database item = ReadDatabase( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }
        #endregion GetDatabase

        #region GetDatabase
        /// <summary>
        /// Single-database lookup on a connection owned by this call.
        /// </summary>
        public static Database GetDatabase( int databaseId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetDatabase( databaseId, connection );
            }
        }

        /// <summary>
        /// Returns the database mapped by ReadDatabase from the first row, or null when the
        /// procedure returns nothing.
        /// </summary>
        public static Database GetDatabase( int databaseId, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetDatabase, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@DatabaseID", SqlDbType.Int ).Value = databaseId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    if( reader.Read() )
                    {
                        return ReadDatabase( reader );
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps a database row from 11 positional columns: id (0), server id (1), database id (2),
        /// SQL id (3), version (4), edition (5), server name (6), name (7), system flag (8),
        /// automated flag (9) and analysis state (10). Unlike ReadIndex, it does not read the
        /// linked analysis-state columns.
        /// </summary>
        private static Database ReadDatabase( SqlDataReader reader )
        {
            Database item = new Database();

            int j = 0;

            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.SqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerVersion = (DAL.ServerVersionType)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = (DAL.EngineEdition)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsSystem = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j++ );
            // The last column is read without advancing j. GetAllSDTI relies on the same 11-column
            // layout for its second result set.
            item.AnalysisState = DAL.SQLHelpers.GetInt32( reader, j );

            return item;
        }

        #region GetDatabaseCount
        /// <summary>
        /// Get the total number of databases being monitored
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>The number of databases (all mon/eng servers) </returns>
        public static int GetDatabaseCount( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetDatabaseCount( connection );
            }
        }

        /// <summary>
        /// Get the total number of databases being monitored
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>The number of databases (all mon/eng servers) </returns>
        public static int GetDatabaseCount( SqlConnection connection )
        {
            // Same unboxing rule as GetServerCount: only a boxed int result is accepted, and
            // anything else throws.
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetDatabaseCount, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                return (int)command.ExecuteScalar();
            }
        }
        #endregion GetDatabaseCount
        #endregion

        #region Policies
        /// <summary>
        /// Wraps DAL.PolicyDal.ReadPolicy for single-policy lookups. The column cursor starts at 0
        /// and is passed by ref, so PolicyDal.ReadPolicy can move it; its final value is not used
        /// here.
        /// </summary>
        private static DAL.PolicyRecord ReadPolicy( SqlDataReader reader )
        {
            DAL.PolicyRecord item = new DAL.PolicyRecord();

            int j = 0;
            DAL.PolicyDal.ReadPolicy( item, reader, ref j );
            return item;
        }

        /// <summary>
        /// Loads every policy together with its resource checks and alerts, all on one connection
        /// opened for the call.
        /// </summary>
        public static List<Policy> GetAllPolicies( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetAllPolicies( connection );
            }
        }

        /// <summary>
        /// Loads in two phases: the first loop reads every policy row, and only after the reader is
        /// disposed does the second loop fetch child records for each policy. The split is needed
        /// because a SqlConnection cannot run another command while a data reader on it is still
        /// open, unless multiple active result sets are enabled. The child lookups reuse the same
        /// connection.
        /// </summary>
        public static List<Policy> GetAllPolicies( SqlConnection connection )
        {
            List<Policy> items = new List<Policy>();

            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetAllPolicies, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        int j = 0;
                        Policy item = new Policy();
                        // A Policy is filled by the same PolicyDal.ReadPolicy used for
                        // DAL.PolicyRecord, with a fresh cursor of 0 for each row.
                        DAL.PolicyDal.ReadPolicy( item, reader, ref j );
                        items.Add( item );
                    }
                }
            }

            // Each policy triggers two further calls, so 5 policies lead to 10 child lookups after
            // the first query. PolicyRules is not populated here, unlike in GetEnabledPolicies.
            foreach( Policy item in items )
            {
                item.ResourceChecks = DAL.PolicyToResourceCheckDal.GetRecords( item.idPolicy, connection );
                item.Alerts = DAL.PolicyToAlertDal.GetRecords( item.idPolicy, connection );
            }
            return items;
        }

        public static DAL.PolicyRecord GetPolicy( int Id, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPolicy( Id, connection );
            }
        }

        /// <summary>
        /// Returns a bare DAL.PolicyRecord for the id, or null when no row comes back. Unlike
        /// GetAllPolicies, it attaches no child records.
        /// </summary>
        public static DAL.PolicyRecord GetPolicy( int Id, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetPolicy, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@idPolicy", SqlDbType.Int ).Value = Id;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    if( reader.Read() )
                    {
                        return ReadPolicy( reader );
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts the policies that have a given name. UpdatePolicy and InsertPolicy call this
        /// before writing, to refuse a duplicate name.
        /// </summary>
        public static int GetPolicyCountByName( string name, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPolicyCountByName( name, connection );
            }
        }

        /// <summary>
        /// Private worker. The name is sent as an NVarChar parameter without a size, so ADO.NET
        /// infers the size from the value.
        /// </summary>
        private static int GetPolicyCountByName( string name, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetPolicyCountByName, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@Name", SqlDbType.NVarChar ).Value = name;

                // The scalar must come back as a boxed int. Null (no rows), DBNull or any other
                // numeric type falls through to the generic exception, so a caller never receives
                // a default count of 0.
                object o = command.ExecuteScalar();
                if( o is int )
                {
                    return (int)o;
                }
                throw new Exception( "Unable to obtain count" );
            }
        }

        public static int GetPolicyCount( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPolicyCount( connection );
            }
        }
        /// <summary>
        /// Private worker for the total policy count. It follows the same int-or-throw rule as
        /// GetPolicyCountByName.
        /// </summary>
        private static int GetPolicyCount( SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetPolicyCount, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                object o = command.ExecuteScalar();
                if( o is int )
                {
                    return (int)o;
                }
                throw new Exception( "Unable to obtain count" );
            }
        }

        public static List<DAL.PolicyToSDTIRecord> GetPolicyToSDTIByPolicyId( int Id, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPolicyToSDTIByPolicyId( Id, connection );
            }
        }

        /// <summary>
        /// Returns the target-item rules of a policy in the order the procedure returns them. Each
        /// record's idPolicy comes from the argument, not from the row.
        /// </summary>
        public static List<DAL.PolicyToSDTIRecord> GetPolicyToSDTIByPolicyId( int Id, SqlConnection connection )
        {
            List<DAL.PolicyToSDTIRecord> items = new List<DAL.PolicyToSDTIRecord>();

            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetPolicyToSDTIByPolicyId, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@idPolicy", SqlDbType.Int ).Value = Id;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        int j = 0;
                        DAL.PolicyToSDTIRecord item = new DAL.PolicyToSDTIRecord();
                        item.idPolicy = Id;
                        // Four columns per row: target item id (0), excluded flag (1), final flag
                        // (2) and rule index (3).
                        item.idTargetItem = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.IsExcluded = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.IsFinal = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.RuleIndex = DAL.SQLHelpers.GetInt32( reader, j++ );
                        items.Add( item );
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Gets the name, not the id.
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<DAL.SDTIRecord> GetPolicyServerTargetsByPolicyId( int Id, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPolicyServerTargetsByPolicyId( Id, connection );
            }
        }

        /// <summary>
        /// Gets the name, not the id.
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<DAL.SDTIRecord> GetPolicyServerTargetsByPolicyId( int Id, SqlConnection connection )
        {
            // Reads only the first column of each row, into Name. Every other SDTIRecord field
            // keeps its default value, so the result is effectively a list of names wrapped in
            // records.
            List<DAL.SDTIRecord> items = new List<DAL.SDTIRecord>();

            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetPolicyServerTargetsByPolicyId, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@idPolicy", SqlDbType.Int ).Value = Id;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        int j = 0;
                        DAL.SDTIRecord item = new DAL.SDTIRecord();
                        item.Name = DAL.SQLHelpers.GetString( reader, j );
                        items.Add( item );
                    }
                }
            }
            return items;
        }

        public static List<Policy> GetEnabledPolicies( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetEnabledPolicies( connection );
            }
        }

        /// <summary>
        /// Loads the enabled policies and, unlike GetAllPolicies, fills all three child
        /// collections: rules, resource checks and alerts.
        /// </summary>
        public static List<Policy> GetEnabledPolicies( SqlConnection connection )
        {
            List<Policy> items = new List<Policy>();

            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetEnabledPolicies, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        Policy item = new Policy();
                        int j = 0;
                        DAL.PolicyDal.ReadPolicy( item, reader, ref j );
                        items.Add( item );

                    }
                }
            }
            // Child lookups wait until the reader has been disposed, because they run on the same
            // connection. Each policy adds three calls, so 4 enabled policies lead to 12 child
            // lookups.
            foreach( Policy item in items )
            {
                item.PolicyRules = DAL.PolicyToSDTIDal.GetPolicyToSDTI( item.idPolicy, connection );
                item.ResourceChecks = DAL.PolicyToResourceCheckDal.GetRecords( item.idPolicy, connection );
                item.Alerts = DAL.PolicyToAlertDal.GetRecords( item.idPolicy, connection );
            }
            return items;
        }


        /// <summary>
        /// Saves an edited policy in order: refuse a rename onto an existing name, update the
        /// policy row, delete its rules, resource checks and alerts, then reinsert them from
        /// newPolicy. Only the Name of oldPolicy is read. The steps use
        /// CoreGlobals.RepositoryConnectionString or Sql.Conn.New separately and nothing here
        /// groups them in a transaction, so an exception partway through leaves the earlier steps
        /// applied.
        /// </summary>
        public static void UpdatePolicy( Policy oldPolicy, Policy newPolicy )
        {
            // The duplicate-name check runs only when the name changes, so saving a policy under
            // its own name does not count as a clash. The comparison is ordinal and
            // case-sensitive, so changing only letter case still triggers the lookup.
            if( oldPolicy.Name != newPolicy.Name )
            {
                // A count of exactly 1 means another policy already holds the new name. The rename
                // is then refused with an ApplicationException before anything is written.
                if( GetPolicyCountByName( newPolicy.Name, CoreGlobals.RepositoryConnectionString ) == 1 )
                {
                    // Bam!
                    throw new ApplicationException(
                        string.Format(
                            "Can not rename the policy.\nA policy of the name '{0}' already exists.", newPolicy.Name )
                    );
                }
            }
            // The policy row is updated first; then all three child sets are cleared by policy id
            // and rebuilt from newPolicy. The deletes remove every existing child row, so
            // newPolicy must carry the complete sets, not only the changes.
            DAL.PolicyDal.UpdatePolicy( newPolicy, CoreGlobals.RepositoryConnectionString );

            // dump all the PolicyToSDTI records, replace with the new ones - if any.
            DAL.PolicyToSDTIDal.DeletePolicyToSDTIByPolicyId( newPolicy.idPolicy, CoreGlobals.RepositoryConnectionString );
            DAL.PolicyToResourceCheckDal.DeleteByPolicyId( newPolicy.idPolicy, CoreGlobals.RepositoryConnectionString );
            DAL.PolicyToAlertDal.DeleteByPolicyId( newPolicy.idPolicy, CoreGlobals.RepositoryConnectionString );

            // Reinsertion follows the deletes. InsertPolicyRules has no null check on PolicyRules,
            // so newPolicy must carry a list, even an empty one, whereas ResourceChecks and Alerts
            // may be null.
            InsertPolicyRules( newPolicy );
            InsertResourceChecks( newPolicy );
            InsertAlerts( newPolicy );
        }

        /// <summary>
        /// Creates a policy: rejects a name that already exists, inserts the policy row, stores the
        /// returned id on the policy, then inserts its rules, resource checks and alerts.
        /// </summary>
        public static void InsertPolicy( Policy policy )
        {
            if( GetPolicyCountByName( policy.Name, CoreGlobals.RepositoryConnectionString ) == 1 )
            {
                // Bam!
                throw new ApplicationException(
                    string.Format(
                        "Can not create the policy.\nA policy of the name '{0}' already exists.", policy.Name )
                );
            }

            // The id must be assigned before the child inserts run, because they copy
            // policy.idPolicy into any child record whose idPolicy is still -2000000001.
            policy.idPolicy = DAL.PolicyDal.InsertPolicy( policy, CoreGlobals.RepositoryConnectionString );
            InsertPolicyRules( policy );
            InsertResourceChecks( policy );
            InsertAlerts( policy );
        }
        /// <summary>
        /// Writes the policy's rule records as SQL statements built by DAL.PolicyToSDTIDal and
        /// submitted through DAL.SqlBatch. PolicyRules is dereferenced without a null check, so a
        /// null list throws NullReferenceException; an empty list writes nothing.
        /// </summary>
        public static void InsertPolicyRules( Policy policy )
        {
            // count must be > 0.
            if( policy.PolicyRules.Count > 0 )
            {
                List<string> sqlBatch = new List<string>();
                int index = 0;
                foreach( DAL.PolicyToSDTIRecord item in policy.PolicyRules )
                {
                    // A record that still holds -2000000001 as its policy id takes this policy's
                    // id. A record with any other id keeps it.
                    if( item.idPolicy == -2000000001 )
                    {
                        item.idPolicy = policy.idPolicy;
                    }
                    // Rule indexes are renumbered from list order on every insert, overwriting
                    // what the records held. Three rules become 0, 1 and 2, so the list order is
                    // the stored order.
                    item.RuleIndex = index++;
                    // One statement is built per record and all are collected first, so nothing is
                    // submitted if building any statement throws.
                    sqlBatch.Add( DAL.PolicyToSDTIDal.BuildInsertPolicyToSDTIStatement( item ) );
                }
                // A new connection from Sql.Conn.New is disposed right after the batch is
                // submitted. It is separate from any connection the caller may hold.
                using( SqlConnection conn = Sql.Conn.New() )
                {
                    DAL.SqlBatch.SubmitAsBatches( sqlBatch, conn );
                    sqlBatch.Clear();
                }
            }
        }
        /// <summary>
        /// Writes resource-check records the same way as InsertPolicyRules, but accepts a null list
        /// as well as an empty one.
        /// </summary>
        public static void InsertResourceChecks( Policy policy )
        {
            // count can be 0= no rules, so ok.
            if( policy.ResourceChecks != null && policy.ResourceChecks.Count > 0 )
            {
                int index = 0;
                List<string> sqlBatch = new List<string>();
                foreach( DAL.PolicyToResourceCheckRecord item in policy.ResourceChecks )
                {
                    if( item.idPolicy == -2000000001 )
                    {
                        item.idPolicy = policy.idPolicy;
                    }
                    // UniqueIndex is renumbered from 0 in list order, replacing any previous
                    // values; two checks get 0 and 1.
                    item.UniqueIndex = index++;
                    sqlBatch.Add( DAL.PolicyToResourceCheckDal.BuildInsertStatement( item ) );
                }
                using( SqlConnection conn = Sql.Conn.New() )
                {
                    DAL.SqlBatch.SubmitAsBatches( sqlBatch, conn );
                    sqlBatch.Clear();
                }
            }
        }

        /// <summary>
        /// Writes alert records. Like InsertResourceChecks it skips a null or empty list, but
        /// alerts get no index numbering, only the policy id adoption.
        /// </summary>
        public static void InsertAlerts( Policy policy )
        {
            // count can be 0= no rules, so ok.
            if( policy.Alerts != null && policy.Alerts.Count > 0 )
            {
                List<string> sqlBatch = new List<string>();
                foreach( DAL.PolicyToAlertRecord item in policy.Alerts )
                {
                    if( item.idPolicy == -2000000001 )
                    {
                        item.idPolicy = policy.idPolicy;
                    }
                    // Each alert becomes one insert statement, and all are submitted together
                    // after the loop.
                    sqlBatch.Add( DAL.PolicyToAlertDal.BuildInsertStatement( item ) );
                }
                using( SqlConnection conn = Sql.Conn.New() )
                {
                    DAL.SqlBatch.SubmitAsBatches( sqlBatch, conn );
                    sqlBatch.Clear();
                }
            }
        }
        #endregion

        #region Reports

        public static DataSet GetReportDS( SelneNiaReport report )
        {
            DataSet teamData = new DataSet( "ReportSet" );
            // The connection comes from Sql.Conn.New. SqlDataAdapter.Fill opens a closed
            // connection itself and closes it again afterwards, so this works whether or not the
            // connection arrives open.
            using( SqlConnection conn = Sql.Conn.New() )
            {
                using( SqlCommand cmd = new SqlCommand( report.StoredProc, conn ) )
                {
                    // No CommandTimeout is assigned, so this command keeps the SqlCommand default
                    // of 30 seconds instead of CoreGlobals.SqlCommandTimeout.
                    cmd.CommandType = CommandType.StoredProcedure;
                    switch( report.Id )
                    {
                        case 1:
                            // Report id 1 can name different procedures. The server-name filter is
                            // added only when StoredProc is rs_GetAllRegisteredObjects, and that
                            // string comparison is exact and case-sensitive.
                            if( report.StoredProc == "rs_GetAllRegisteredObjects" )
                            {
                                cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            }
                            break;
                        case 2:
                            // Report 2 sends the full filter: date range, server, database and
                            // table names, and a minimum page count. AddWithValue infers each SQL
                            // type from the runtime value of the filter property.
                            cmd.Parameters.AddWithValue( "@StartingDate", report.Filter.StartingDate );
                            cmd.Parameters.AddWithValue( "@EndingDate", report.Filter.EndingDate );
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            cmd.Parameters.AddWithValue( "@DatabaseName", report.Filter.DatabaseName );
                            cmd.Parameters.AddWithValue( "@TableName", report.Filter.TableName );
                            cmd.Parameters.AddWithValue( "@MinPageCount", report.Filter.MinPageCount );
                            break;
                        case 3:
                            //3	Servers								rs_GetLinkedServers					StartingDate, EndingDate, ServerName, MinPageCount
                            cmd.Parameters.AddWithValue( "@StartingDate", report.Filter.StartingDate );
                            cmd.Parameters.AddWithValue( "@EndingDate", report.Filter.EndingDate );
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            cmd.Parameters.AddWithValue( "@MinPageCount", report.Filter.MinPageCount );
                            break;
                        case 4:
                            //4	Databases							rs_GetDatabaseProperties			ServerName
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            break;
                        case 5:
                            //5	Tables								rs_GetTableProperties				ServerName, MinPageCount
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            cmd.Parameters.AddWithValue( "@MinPageCount", report.Filter.MinPageCount );
                            break;
                        case 6:
                            //6	Indexes								rs_GetIndexProperties				ServerName, Clustered, MinPageCount
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            cmd.Parameters.AddWithValue( "@MinPageCount", report.Filter.MinPageCount );
                            // The clustered flag is sent as the integer 1 or 0 rather than as a
                            // bool, so @Clustered arrives as an int. Report 8 below uses the same
                            // mapping.
                            if( report.Filter.IsClustered )
                            {
                                cmd.Parameters.AddWithValue( "@Clustered", 1 );
                            }
                            else
                            {
                                cmd.Parameters.AddWithValue( "@Clustered", 0 );
                            }
                            break;
                        case 7:
                            //7	Partitions							rs_GetPartitionProperties			ServerName
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            break;
                        case 8:
                            //8	Avg Page Density					rs_GetAvgPageDensity				ServerName, Clustered
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            if( report.Filter.IsClustered )
                            {
                                cmd.Parameters.AddWithValue( "@Clustered", 1 );
                            }
                            else
                            {
                                cmd.Parameters.AddWithValue( "@Clustered", 0 );
                            }
                            break;
                        case 9:
                            //9	Tables with Row Forwarding			rs_GetRowForwardingTablesOnly		ServerName
                            cmd.Parameters.AddWithValue( "@ServerName", report.Filter.ServerName );
                            break;
                    }

                    // The adapter copies every row into a table named ReportSet inside the
                    // dataset. The dataset outlives the command and connection, which are disposed
                    // before the method returns.
                    using( SqlDataAdapter adapter = new SqlDataAdapter( cmd ) )
                    {
                        adapter.Fill( teamData, "ReportSet" );
                    }
                }
            }
            return teamData;
        }


        #endregion        

        #region Table
        public static List<Table> GetTables( int databaseId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetTables( databaseId, connection );
            }
        }

        /// <summary>
        /// Lists the tables of one database, each mapped with ReadTable. A result with zero rows
        /// gives an empty list.
        /// </summary>
        public static List<Table> GetTables( int databaseId, SqlConnection connection )
        {
            List<Table> items = new List<Table>();
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetTables, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@DatabaseID", SqlDbType.Int ).Value = databaseId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Table item = ReadTable( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }

        public static List<Table> GetServerTables( int serverId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetServerTables( serverId, connection );
            }
        }

        /// <summary>
        /// Same mapping as GetTables but scoped by server id, so ProcGetServerTables must return
        /// its columns in ReadTable's order.
        /// </summary>
        public static List<Table> GetServerTables( int serverId, SqlConnection connection )
        {
            List<Table> items = new List<Table>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetServerTables, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@ServerID", SqlDbType.Int ).Value = serverId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Table item = ReadTable( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }

        public static Table GetTable( int tableId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetTable( tableId, connection );
            }
        }

        /// <summary>
        /// Returns the table mapped from the first row, or null when the procedure finds nothing.
        /// </summary>
        public static Table GetTable( int tableId, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetTable, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@TableID", SqlDbType.Int ).Value = tableId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    if( reader.Read() )
                    {
                        return ReadTable( reader );
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps a table row from 14 positional columns. The id, server, database and table ids are
        /// at 0–3, database and table SQL ids at 4–5, version and edition at 6–7, server and
        /// database names at 8–9, name and schema at 10–11, system flag at 12 and automated flag at
        /// 13. Tables have no analysis-state columns in this layout.
        /// </summary>
        private static Table ReadTable( SqlDataReader reader )
        {
            Table item = new Table();

            int j = 0;
            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.SqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerVersion = (DAL.ServerVersionType)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = (DAL.EngineEdition)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
            item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.SchemaName = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsSystem = DAL.SQLHelpers.ByteToBool( reader, j++ );
            // Last column, so j is not advanced. GetAllSDTI's third result set uses this same
            // layout.
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j );

            return item;
        }

        #region GetTableCount
        /// <summary>
        /// Get the total number of tables being monitored
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>The number of tables (all mon/eng servers) </returns>
        public static int GetTableCount( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetTableCount( connection );
            }
        }

        /// <summary>
        /// Get the total number of tables being monitored
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>The number of tables (all mon/eng servers) </returns>
        public static int GetTableCount( SqlConnection connection )
        {
            // Unboxes the scalar directly, so only an int result avoids an exception.
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetTableCount, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                return (int)command.ExecuteScalar();
            }
        }
        #endregion
        #endregion

        #region Index
        #region GetAllIndexes

        /// <summary>
        /// Get all the indexes in the registered data.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<Index> GetAllIndexes( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetAllIndexes( connection );
            }
        }

        /// <summary>
        /// Get all the indexes in the registered data.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<Index> GetAllIndexes( SqlConnection connection )
        {
            // Returns every row from ProcGetAllIndexes as a plain Index. Partitions are not split
            // out here, unlike in GetAllPartitionsOrIndexes.
            List<Index> items = new List<Index>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetAllIndexes, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Index item = ReadIndex( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }

        #endregion

        #region GetAllIndexesAndPartitions
        /// <summary>
        /// Runs the all-objects procedure. The parentId of 0 is ignored, because no parameter is
        /// added for this procedure.
        /// </summary>
        public static List<Index> GetAllPartitionsOrIndexes( SqlConnection connection )
        {
            return GetAllPartitionsOrIndexes( connection, ProcGetAllIndexesAndPartitions, 0 );
        }
        public static List<Index> GetAllPartitionsOrIndexesForObject( SqlConnection connection, int parentId )
        {
            return GetAllPartitionsOrIndexes( connection, ProcGetAllIndexesAndPartitionsForObject, parentId );
        }
        /// <summary>
        /// Returns a flat list in which partitioned indexes are replaced by their partitions. Rows
        /// are expected to arrive grouped by IndexId, and each group contributes its partition rows
        /// if it has any, otherwise its index row. For example, rows for IndexId 5 reporting index,
        /// partition, partition, followed by an index row for IndexId 7, yield [partition,
        /// partition, index 7]; the index row for 5 is dropped.
        /// </summary>
        public static List<Index> GetAllPartitionsOrIndexes( SqlConnection connection, string proc, int parentId )
        {
            List<Index> items = new List<Index>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( proc, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                // The parameter is added only when proc equals
                // ProcGetAllIndexesAndPartitionsForObject, compared case-insensitively. Any other
                // procedure runs without parameters and parentId is not used.
                if( 0 == String.Compare( proc, ProcGetAllIndexesAndPartitionsForObject, true ) )
                {
                    command.Parameters.Add( "@ParentObjectID", SqlDbType.Int ).Value = parentId;
                }
                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    // State carried across rows: index holds the latest index row of the current
                    // group, and hasPartitions records whether that group has produced a partition
                    // yet.
                    Index record = null;
                    Index index = null;
                    bool hasPartitions = false;
                    while( reader.Read() )
                    {
                        // The row becomes a Partition or an Index object depending on its ID and
                        // PartitionID columns; see ReadPartitionOrIndex.
                        record = ReadPartitionOrIndex( reader );
                        //is start of new index block?
                        if( index != null && index.IndexId != record.IndexId )
                        {

                            // A new IndexId closes the previous group, whose index row is kept
                            // only if none of its rows were partitions; both pieces of state are
                            // then reset. A group change is detected only while an index row is
                            // held, by the first row whose IndexId differs.
                            if( hasPartitions == false )
                            {
                                items.Add( index );
                            }
                            hasPartitions = false;
                            index = null;
                        }

                        // NB: I had to put these if's in this order as apparently record can be both partition & index!!!
                        //Partitions
                        if( record.IsPartition() )
                        {
                            // Partition rows go into the output immediately, in the order they
                            // arrive.
                            hasPartitions = true;
                            items.Add( record );
                        }
                        //Record containing index information
                        if( record.IsIndex() )
                        {
                            // A row that reports both IsPartition and IsIndex is already in the
                            // list and also becomes the group's index. Since hasPartitions is then
                            // true, it is not added a second time when the group closes.
                            index = record;
                        }
                    }
                    //add last record
                    if( hasPartitions == false && index != null )
                    {
                        // Inside the loop a held index row is emitted only when the next group
                        // starts, so the last group's index row is added here, again only if that
                        // group had no partitions.
                        items.Add( index );
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Reads one row from the mixed index/partition procedures. Two named columns decide the
        /// type: when ID equals PartitionID the result is a Partition, otherwise a plain Index.
        /// Both types walk the same 22-column layout as ReadPartition, plus the analysis-state
        /// columns; a plain Index skips the partition-only columns.
        /// </summary>
        private static Index ReadPartitionOrIndex( SqlDataReader reader )
        {
            // These two columns are looked up by name, unlike the positional reads that follow.
            // For example, ID 12 with PartitionID 12 gives a Partition, while ID 12 with
            // PartitionID 40 gives an Index.
            bool isPartition = ( DAL.SQLHelpers.GetInt32( reader, "ID" ) == DAL.SQLHelpers.GetInt32( reader, "PartitionID" ) );
            Index item = isPartition ? new Partition() : new Index();
            // partition is null for a plain Index, and that is how the partition-only columns
            // below are skipped.
            Partition partition = item as Partition;


            int j = 0;
            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.PartitionId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            // Column 8 holds the index SQL id. Only a Partition reads it, but j advances in both
            // cases so that column 9 (SqlId) lines up for both types.
            if( partition != null )
            {
                partition.IndexSqlId = DAL.SQLHelpers.GetInt32( reader, j );
            }
            j++;
            item.SqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerVersion = (DAL.ServerVersionType)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = (DAL.EngineEdition)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
            item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
            item.TableName = DAL.SQLHelpers.GetString( reader, j++ );
            // Column 15, the index name, follows the same rule: read for a Partition, skipped for
            // a plain Index, with j advanced either way.
            if( partition != null )
            {
                partition.IndexName = DAL.SQLHelpers.GetString( reader, j );
            }
            j++;
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.SchemaName = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsSystem = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsClustered = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.AnalysisState = DAL.SQLHelpers.GetInt32( reader, j++ );
            // Column 21 is the analysis state. Only when it differs from -2000000001 are the five
            // linked columns 22 to 26 read into the item; otherwise those fields keep their
            // defaults.
            if( item.AnalysisState != -2000000001 )
            {
                ReadLinkedAnalysisState( item, reader, j );
            }

            return item;
        }

        #endregion GetAllIndexesAndPartition

        #region GetIndexes
        /// <summary>
        /// Gets a list of all the indexes on a table
        /// </summary>
        /// <param name="tableId">The target table ID</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>A filled list of indexes</returns>
        public static List<Index> GetIndexes( int tableId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetIndexes( tableId, connection );
            }
        }

        /// <summary>
        /// Gets a list of all the indexes on a table
        /// </summary>
        /// <param name="tableId">The target table ID</param>
        /// <param name="connection">The database connection</param>
        /// <returns>A filled list of indexes</returns>
        public static List<Index> GetIndexes( int tableId, SqlConnection connection )
        {
            // Lists the indexes on one table, mapped with ReadIndex. DeleteTable walks this list
            // to clear each index's records.
            List<Index> items = new List<Index>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetIndexes, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@TableID", SqlDbType.Int ).Value = tableId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Index item = ReadIndex( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }
        #endregion GetIndexes

        #region GetPartitions
        /// <summary>
        /// Gets a list of all the partitions of an index
        /// </summary>
        /// <param name="indexId">The target index ID</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>A filled list of partitions</returns>
        public static List<Partition> GetPartitions( int indexId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPartitions( indexId, connection );
            }
        }

        /// <summary>
        /// Gets a list of all the partitions of an index
        /// </summary>
        /// <param name="indexId">The target index ID</param>
        /// <param name="connection">The database connection</param>
        /// <returns>A filled list of partitions</returns>
        public static List<Partition> GetPartitions( int indexId, SqlConnection connection )
        {
            // Lists the partitions of one index, each mapped with ReadPartition. The procedure
            // must return ReadPartition's 22-column layout plus the analysis-state columns.
            List<Partition> items = new List<Partition>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetPartitions, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@IndexID", SqlDbType.Int ).Value = indexId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Partition item = ReadPartition( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }
        #endregion GetPartitions

        #region GetIndexesByIndexType
        /// <summary>
        /// Gets the clustered or non-clustered indexes on a table
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="connectionString"></param>
        /// <param name="isClustered"></param>
        /// <returns></returns>
        public static List<Index> GetIndexesByIndexType( int tableId, string connectionString, bool isClustered )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetIndexesByIndexType( tableId, connection, isClustered );
            }
        }
        /// <summary>
        /// Gets the clustered or non-clustered indexes on a table
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="connection"></param>
        /// <param name="isClustered"></param>
        /// <returns></returns>
        public static List<Index> GetIndexesByIndexType( int tableId, SqlConnection connection, bool isClustered )
        {
            // Returns the indexes on a table filtered by the clustered flag. Each item's
            // IsClustered comes from the row mapped by ReadIndex, not from the argument.
            List<Index> items = new List<Index>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetIndexesByIndexType, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@TableID", SqlDbType.Int ).Value = tableId;
                command.Parameters.Add( "@IsClustered", SqlDbType.TinyInt ).Value = isClustered;
                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Index item = ReadIndex( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }
        #endregion GetIndexesByIndexType      

        #region GetDatabaseIndexes
        /// <summary>
        /// Gets the indexes below a parent object, using the given proc and parameter name
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="proc"></param>
        /// <param name="parm"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<Index> GetIndexesForObject( int parentId, string proc, string parm, SqlConnection connection )
        {
            // Shared worker behind GetDatabaseIndexes and GetServerIndexes. It runs the given
            // procedure with one Int parameter named by parm and maps every row with ReadIndex.
            // For example, GetServerIndexes(3, conn) runs ProcGetServerIndexes with @ServerID = 3.
            List<Index> items = new List<Index>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( proc, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( parm, SqlDbType.Int ).Value = parentId;
                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        Index item = ReadIndex( reader );
                        items.Add( item );
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// Gets all the indexes in a database
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<Index> GetDatabaseIndexes( int databaseId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetDatabaseIndexes( databaseId, connection );
            }
        }
        /// <summary>
        /// Gets all the indexes in a database
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<Index> GetDatabaseIndexes( int databaseId, SqlConnection connection )
        {
            // Delegates with ProcGetDatabaseIndexes and @DatabaseID. DeleteDatabase uses this list
            // to find the index records it must clear.
            return GetIndexesForObject( databaseId, ProcGetDatabaseIndexes, "@DatabaseID", connection );
        }

        /// <summary>
        /// Gets all the indexes on a server
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<Index> GetServerIndexes( int serverId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetServerIndexes( serverId, connection );
            }
        }
        /// <summary>
        /// Gets all the indexes on a server
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<Index> GetServerIndexes( int serverId, SqlConnection connection )
        {
            // Delegates with ProcGetServerIndexes and @ServerID. DeleteServer walks this list
            // before it removes the server's registered rows.
            return GetIndexesForObject( serverId, ProcGetServerIndexes, "@ServerID", connection );
        }
        #endregion GetDatabaseIndexes      

        #region GetIndex
        public static Index GetIndex( int indexId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetIndex( indexId, connection );
            }
        }

        /// <summary>
        /// Returns the first row as an Index through ReadIndex, or null when the procedure returns
        /// nothing. Even a partitioned index comes back as a plain Index.
        /// </summary>
        public static Index GetIndex( int indexId, SqlConnection connection )
        {
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetIndex, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@IndexID", SqlDbType.Int ).Value = indexId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    if( reader.Read() )
                    {
                        return ReadIndex( reader );
                    }
                    return null;
                }
            }
        }
        #endregion GetIndex 

        #region GetPartition by Id
        /// <summary>
        /// Gets a single partition by its ID
        /// </summary>
        /// <param name="partitionId"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static Partition GetPartition( int partitionId, string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetPartition( partitionId, connection );
            }
        }

        /// <summary>
        /// Gets a single partition by its ID
        /// </summary>
        /// <param name="partitionId"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static Partition GetPartition( int partitionId, SqlConnection connection )
        {
            // Returns the partition with the given id, mapped by ReadPartition, or null when no
            // row comes back.
            DAL.GeneralDal.ValidateConnection( connection );

            using( SqlCommand command = new SqlCommand( ProcGetPartition, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                command.Parameters.Add( "@PartitionID", SqlDbType.Int ).Value = partitionId;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    if( reader.Read() )
                    {
                        return ReadPartition( reader );
                    }
                    return null;
                }
            }
        }
        #endregion GetIndex 

        #region ReadIndex
        /// <summary>
        /// Class level helper
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static Index ReadIndex( SqlDataReader reader )
        {
            // Maps a plain index row by position. The id, server, database, table and index ids
            // are at 0–4, database and table SQL ids at 5–6, SQL id at 7, version and edition at
            // 8–9, and server, database and table names at 10–12. Name and schema are at 13–14,
            // the system, clustered and automated flags at 15–17, and analysis state at 18. There
            // is no partition id, index SQL id or index name, so the layout is three columns
            // shorter than ReadPartition's.
            Index item = new Index();

            int j = 0;
            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.SqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerVersion = (DAL.ServerVersionType)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = (DAL.EngineEdition)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
            item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
            item.TableName = DAL.SQLHelpers.GetString( reader, j++ );
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.SchemaName = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsSystem = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsClustered = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.AnalysisState = DAL.SQLHelpers.GetInt32( reader, j++ );
            // When the analysis state in column 18 is anything other than -2000000001, columns
            // 19–23 are read as the linked analysis values; otherwise those fields are left unset.
            if( item.AnalysisState != -2000000001 )
            {
                ReadLinkedAnalysisState( item, reader, j );
            }

            return item;
        }
        #endregion

        #region ReadPartition
        /// <summary>
        /// Class level helper
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static Partition ReadPartition( SqlDataReader reader )
        {
            // Maps a partition row: the ReadIndex layout with partition id inserted at 5, index
            // SQL id at 8 and index name at 15. That puts analysis state at column 21 and the
            // linked values at 22–26 when present. ReadPartitionOrIndex depends on this exact
            // layout.
            Partition item = new Partition();

            int j = 0;
            item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.PartitionId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.DatabaseSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.TableSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.IndexSqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.SqlId = DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerVersion = (DAL.ServerVersionType)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.EngineEdition = (DAL.EngineEdition)DAL.SQLHelpers.GetInt32( reader, j++ );
            item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
            item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
            item.TableName = DAL.SQLHelpers.GetString( reader, j++ );
            item.IndexName = DAL.SQLHelpers.GetString( reader, j++ );
            item.Name = DAL.SQLHelpers.GetString( reader, j++ );
            item.SchemaName = DAL.SQLHelpers.GetString( reader, j++ );
            item.IsSystem = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsClustered = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.IsAutomated = DAL.SQLHelpers.ByteToBool( reader, j++ );
            item.AnalysisState = DAL.SQLHelpers.GetInt32( reader, j++ );
            if( item.AnalysisState != -2000000001 )
            {
                ReadLinkedAnalysisState( item, reader, j );
            }

            return item;
        }
        #endregion

        #region GetIndexCount
        /// <summary>
        /// Gets the number of indexes
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>The number of indexes being monitored</returns>
        public static int GetIndexCount( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetIndexCount( connection );
            }
        }

        /// <summary>
        /// Gets the number of indexes
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>The number of indexes being monitored</returns>
        public static int GetIndexCount( SqlConnection connection )
        {
            // Same int-only unboxing as the other count methods.
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetIndexCount, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                return (int)command.ExecuteScalar();
            }
        }
        #endregion 

        #endregion

        #region ToDo List        
        /// <summary>
        /// Return all to-do records.
        /// </summary>
        /// <remarks>
        /// This should only ever return rows that are monitored/engaged.
        /// </remarks>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<ToDo> GetToDoList( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetToDoList( connection );
            }
        }
        /// <summary>
        /// Return all to-do records.
        /// </summary>
        /// <remarks>
        /// This should only ever return rows that are monitored/engaged.
        /// </remarks>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<ToDo> GetToDoList( SqlConnection connection )
        {
            List<ToDo> result = new List<ToDo>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcGetToDoList, connection ) )
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                using( SqlDataReader reader = cmd.ExecuteReader() )
                {

                    while( reader.Read() )
                    {
                        // Layout: id at 0, server, database, table and index ids at 1–4, clustered
                        // flag at 5, target item id at 6, detection time at 7, object names at
                        // 8–11, problem code at 12, recommended action at 13, policy id and name
                        // at 14–15, and partition number at 16.
                        int j = 0;

                        ToDo item = new ToDo();

                        item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );

                        item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.IsClustered = DAL.SQLHelpers.ByteToBool( reader, j++ );


                        item.TargetItemId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.DetectedOn = DAL.SQLHelpers.GetDateTime( reader, j++ );

                        item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.TableName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.IndexName = DAL.SQLHelpers.GetString( reader, j++ );

                        ( ( DAL.ToDoRecord )item ).Problem = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.RecommendedAction = ( DAL.ActionType )DAL.SQLHelpers.GetInt32( reader, j++ );

                        item.IdPolicy = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.PolicyName = DAL.SQLHelpers.GetString( reader, j++ );

                        item.PartitionNumber = DAL.SQLHelpers.GetInt32( reader, j );
                        // As in the activity log, a partition number of 0 is shown as 1, and other
                        // values pass through unchanged.
                        if( item.PartitionNumber == 0 )
                        {
                            item.PartitionNumber = 1;
                        }

                        result.Add( item );
                    } // next
                }
            }

            return result;
        }
        #endregion

        #region Persistent Activity Log
        /// <summary>
        /// Return all activity, can be filtered by result (or not).
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivity( string connectionString )
        {
            // Unfiltered shortcut: passes -1 for both the success filter and the scheduled filter.
            return GetRecentActivity( connectionString, -1, -1 );
        }
        /// <summary>
        /// Return all activity, can be filtered by result (or not).
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivity( SqlConnection connection )
        {
            // Same -1 defaults, run on the caller's connection.
            return GetRecentActivity( connection, -1, -1 );
        }
        /// <summary>
        /// Return all activity, can be filtered by result (or not).
        /// </summary>
        /// <param name="ActivityFilterSuccess"></param>
        /// <param name="ActivityFilterScheduled">Scheduled, Standalone (or -1 for any)</param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivity( string connectionString, int ActivityFilterSuccess, int ActivityFilterScheduled )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetRecentActivity( connection, ActivityFilterSuccess, ActivityFilterScheduled );
            }

        }

        /// <summary>
        /// Return all activity, can be filtered by result (or not).
        /// </summary>
        /// <param name="ActivityFilterSuccess"></param>
        /// <param name="ActivityFilterScheduled">Scheduled, Standalone (or -1 for any)</param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static List<ActivityLog> GetRecentActivity( SqlConnection connection, int ActivityFilterSuccess, int ActivityFilterScheduled )
        {
            List<ActivityLog> result = new List<ActivityLog>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcGetRecentActivity, connection ) )
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                // The scheduled filter is sent as @ActivityFilterIsScheduled, a different name
                // from the method parameter. Both filters are plain Int values that the procedure
                // interprets.
                cmd.Parameters.Add( "@ActivityFilterSuccess", SqlDbType.Int ).Value = ActivityFilterSuccess;
                cmd.Parameters.Add( "@ActivityFilterIsScheduled", SqlDbType.Int ).Value = ActivityFilterScheduled;
                using( SqlDataReader reader = cmd.ExecuteReader() )
                {

                    while( reader.Read() )
                    {
                        // The first 24 columns match GetRecentActivityForBatchID, ending with
                        // fragmentation after at 23. This procedure has no partition number
                        // column, so PartitionNumber is not assigned here and the zero-to-one rule
                        // does not apply.
                        int j = 0;

                        ActivityLog item = new ActivityLog();

                        item.Id = DAL.SQLHelpers.GetInt32( reader, j++ );

                        item.BatchId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.TargetItemId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.ActionType = ( DAL.ActionType )DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.AnalysisStateStart = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.AnalysisStateFinish = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.ActualStart = DAL.SQLHelpers.GetDateTime( reader, j++ );
                        item.ActualFinish = DAL.SQLHelpers.GetDateTime( reader, j++ );
                        item.IsScheduled = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.IsEscalation = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.Success = DAL.SQLHelpers.ByteToBool( reader, j++ );
                        item.Details = DAL.SQLHelpers.GetString( reader, j++ );

                        item.ServerId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.DatabaseId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.TableId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.IndexId = DAL.SQLHelpers.GetInt32( reader, j++ );
                        item.ServerName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.DatabaseName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.TableName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.IndexName = DAL.SQLHelpers.GetString( reader, j++ );
                        item.CountPagesBefore = DAL.SQLHelpers.GetInt64( reader, j++ );
                        item.CountPagesAfter = DAL.SQLHelpers.GetInt64( reader, j++ );
                        item.FragPercentBefore = DAL.SQLHelpers.GetDouble( reader, j++ );
                        // Final column, read without advancing j.
                        item.FragPercentAfter = DAL.SQLHelpers.GetDouble( reader, j );

                        result.Add( item );
                    } // next
                }
            }

            return result;
        }
        #endregion

        #region AddToDo
        /// <summary>
        /// Add a record to the ToDo table
        /// </summary>
        /// <param name="item"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool AddToDo( DAL.ToDoRecord item, string connectionString )
        {
            // Both arguments are checked here, and the connection overload checks item again. A
            // null item therefore fails before any connection is opened.
            if( item == null )
            {
                throw new ArgumentNullException( "item" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return AddToDo( item, connection );
            }
        }
        /// <summary>
        /// Add a record to the ToDo table
        /// </summary>
        /// <param name="item"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static bool AddToDo( DAL.ToDoRecord item, SqlConnection connection )
        {
            if( item == null )
            {
                throw new ArgumentNullException( "item" );
            }
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcAddToDo, connection ) )
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                // Five values are sent: target item id, detection time, problem code, recommended
                // action and policy id. The record's Id and its descriptive fields are not sent;
                // Id is filled in from the result below.
                cmd.Parameters.Add( "@TargetItemID", SqlDbType.Int ).Value = item.TargetItemId;
                cmd.Parameters.Add( "@DetectedOn", SqlDbType.DateTime ).Value = item.DetectedOn;
                cmd.Parameters.Add( "@Problem", SqlDbType.Int ).Value = item.Problem;
                cmd.Parameters.Add( "@RecommendedAction", SqlDbType.Int ).Value = item.RecommendedAction;
                cmd.Parameters.Add( "@idPolicy", SqlDbType.Int ).Value = item.IdPolicy;

                // The new row's id comes back as the scalar, and only a decimal counts as success.
                // For example, 57m sets item.Id to 57 and returns true. A null, DBNull or int
                // result returns false and leaves item.Id unchanged. decimal.ToInt32 throws
                // OverflowException for values outside the int range.
                object o = cmd.ExecuteScalar();
                if( o is decimal )
                {
                    item.Id = decimal.ToInt32( ( decimal )o );
                    return true;
                }
            }
            // Reached when the scalar is not a decimal. The command has still executed, so false
            // alone does not show that no row was written.
            return false;
        }
        #endregion

        #region SDTI
        #region UpdateServerConfiguration
        /// <summary>
        /// Update the  server configuration details
        /// </summary>
        /// <param name="item"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static int UpdateServerConfiguration( DAL.SDTIRecord item, string connectionString )
        {
            if( item == null )
            {
                throw new ArgumentNullException( "item" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return UpdateServerConfiguration( item, connection );
            }
        }

        /// <summary>
        /// Update the  server configuration details
        /// </summary>
        /// <param name="item"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static int UpdateServerConfiguration( DAL.SDTIRecord item, SqlConnection connection )
        {
            // Writes the authentication settings for the record's Id: authentication type, login
            // name and password. Returns the ExecuteNonQuery count, which is -1 when the procedure
            // suppresses row counts with SET NOCOUNT ON.
            if( item == null )
            {
                throw new ArgumentNullException( "item" );
            }
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcUpdateServerConfiguration, connection ) )
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                cmd.Parameters.Add( "@ID", SqlDbType.Int ).Value = item.Id;
                cmd.Parameters.Add( "@AuthenticationType", SqlDbType.Int ).Value = item.AuthenticationType;
                cmd.Parameters.Add( "@LoginName", SqlDbType.NVarChar ).Value = item.LoginName;
                // A non-empty password is encrypted with EncryptionHelper.QuickEncrypt before it
                // is sent. An empty string is sent unchanged, so ReadServer and ReadSDTI read it
                // back as empty without decrypting.
                string temp = item.Password;
                if( temp != "" )
                {
                    temp = EncryptionHelper.QuickEncrypt( temp );
                }
                cmd.Parameters.Add( "@Password", SqlDbType.NVarChar ).Value = temp;

                return cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region UpdateRegisteredServer
        /// <summary>
        /// Update details after linking etc.
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="item"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static int UpdateRegisteredServer( int serverId, LinkedSDTIRecord item, string connectionString )
        {
            if( item == null )
            {
                throw new ArgumentNullException( "item" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return UpdateRegisteredServer( serverId, item, connection );
            }
        }

        /// <summary>
        /// Update details after linking etc.
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="item"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static int UpdateRegisteredServer( int serverId, LinkedSDTIRecord item, SqlConnection connection )
        {
            // Stores the detected server version and engine edition for the server id given as the
            // first argument; item's own Id is not used. Both enums are sent as their integer
            // values, matching how ReadServer casts them back.
            if( item == null )
            {
                throw new ArgumentNullException( "item" );
            }
            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand cmd = new SqlCommand( ProcUpdateRegisteredServer, connection ) )
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                cmd.Parameters.Add( "@ID", SqlDbType.Int ).Value = serverId;
                int temp = ( int )item.ServerVersion;
                int temp2 = ( int )item.EngineEdition;
                cmd.Parameters.Add( "@ServerVersion", SqlDbType.Int ).Value = temp;
                cmd.Parameters.Add( "@EngineEdition", SqlDbType.Int ).Value = temp2;

                return cmd.ExecuteNonQuery();
            }
        }
        #endregion


        #endregion

        #region Delete Methods
        #region DeleteServer()
        /// <summary>
        /// Deletes an server and all other records it is linked to
        /// </summary>
        /// <param name="server">Server item</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteServer( Server server, string connectionString )
        {
            if( server == null )
            {
                throw new ArgumentNullException( "server" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            // One connection is opened for the whole cascade, and every step of the delete runs on
            // it.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return DeleteServer( server, connection );
            }
        }
        /// <summary>
        /// Deletes an server and all other records it is linked to
        /// </summary>
        /// <param name="server">Server item</param>
        /// <param name="connection">The database connection</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteServer( Server server, SqlConnection connection )
        {
            // Removes a server and everything recorded under it, in a fixed order. First come the
            // to-do, analysis-state, activity-log and batch-log records of each index; then the
            // batch logs owned by each database, each table and the server; then the registered
            // rows by server id; and last the server configuration. Returns true whenever it
            // completes. Nothing here wraps the steps in a transaction, so an exception leaves
            // earlier deletions in place.
            if( server == null )
            {
                throw new ArgumentNullException( "server" );
            }
            DAL.GeneralDal.ValidateConnection( connection );

            // GetServerIndexes is fully read into a list before the loop body runs, so the delete
            // calls can use the same connection with no reader open on it.
            foreach( Index index in GetServerIndexes( server.Id, connection ) )
            {
                DAL.ToDoDal.DeleteToDo( index.Id, connection );
                DAL.AnalysisStateDal.DeleteAnalysisStates( index.Id, connection );
                DAL.ActivityLogDal.DeleteActivityLogsByTargetObject( index.Id, connection );
                DAL.BatchLogDal.DeleteBatchLogByOwnerID( index.Id, connection );
            }

            // Databases and tables own only batch-log records in this cascade. GetTables is called
            // once per database, so a server with 3 databases needs 3 table lookups.
            foreach( Database db in GetDatabases( server.Id, connection ) )
            {
                DAL.BatchLogDal.DeleteBatchLogByOwnerID( db.Id, connection );
                foreach( Table tbl in CentralDal.GetTables( db.Id, connection ) )
                {
                    DAL.BatchLogDal.DeleteBatchLogByOwnerID( tbl.Id, connection );
                }
            }

            DAL.BatchLogDal.DeleteBatchLogByOwnerID( server.Id, connection );

            // Registered rows are removed only after every lookup above has finished.
            DAL.SDTIDal.DeleteSDTIByServerId( server.Id, connection );

            // The server configuration row is the last thing deleted, after everything keyed by
            // the server's objects.
            DAL.ServerConfigurationDal.Delete( server.Id, connection );

            return true;
        }
        #endregion DeleteServer()

        #region DeleteDatabase()
        /// <summary>
        /// Deletes an database and all other records it is linked to
        /// </summary>
        /// <param name="db">Database item</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteDatabase( Database db, string connectionString )
        {
            if( db == null )
            {
                throw new ArgumentNullException( "db" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            // Opens one connection that the whole database cascade shares.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return DeleteDatabase( db, connection );
            }
        }
        /// <summary>
        /// Deletes an database and all other records it is linked to
        /// </summary>
        /// <param name="db">Database item</param>
        /// <param name="connection">The database connection</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteDatabase( Database db, SqlConnection connection )
        {
            // Same cascade as DeleteServer, scoped to one database: per-index records, batch logs
            // for each table and for the database, then the registered rows by database id. No
            // server configuration is touched.
            if( db == null )
            {
                throw new ArgumentNullException( "db" );
            }
            DAL.GeneralDal.ValidateConnection( connection );
            foreach( Index index in GetDatabaseIndexes( db.Id, connection ) )
            {
                DAL.ToDoDal.DeleteToDo( index.Id, connection );
                DAL.AnalysisStateDal.DeleteAnalysisStates( index.Id, connection );
                DAL.ActivityLogDal.DeleteActivityLogsByTargetObject( index.Id, connection );
                DAL.BatchLogDal.DeleteBatchLogByOwnerID( index.Id, connection );
            }

            foreach( Table tbl in GetTables( db.Id, connection ) )
            {
                DAL.BatchLogDal.DeleteBatchLogByOwnerID( tbl.Id, connection );
            }

            DAL.BatchLogDal.DeleteBatchLogByOwnerID( db.Id, connection );

            DAL.SDTIDal.DeleteSDTIByDatabaseId( db.Id, connection );

            return true;
        }
        #endregion DeleteDatabase()

        #region DeleteTable()
        /// <summary>
        /// Deletes an table and all other records it is linked to
        /// </summary>
        /// <param name="tbl">Table item</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteTable( Table tbl, string connectionString )
        {
            if( tbl == null )
            {
                throw new ArgumentNullException( "tbl" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            // One connection serves every delete step for the table.
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return DeleteTable( tbl, connection );
            }
        }
        /// <summary>
        /// Deletes an table and all other records it is linked to
        /// </summary>
        /// <param name="tbl">Table item</param>
        /// <param name="connection">The database connection</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteTable( Table tbl, SqlConnection connection )
        {
            // Clears the per-index records for each index on the table, then the table's batch
            // logs and its registered rows.
            if( tbl == null )
            {
                throw new ArgumentNullException( "tbl" );
            }
            DAL.GeneralDal.ValidateConnection( connection );
            foreach( Index index in GetIndexes( tbl.Id, connection ) )
            {
                DAL.ToDoDal.DeleteToDo( index.Id, connection );
                DAL.AnalysisStateDal.DeleteAnalysisStates( index.Id, connection );
                DAL.ActivityLogDal.DeleteActivityLogsByTargetObject( index.Id, connection );
                DAL.BatchLogDal.DeleteBatchLogByOwnerID( index.Id, connection );
            }
            DAL.BatchLogDal.DeleteBatchLogByOwnerID( tbl.Id, connection );
            DAL.SDTIDal.DeleteSDTIByTableId( tbl.Id, connection );
            return true;
        }
        #endregion DeleteTable()

        #region DeleteIndex()
        /// <summary>
        /// Deletes an index and all other records it is linked to
        /// </summary>
        /// <param name="idx">Index item</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteIndex( Index idx, string connectionString )
        {
            if( idx == null )
            {
                throw new ArgumentNullException( "idx" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return DeleteIndex( idx, connection );
            }
        }
        /// <summary>
        /// Deletes an index and all other records it is linked to
        /// </summary>
        /// <param name="idx">Index item</param>
        /// <param name="connection">The database connection</param>
        /// <returns>True if succeeded</returns>
        public static bool DeleteIndex( Index idx, SqlConnection connection )
        {
            // Removes the four kinds of per-object records keyed by the index's Id, then its
            // registered row. No partitions of the index are looked up here, unlike the table and
            // database cascades, which walk their indexes.
            if( idx == null )
            {
                throw new ArgumentNullException( "idx" );
            }
            DAL.GeneralDal.ValidateConnection( connection );

            DAL.ToDoDal.DeleteToDo( idx.Id, connection );
            DAL.AnalysisStateDal.DeleteAnalysisStates( idx.Id, connection );
            DAL.ActivityLogDal.DeleteActivityLogsByTargetObject( idx.Id, connection );
            DAL.BatchLogDal.DeleteBatchLogByOwnerID( idx.Id, connection );
            DAL.SDTIDal.DeleteSDTI( idx.Id, connection );

            return true;
        }
        #endregion DeleteIndex()

        #region DeletePartition()
        /// <summary>
        /// Deletes an partition and all other records it is linked to
        /// </summary>
        /// <param name="p">Partition item</param>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>True if succeeded</returns>
        public static bool DeletePartition( Partition p, string connectionString )
        {
            if( p == null )
            {
                throw new ArgumentNullException( "p" );
            }
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }

            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return DeletePartition( p, connection );
            }
        }
        /// <summary>
        /// Deletes an partition and all other records it is linked to
        /// </summary>
        /// <param name="p">Partition item</param>
        /// <param name="connection">The database connection</param>
        /// <returns>True if succeeded</returns>
        public static bool DeletePartition( Partition p, SqlConnection connection )
        {
            // Same sequence as DeleteIndex, keyed by the partition's Id.
            if( p == null )
            {
                throw new ArgumentNullException( "p" );
            }
            DAL.GeneralDal.ValidateConnection( connection );
            DAL.ToDoDal.DeleteToDo( p.Id, connection );
            DAL.AnalysisStateDal.DeleteAnalysisStates( p.Id, connection );
            DAL.ActivityLogDal.DeleteActivityLogsByTargetObject( p.Id, connection );
            DAL.BatchLogDal.DeleteBatchLogByOwnerID( p.Id, connection );
            DAL.SDTIDal.DeleteSDTI( p.Id, connection );
            return true;
        }
        #endregion DeletePartition()

        #endregion


        /// <summary>
        /// Gets all mapping information on registered objects.
        /// </summary>
        /// <param name="connectionString">The database connection string</param>
        /// <returns>A filled list of all the registered data</returns>
        public static List<LinkedSDTIRecord> GetAllSDTI( string connectionString )
        {
            if( connectionString == null )
            {
                throw new ArgumentNullException( "connectionString" );
            }
            using( SqlConnection connection = new SqlConnection( connectionString ) )
            {
                connection.Open();
                return GetAllSDTI( connection );
            }
        }


        /// <summary>
        /// Gets all mapping information on registered objects.
        /// </summary>
        /// <param name="connection">The database connection</param>
        /// <returns>A filled list of all the registered data</returns>
        public static List<LinkedSDTIRecord> GetAllSDTI( SqlConnection connection )
        {
            // Reads up to five result sets from one procedure call and returns them as one list of
            // LinkedSDTIRecord: servers first, then databases, tables, indexes and partitions.
            // Once NextResult returns false it keeps returning false, so a missing result set also
            // ends the reading of every later one.
            List<LinkedSDTIRecord> items = new List<LinkedSDTIRecord>();

            DAL.GeneralDal.ValidateConnection( connection );
            using( SqlCommand command = new SqlCommand( ProcGetAllSDTI, connection ) )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                using( SqlDataReader reader = command.ExecuteReader() )
                {
                    //	pull it out
                    while( reader.Read() )
                    {
                        // Server rows go through ReadServer, so they must match its ten-column
                        // layout, and non-empty passwords are decrypted here as well.
                        Server item = ReadServer( reader );
                        items.Add( ( LinkedSDTIRecord )item );
                    }

                    // jump to the next result set which should be the databases
                    if( reader.NextResult() )
                    {
                        while( reader.Read() )
                        {
                            // Database rows use ReadDatabase's 11-column layout.
                            Database item = ReadDatabase( reader );
                            items.Add( ( LinkedSDTIRecord )item );
                        }
                    }

                    // jump to the next result set which should be the tables
                    if( reader.NextResult() )
                    {
                        while( reader.Read() )
                        {
                            // Table rows use ReadTable's 14-column layout.
                            Table item = ReadTable( reader );
                            items.Add( ( LinkedSDTIRecord )item );
                        }
                    }

                    // jump to the next result set which should be the indexes
                    if( reader.NextResult() )
                    {
                        while( reader.Read() )
                        {
                            // Index rows use ReadIndex, so plain Index objects are produced here
                            // even for partitioned indexes. Partitions arrive separately in the
                            // fifth set.
                            Index item = ReadIndex( reader );
                            items.Add( ( LinkedSDTIRecord )item );
                        }
                    }
                    // jump to the next result set which should be the partitions
                    if( reader.NextResult() )
                    {
                        while( reader.Read() )
                        {
                            // Partition rows are mapped with ReadPartition and follow its layout,
                            // including the conditional analysis-state columns.
                            items.Add( ( LinkedSDTIRecord )ReadPartition( reader ) );
                        }
                    }
                }
            }

            // The list order follows the result sets, so servers come before databases and so on,
            // and items can be told apart by their runtime type.
            return items;
        }
    }

}
