using System;
using System.Data;
using System.Data.SqlClient;
using SelneNiaCore.DAL;
using SelneNiaCore.Properties;
using BBS.TracerX;

namespace SelneNiaCore
{
    /// <summary>
    /// Represents a single index.
    /// </summary>
    public class Index : LinkedSDTIRecord, IEquatable<Index>
    {
        #region Fields

        private string _serverName;
        private int _databaseSqlId;
        private string _databaseName;

        private int _tableSqlId;
        private string _tableName;

        #endregion

        private static readonly Logger _logX = Logger.GetLogger("SelneNia.Core.Index"); 

        #region Constructors

        public Index()
            : base()
        {
        }

        public Index(Index i)
            : base(i)
        {
            _serverName = i._serverName;
            _databaseSqlId = i._databaseSqlId;
            _databaseName = i._databaseName;
            _tableSqlId = i._tableSqlId;
            _tableName = i._tableName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name of the server. Required for some operations.
        /// </summary>
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        /// <summary>
        /// Database ID of the owning database (for look-up on current server)
        /// </summary>
        public int DatabaseSqlId
        {
            get { return _databaseSqlId; }
            set { _databaseSqlId = value; }
        }

        /// <summary>
        /// Actual name of the owning database
        /// </summary>
        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        /// <summary>
        /// Table ID of the owning table (for look-up on current server)
        /// </summary>
        public int TableSqlId
        {
            get { return _tableSqlId; }
            set { _tableSqlId = value; }
        }

        /// <summary>
        /// Actual name of the owning table
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public virtual String IndexName
        {
            get
            {
                return Name;
            }
            set
            {
            }
        }
        #endregion

        #region IEquatable implementation
        public bool Equals(Index other)
        {
            if (other == null)
                return false;

            return this.Id == other.Id;
        }
        #endregion

        #region Misc

        /// <summary>
        /// Return true if online index rebuild operations are supported for this index. This is mainly to check
        /// for unsupported data types.
        /// </summary>
        /// <returns></returns>
        internal bool IsRebuildOnlineSupported()
        {
            try
            {
                // ignore online state on older server versions, it's not supported on these machines
                if (ServerVersionType.SQL2000 == ServerVersion)
                {
                    return false;
                }

                // online rebuild is not supported on SQL2005 Workgroup or Express editions
                if ((ServerVersionType.SQL2005 == ServerVersion) &&
                    (EngineEdition.Enterprise != EngineEdition))
                {
                    return false;
                }

                // if any of the index key columns are MAX text types, or image, then online rebuilds are not supported on pre-2012 versions of SQL. In SQL 2012, these column types are allowed as nonkey columns using the ALTER INDEX and CREATE INDEX statements. For more information, see ALTER INDEX (Transact-SQL) and CREATE INDEX (Transact-SQL).

                // get column types
                SqlConnection connection = SQLHelpers.GetConnection(ServerName, DatabaseName);

                string sql;

                // get columns from either the index or the table, when it's a clustered index
                if (IsClustered == true)
                {
                    sql = string.Format(
                        Resources.GetTableColumnTypes,
                        SQLHelpers.CreateBracketedString(DatabaseName),
                        SQLHelpers.CreateSafeString(
                            string.Format(
                                "{0}.{1}",
                                SQLHelpers.CreateBracketedString(SchemaName),
                                SQLHelpers.CreateBracketedString(TableName)
                                )
                            ),
                        SQLHelpers.CreateSafeString(Name)
                        );
                }
                else
                {
                    sql = string.Format(
                        Resources.GetIndexColumnTypes,
                        SQLHelpers.CreateBracketedString(DatabaseName),
                        SQLHelpers.CreateSafeString(
                            string.Format(
                                "{0}.{1}",
                                SQLHelpers.CreateBracketedString(SchemaName),
                                SQLHelpers.CreateBracketedString(TableName)
                                )
                            ),
                        SQLHelpers.CreateSafeString(Name)
                        );
                }

                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandType = CommandType.Text;
                command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    string dataType = SQLHelpers.GetString(reader, (int) IndexTableColumnsIndex.DataType).ToLower();
                    switch (dataType)
                    {
                        case "text":
                        case "ntext":
                        case "image":
                        case "xml": // yukon / 2005 and up
                        case "geography": // yukon / 2005 and up
                        case "geometry": // yukon / 2005 and up
                        case "hierarchyid": // yukon / 2005 and up
                            if (ServerVersionType.SQL2012 > ServerVersion)
                            {
                                // unsupported data types
                                reader.Close();
                                connection.Close();
                                return false;
                            }
                            break;
                        default:
                            // no problemo
                            break;
                    }
                    // check column object_ids; we will consider a value of -1 as an unsupported type
                    if (SQLHelpers.GetInt16(reader, (int) IndexTableColumnsIndex.ObjectId) == -1)
                    {
                        reader.Close();
                        connection.Close();
                        return false;
                    }
                }
                reader.Close();
                connection.Close();

                return true;
            }
            catch(Exception e)
            {
                // Assume it's a connection failure. Let the error happen later.
                ExceptionLogger.Log("Index.IsRebuildOnlineSupported() Exception:", e);
                return true;
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents an index partition.
    /// </summary>
    public class Partition : Index
    {
        private int _indexSqlId;
        private string _indexName;

        #region Properties

        /// <summary>
        /// ID of owning index (for look-up on current server)
        /// </summary>
        public int IndexSqlId
        {
            get { return _indexSqlId; }
            set { _indexSqlId = value; }
        }

        /// <summary>
        /// Actual name of owning index
        /// </summary>
        public override string IndexName
        {
            get { return _indexName; }
            set { _indexName = value; }
        }

        public override string ScopedName => $"Partition {SqlId}";

        /// <summary>
        /// The partition number of this partition
        /// </summary>
        public int PartitionNumber
        {
            get { return SqlId; }
        }
        #endregion
    }

    /// <summary>
    /// An index that includes all of its partitions.
    /// </summary>
    public class IndexWithPartitions : Index
    {
        /// <summary>
        /// List of partitions of this index.
        /// </summary>
		public System.Collections.Generic.List<Partition> Partitions;

        #region Constructors

        /// <summary>
        /// Build a partitioned index.
        /// </summary>
        /// <param name="i"></param>
        public IndexWithPartitions(Index i)
            : base(i)
        {
            GetPartitions();
        }
        #endregion

        #region Misc

        private void GetPartitions()
        {
            Partitions = SDTICache.GetPartitions(IndexId);
        }
        #endregion
    }

    /// <summary>
    /// An index that includes all of its partitions and has some fill factor properties.
    /// </summary>
    public class IndexWithFillFactor : IndexWithPartitions
    {
        /// <summary>
        /// Fill factor for this index (0-100).
        /// </summary>
        public int FillFactor;

        /// <summary>
        /// PadIndex option value.
        /// </summary>
        public bool PadIndex;

        #region Constructors

        /// <summary>
        /// Build an index with fill factor properties from a
        /// LinkedSDTIRecord.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="fillFactor"></param>
        /// <param name="padIndex"></param>
        public IndexWithFillFactor(LinkedSDTIRecord record, int fillFactor, bool padIndex)
            : base( (Index)record )
        {
            FillFactor = fillFactor;
            PadIndex = padIndex;
        }
        #endregion
    }

    /// <summary>
    /// Represents an index action record for display in the activity log window.
    /// </summary>
    public class IndexActivity
    {
        /// <summary>
        /// This is UTC stored in SQL repository
        /// </summary>
        private DateTime _startTime;        
        private ActionType _actionType;
        private double _averageFragPercent;
        private double _fragChange;
        private long _pageCount;
        private long _pageChange;

        /// <summary>
        /// This is the local time.
        /// </summary>
        public DateTime ActualStart
        {
            get { return this._startTime.ToLocalTime(); }
            set { this._startTime = value; }
        }

        public ActionType ActionType
        {
            get { return this._actionType; }
            set { this._actionType = value; }
        }

        public double AvgFragPercent
        {
            // Round the display
            get { return Math.Round(this._averageFragPercent, 2); }
            set { this._averageFragPercent = value; }
        }

        public double FragChange
        {
            get { return Math.Round(this._fragChange, 2); }
            set { this._fragChange = value; }
        }

        public long CountPages
        {
            get { return this._pageCount; }
            set { this._pageCount = value; }
        }      

        public long PageChange
        {
            get { return this._pageChange; }
            set { this._pageChange = value; }
        }

        public string ActionTypeString
        {
            get
            {
                if (ActionType == ActionType.AnalyzeFast)          return "Analyze Fast";
                if (ActionType == ActionType.AnalyzeThorough)      return "Analyze Thorough";
                if (ActionType == ActionType.AnalyzeThoroughSampled) return "Analyze Thorough (Sampled)";
                if (ActionType == ActionType.Reorganize)      return "Defragment Reorganize";
                if (ActionType == ActionType.Rebuild)         return "Defragment Rebuild";
                if (ActionType == ActionType.RebuildOnline)   return "Defragment Rebuild (Online)";
                return "Unknown";
            }
        }

        public string ActualStartString
        {
            get { return ActualStart.ToString(); }
        }
    }

    /// <summary>
    /// A job activity coming from the batch_log table.
    /// </summary>
    public class JobActivity : BatchLogRecord
    {
        #region Fields

        /// <summary>
        /// Filter to use, defaults to -1 (no filter specified - should error).
        /// </summary>
        private int _resultsFilter = -1;

        /// <summary>
        /// Filter to use, defaults to -1 (no filter specified - should error).
        /// </summary>
        private int _actionFilter = -1;

        /// <summary>
        /// Filter to use, defaults to -1 (no filter specified - should error).
        /// </summary>
        private int _typeFilter = -1;

        #region SQL-Related Fields

        private string _serverName;
        private int _serverId;

        private string _databaseName;
        private int _databaseId;

        private string _tableName;
        private int _tableId;

        private string _indexName;
        private int _indexId;

        private string _partitionNumberString;
        #endregion
        #endregion

        #region Constructors

        public JobActivity()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Return true if this record represents a job that is currently in the queue or is currently running.
        /// </summary>
        public bool JobInProgress
        {
            get
            {
                return (BatchFinish == DateTime.MinValue);
            }
        }

        /// <summary>
        /// The timestamp the batch was recorded as started changed to local time
        /// </summary>
        public DateTime BatchStartLocal
        {
            get { return (this.BatchStart.ToLocalTime()); }
        }

        /// <summary>
        /// The timestamp the batch was recorded as finished changed to local time
        /// </summary>
        public DateTime BatchFinishLocal
        {
            get { return (this.BatchFinish.ToLocalTime()); }
        }

        public int ResultsFilter 
        {
            get { return this._resultsFilter; }
            set { this._resultsFilter = value; }
        }

        public int ActionFilter
        {
            get { return this._actionFilter; }
            set { this._actionFilter = value; }
        }

        public int TypeFilter 
        {
            get { return this._typeFilter; }
            set { this._typeFilter = value; }
        }

        public int ServerId
        {
            get { return _serverId; }
            set { _serverId = value; }
        }

        public int DatabaseId
        {
            get { return _databaseId; }
            set { _databaseId = value; }
        }

        public int TableId
        {
            get { return _tableId; }
            set { _tableId = value; }
        }

        public int IndexId
        {
            get { return _indexId; }
            set { _indexId = value; }
        }

        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        public string DatabaseName
        {
            get
            {
                if (String.IsNullOrEmpty(_databaseName))
                {
                    if (DatabaseCount != 1)
                        return string.Format("{0} databases", DatabaseCount);
                    return "1 database";
                }
                    
                return _databaseName; 
            }
            set { _databaseName = value; }
        }

        public string TableName
        {
            get
            {
                if (String.IsNullOrEmpty(_tableName))
                {
                    if (TableCount != 1)
                        return string.Format("{0} tables", TableCount);
                    return "1 table";
                }

                return _tableName;
            }
            set { _tableName = value; }
        }

        public string IndexName
        {
            get
            {
                if (String.IsNullOrEmpty(_indexName))
                {
                    if (IndexCount != 1)
                        return string.Format("{0} indexes", IndexCount);
                    return "1 index";
                }

                return _indexName;
            }
            set { _indexName = value; }
        }

        public string PartitionNumberString
        {
            get
            {
                if (1 == PartitionCount)
                {
                    if ("0" == _partitionNumberString)
                        return "1";
                    return _partitionNumberString;
                }
                return string.Format("{0} partitions", PartitionCount);
            }
            set { _partitionNumberString = value; }
        }

        public enum JobStatus
        {
            Success,
            Failure,
            InProgress
        }

        public JobStatus Result
        {
            get
            {
                if (!JobInProgress)
                {
                    if (!Success)
                    {
                        return JobStatus.Failure;
                    }
                    return JobStatus.Success;
                }
                return JobStatus.InProgress;
            }
        }

        public string ResultString
        {
            get
            {
                if (!JobInProgress)
                {
                    if (!Success)
                    {
                        return "Failure";
                    }
                    return "Success";
                }
                return "In Progress";
            }

        }

        /// <summary>
        /// The job type (manual or automated) based on the value of policy ID
        /// </summary>
        public string JobType
        {
            get
            {
                return (idPolicy == -2000000001) ? "Manual" : "Automated";
            }
        }

        /// <summary>
        /// The defrag action type description
        /// </summary>
        public string ActionTypeString
        {
            get
            {
                if (ActionType == ActionType.AnalyzeFast)          return "Analyze Fast";
                if (ActionType == ActionType.AnalyzeThorough)      return "Analyze Thorough";
                if (ActionType == ActionType.AnalyzeThoroughSampled) return "Analyze Thorough (Sampled)";
                if (ActionType == ActionType.Reorganize)      return "Defragment Reorganize";
                if (ActionType == ActionType.Rebuild)         return "Defragment Rebuild";
                if (ActionType == ActionType.RebuildOnline)   return "Defragment Rebuild (Online)";
                return "Unknown";

            }
        }

        public TimeSpan ProcessTime
		{
			get
			{
                return BatchFinish - BatchStart;
			}
		}

		/// <summary>
		/// The index level activity associated with this BatchId from the activity_log table.
		/// Returns at least one entry.
        /// <para>However, CAUTION!!! This grabs all the lots rows. It's a heavy query</para>
        /// <para>Use this only when you see the object expanded</para>
		/// </summary>
		public System.Collections.Generic.List<ActivityLog> IndexActivity
		{
			get
			{
                System.Collections.Generic.List<ActivityLog> acts = CentralDal.GetRecentActivityForBatchID(
                    this.Id,
                    this.ResultsFilter,
                    this.ActionFilter,
                    this.TypeFilter,
                    CoreGlobals.RepositoryConnectionString
                    );

				if (acts.Count == 0)
				{
					acts.Add(new ActivityLog());
                    acts[0].DummyEntry = true;
					acts[0].IsScheduled = !(idPolicy == -2000000001);
					acts[0].Details = this.Details;
                    if (this.JobInProgress)
                    {
                        acts[0].Success = true;
                    }
				}
				return acts;
			}
        }
        #endregion
    }
}
