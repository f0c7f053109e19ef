/*
 * Writes batch log rows to a SQL Server database through stored procedures: BatchLogDal inserts,
 * updates and deletes them, and BatchLogRecord carries the values it sends. Each operation comes
 * as a pair of overloads. The connection-string overload opens a connection, hands it to the
 * SqlConnection overload and disposes it on return. The SqlConnection overload needs a connection
 * the caller has already opened. Unset DateTime fields (DateTime.MinValue) and a null Details are
 * sent as database NULL, and a successful insert writes the returned identifier into the record's
 * Id, which UpdateBatchLog later sends back as @ID.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
	/// <summary>
	/// Holds only static methods and constants, so nothing is kept between calls; each call builds
	/// and disposes its own SqlCommand, and the only shared settings are the timeouts read from
	/// CoreGlobals.
	/// </summary>
	public class BatchLogDal
	{
		
		#region Procedure Name Contants
		
		/// <summary>
		/// Stored procedure names run with CommandType.StoredProcedure; the parameter names each
		/// method adds below must match the names the matching procedure declares.
		/// </summary>
		private const string DELETE_BatchLogs = "p_DeleteBatchLogs";
		private const string INSERT_BatchLog = "p_InsertBatchLog";
		private const string UPDATE_BatchLog = "p_UpdateBatchLog";
		private const string DELETE_AllBatchAndActivityLogs = "p_DeleteAllBatchAndActivityLogs";
		private const string DELETE_BatchAndActivityLogs = "p_DeleteBatchAndActivityLogs";
		private const string DELETE_BatchLogsByOwner = "p_DeleteBatchLogsByOwnerID";
		
		#endregion Procedure Name Contants
		
		
		#region Methods
		
		#region Insert Methods
        /// <summary>
        /// Opens a connection for this one insert; the using block closes it even when the insert
        /// throws, and the result of the SqlConnection overload is returned unchanged.
        /// </summary>
        public static bool InsertBatchLog(BatchLogRecord item, string connectionString)
        {
			if (item == null) throw new ArgumentNullException("item");
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return InsertBatchLog(item, conn);
			}
		}
		
        /// <summary>
        /// Needs an open connection, because ValidateConnection throws otherwise. Returns true and
        /// sets item.Id only when the procedure's scalar is a decimal; null, DBNull or any other
        /// type gives false and leaves Id as it was.
        /// </summary>
        public static bool InsertBatchLog(BatchLogRecord item, SqlConnection connection)
        {
			if (item == null) throw new ArgumentNullException("item");
			GeneralDal.ValidateConnection(connection);

			using (SqlCommand cmd = new SqlCommand(INSERT_BatchLog, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
			
				cmd.Parameters.Add("@Description", SqlDbType.NVarChar).Value = item.Description;
				cmd.Parameters.Add("@ActionType", SqlDbType.Int).Value = item.ActionType;
				cmd.Parameters.Add("@BatchStart", SqlDbType.DateTime).Value = item.BatchStart;
				// A new record's DateTime fields start at DateTime.MinValue, which is read here as
				// not set and sent as NULL; any other value is sent as given. QueueTime below
				// follows the same rule.
				if (item.BatchFinish == System.DateTime.MinValue)
					cmd.Parameters.Add("@BatchFinish", SqlDbType.DateTime).Value = System.DBNull.Value;
				else
					cmd.Parameters.Add("@BatchFinish", SqlDbType.DateTime).Value = item.BatchFinish;
				cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = item.OwnerId;
				cmd.Parameters.Add("@DatabaseCount", SqlDbType.Int).Value = item.DatabaseCount;
				cmd.Parameters.Add("@TableCount", SqlDbType.Int).Value = item.TableCount;
				cmd.Parameters.Add("@IndexCount", SqlDbType.Int).Value = item.IndexCount;
				cmd.Parameters.Add("@PartitionCount", SqlDbType.Int).Value = item.PartitionCount;
				// Booleans are sent as 1 or 0 for the TINYINT parameters; for example, IsScheduled
				// true sends 1 and false sends 0.
				cmd.Parameters.Add("@IsScheduled", SqlDbType.TinyInt).Value = item.IsScheduled ? 0x01 : 0x00;
				cmd.Parameters.Add("@HasEscalation", SqlDbType.TinyInt).Value = item.HasEscalations ? 0x01 : 0x00;
				cmd.Parameters.Add("@Success", SqlDbType.TinyInt).Value = item.Success ? 0x01 : 0x00;
				// Only null becomes NULL; an empty Details string is sent as an empty string.
				if (item.Details == null)
					cmd.Parameters.Add("@Details", SqlDbType.NVarChar).Value = System.DBNull.Value;
				else
					cmd.Parameters.Add("@Details", SqlDbType.NVarChar).Value = item.Details;
				// idPolicy is sent even while it still holds the initial value set in
				// BatchLogRecord; the procedure receives that number as it is.
				cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = item.idPolicy;
				if (item.QueueTime == System.DateTime.MinValue)
					cmd.Parameters.Add("@QueueTime", SqlDbType.DateTime).Value = System.DBNull.Value;
				else
					cmd.Parameters.Add("@QueueTime", SqlDbType.DateTime).Value = item.QueueTime;

				// ExecuteScalar yields the first column of the first row, or null when the
				// procedure returns no rows.
				object o = cmd.ExecuteScalar();
				if (o is decimal)
				{
					// decimal.ToInt32 truncates toward zero and throws OverflowException outside
					// the Int32 range; for example, a scalar of 1523m sets Id to 1523.
					item.Id = decimal.ToInt32((decimal)o);
					return true;
				}
			}
			
			return false;
		}
		#endregion Insert Methods
		
		#region Update Methods

        /// <summary>
        /// Opens its own connection and delegates; a null connection string is rejected before any
        /// connection is made.
        /// </summary>
        public static int DeleteAllBatchAndActivityLog(string connectionString)
        {
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteAllBatchAndActivityLog(conn);				
			}
		}
		
        /// <summary>
        /// Runs the parameterless delete procedure and returns the row count ExecuteNonQuery
        /// reports, which is -1 if the procedure suppresses row counts.
        /// </summary>
        public static int DeleteAllBatchAndActivityLog(SqlConnection connection)
        {
			GeneralDal.ValidateConnection(connection);
				
			using (SqlCommand cmd = new SqlCommand(DELETE_AllBatchAndActivityLogs, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				// The delete commands use SqlCommandDeleteTimeout instead of the SqlCommandTimeout
				// used by insert and update.
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				
				return cmd.ExecuteNonQuery();
			}			
		}
		
        public static int DeleteBatchAndActivityLog(int targetItemId, string connectionString)
        {
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteBatchAndActivityLog(targetItemId, conn);				
			}
		}
		
        public static int DeleteBatchAndActivityLog(int targetItemId, SqlConnection connection)
        {
			GeneralDal.ValidateConnection(connection);
				
			using (SqlCommand cmd = new SqlCommand(DELETE_BatchAndActivityLogs, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
			
				cmd.Parameters.Add("@ID", SqlDbType.Int).Value = targetItemId;
				
				return cmd.ExecuteNonQuery();
			}			
		}
		
        public static int DeleteBatchLogByOwnerID(int ownerId, string connectionString)
        {
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteBatchLogByOwnerID(ownerId, conn);				
			}
		}
		
        public static int DeleteBatchLogByOwnerID(int ownerId, SqlConnection connection)
        {
			GeneralDal.ValidateConnection(connection);
				
			using (SqlCommand cmd = new SqlCommand(DELETE_BatchLogsByOwner, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
			
				cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerId;
				
				return cmd.ExecuteNonQuery();
			}			
		}
		
        public static int DeleteBatchLogs(int targetItemId, string connectionString)
        {
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteBatchLogs(targetItemId, conn);				
			}
		}
		
        public static int DeleteBatchLogs(int targetItemId, SqlConnection connection)
        {
			GeneralDal.ValidateConnection(connection);
				
			using (SqlCommand cmd = new SqlCommand(DELETE_BatchLogs, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
			
				// This procedure takes @TargetItemID, whereas DeleteBatchAndActivityLog names its
				// id parameter @ID; each name has to match its own procedure.
				cmd.Parameters.Add("@TargetItemID", SqlDbType.Int).Value = targetItemId;
				
				return cmd.ExecuteNonQuery();
			}			
		}
		#endregion Update Methods

        public static int UpdateBatchLog(BatchLogRecord item, string connectionString)
        {
			if (item == null) throw new ArgumentNullException("item");
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return UpdateBatchLog(item, conn);				
			}
		}
		
        /// <summary>
        /// Sends only ID, Description, BatchFinish, HasEscalation, Success and Details; the counts,
        /// start time, owner, policy and queue time in the record are not sent. item.Id must
        /// already hold the row's id, for example as set by a prior InsertBatchLog.
        /// </summary>
        public static int UpdateBatchLog(BatchLogRecord item, SqlConnection connection)
        {
			if (item == null) throw new ArgumentNullException("item");
			GeneralDal.ValidateConnection(connection);
				
			using (SqlCommand cmd = new SqlCommand(UPDATE_BatchLog, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
			
				cmd.Parameters.Add("@ID", SqlDbType.Int).Value = item.Id;
				cmd.Parameters.Add("@Description", SqlDbType.NVarChar).Value = item.Description;
				
				if (item.BatchFinish == System.DateTime.MinValue)
					cmd.Parameters.Add("@BatchFinish", SqlDbType.DateTime).Value = System.DBNull.Value;
				else
					cmd.Parameters.Add("@BatchFinish", SqlDbType.DateTime).Value = item.BatchFinish;
				
				cmd.Parameters.Add("@HasEscalation", SqlDbType.TinyInt).Value = item.HasEscalations;
				cmd.Parameters.Add("@Success", SqlDbType.TinyInt).Value = item.Success;
				if (item.Details == null)
					cmd.Parameters.Add("@Details", SqlDbType.NVarChar).Value = System.DBNull.Value;
				else
					cmd.Parameters.Add("@Details", SqlDbType.NVarChar).Value = item.Details;
				
				// Returns the affected-row count from ExecuteNonQuery, which is -1 if the
				// procedure suppresses row counts.
				return cmd.ExecuteNonQuery();
			}			
		}

        #endregion Methods
	}

	/// <summary>
	/// Mutable data holder filled by the caller before InsertBatchLog or UpdateBatchLog. Fields
	/// left unset keep their defaults of 0, false, null and DateTime.MinValue, and the DAL turns
	/// MinValue dates and a null Details into NULL.
	/// </summary>
	public class BatchLogRecord
	{
		private int _id;
		private string _description;
		private ActionType _actionType;
		private DateTime _batchStart;
		private DateTime _batchFinish;
		private int _ownerId;
		private int _databaseCount;
		private int _tableCount;
		private int _indexCount;
		private int _partitionCount;
		private bool _isScheduled;
		private bool _hasEscalations;
		private bool _success;
		private string _details;
        /// <summary>
        /// Starts at -2000000001 rather than 0; PolicyName compares against the same literal, so
        /// the two must be changed together.
        /// </summary>
        private int _idPolicy = -2000000001;
        private DateTime _queueTime;
        /// <summary>
        /// No method in BatchLogDal sends this value to the database.
        /// </summary>
        private string _policyName;		// just used for reporting.

        public BatchLogRecord()	{ }

		#region Properties

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
		
		
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		
		
		public ActionType ActionType
		{
			get { return _actionType; }
			set { _actionType = value; }
		}
		
		
		public DateTime BatchStart
		{
			get { return _batchStart; }
			set { _batchStart = value; }
		}
		
		
		public DateTime BatchFinish
		{
			get { return _batchFinish; }
			set { _batchFinish = value; }
		}
		
		
		public int OwnerId
		{
			get { return _ownerId; }
			set { _ownerId = value; }
		}
		
		
		public int DatabaseCount
		{
			get { return _databaseCount; }
			set { _databaseCount = value; }
		}
		
		
		public int TableCount
		{
			get { return _tableCount; }
			set { _tableCount = value; }
		}
		
		
		public int IndexCount
		{
			get { return _indexCount; }
			set { _indexCount = value; }
		}
		
		
		public int PartitionCount
		{
			get { return _partitionCount; }
			set { _partitionCount = value; }
		}
		
		
		public bool IsScheduled
		{
			get { return _isScheduled; }
			set { _isScheduled = value; }
		}
		
		
		public bool HasEscalations
		{
			get { return _hasEscalations; }
			set { _hasEscalations = value; }
		}
		
		
		public bool Success
		{
			get { return _success; }
			set { _success = value; }
		}
		
		
		public string Details
		{
			get { return _details; }
			set { _details = value; }
		}

		public int idPolicy 
		{ 
            get { return _idPolicy; }
            set { _idPolicy = value; }
		}

        /// <summary>
        /// Returns "n/a" whenever idPolicy still equals the initial -2000000001, even if a name was
        /// set; otherwise it returns the stored name, which may be null.
        /// </summary>
        public string PolicyName 
		{ 
            get 
            {
                if (_idPolicy == -2000000001)
                    return "n/a";
                return _policyName; 
            }
            set { _policyName = value; }
		}

        /// <summary>
        /// On insert, MinValue is sent as NULL; UpdateBatchLog does not send this field at all.
        /// </summary>
        public DateTime QueueTime
        {
            get { return _queueTime; }
            set { _queueTime = value; }
        }
		#endregion
	}
}
