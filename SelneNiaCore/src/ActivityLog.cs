/*
 * Extends an ActivityLogRecord with the target's server, database, table, index and partition
 * names and ids, plus page counts and fragmentation before and after, and derives display values
 * from them for the activity log viewer. When the record is a dummy entry, display properties
 * report placeholders: names read N/A, and a successful dummy reads as pending or in progress.
 * GetActionTypeString supplies the readable action name that Action.AlertText also uses.
 */
using System;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// Class used in activity log viewer of MMC
    /// </summary>
    public class ActivityLog : ActivityLogRecord
    {
        private string _serverName;
        private int _serverId;
        private string _databaseName;
        private int _databaseId;
        private string _tableName;
        private int _tableId;
        private string _indexName;
        private int _indexId;
        private long _countPagesBefore;
        private long _countPagesAfter;
        private double _fragPercentBefore;
        private double _fragPercentAfter;
        private int _partitionNumber;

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

        /// <summary>
        /// Reads N/A for a dummy entry whatever value was stored; the three name properties below
        /// behave the same way.
        /// </summary>
        public string ServerName
        {
            get { return !DummyEntry ? _serverName : "N/A"; }
            set { _serverName = value; }
        }

        public string DatabaseName
        {
            get { return !DummyEntry ? _databaseName : "N/A"; }
            set { _databaseName = value; }
        }

        public string TableName
        {
            get { return !DummyEntry ? _tableName : "N/A"; }
            set { _tableName = value; }
        }

        public string IndexName
        {
            get { return !DummyEntry ? _indexName : "N/A"; }
            set { _indexName = value; }
        }

        public long CountPagesBefore
        {
            get { return _countPagesBefore; }
            set { _countPagesBefore = value; }
        }

        public long CountPagesAfter
        {
            get { return _countPagesAfter; }
            set { _countPagesAfter = value; }
        }

        public double FragPercentBefore
        {
            get { return _fragPercentBefore; }
            set { _fragPercentBefore = value; }
        }

        public double FragPercentAfter
        {
            get { return _fragPercentAfter; }
            set { _fragPercentAfter = value; }
        }

        public int PartitionNumber
        {
            get { return _partitionNumber; }
            set { _partitionNumber = value; }
        }

        /// <summary>
        /// Success is tested first, so a failed record reports Failure even when it is a dummy
        /// entry. Only a successful dummy reports InProgress.
        /// </summary>
        public JobActivity.JobStatus ResultStatus
        {
            get 
            {
                if (!Success)
                {
                    return JobActivity.JobStatus.Failure;
                }
                else if (!DummyEntry)
                {
                    return JobActivity.JobStatus.Success;
                }
                else
                {
                    return JobActivity.JobStatus.InProgress;
                }
            }
        }

        /// <summary>
        /// Text form of the same three cases as ResultStatus: Error, Success and Pending.
        /// </summary>
        public string Result
        {
            get
            {
                if (Success == false)
                {
                    return "Error";
                }
                else if (DummyEntry == false)
                {
                    return "Success";
                }
                else
                {
                    return "Pending";                    
                }
            }
        }

        /// <summary>
        /// After minus before, so a drop from 30.5 to 2.0 gives -28.5. A negative before value
        /// returns -999 instead of a difference.
        /// </summary>
        public double FragChange
        {
            get
            {
                /* Checking _fragPercentBefore < 0 since this is a dummy value used only for 
                   UpdateStats Actions with no analysis state up to now as of 3.6.7 */
                if (_fragPercentBefore < 0)
                {
                    return -999;
                }

                return _fragPercentAfter - _fragPercentBefore;
            }
        }

        /// <summary>
        /// Negative when the target shrank; for example, 1200 pages before and 900 after gives
        /// -300.
        /// </summary>
        public long PageChange
        {
            get { return _countPagesAfter - _countPagesBefore; }
        }

        public string JobType
        {
            get
            {
                return IsScheduled ? "Scheduled" : "Manual";
            }
        }

        /// <summary>
        /// Both stamps come from DateTime.UtcNow in Action.Run, so the span does not depend on time
        /// zone. A record with no finish time set gives a negative span, because the default is
        /// DateTime.MinValue.
        /// </summary>
        public TimeSpan ProcessTime
        {
            get
            {
                return ActualFinish - ActualStart;
            }
        }

        /// <summary>
        /// ToLocalTime treats an Unspecified kind as UTC, which matches the UtcNow stamps that
        /// Action writes.
        /// </summary>
        public DateTime ActualStartLocal
        {
            get { return ActualStart.ToLocalTime(); }
       }

        public DateTime ActualFinishLocal
        {
            get { return ActualFinish.ToLocalTime(); }
        }

        /// <summary>
        /// Any value without a branch, including enum members added later, yields Unknown.
        /// </summary>
        public static string GetActionTypeString(ActionType actionType)
        {
            if (actionType == ActionType.AnalyzeFast)
            {
                return "Analyze Fast";
            }
            else if (actionType == ActionType.AnalyzeThorough)
            {
                return "Analyze Thorough";
            }
            else if (actionType == ActionType.AnalyzeThoroughSampled)
            {
                return "Analyze Thorough (Sampled)";
            }
            else if (actionType == ActionType.Reorganize)
            {
                return "Defragment Reorganize";
            }
            else if (actionType == ActionType.Rebuild)
            {
                return "Defragment Rebuild";
            }
            else if (actionType == ActionType.RebuildOnline)
            {
                return "Defragment Rebuild (Online)";
            }
            else
            {
                return "Unknown";
            }
        }
    }
}
