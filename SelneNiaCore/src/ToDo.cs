/*
 * Turns a to-do record into text for display. The numeric problem code becomes "Caution" or
 * "Critical" wording, and the recommended action becomes "Rebuild" or "Reorganize". It also
 * supplies a local detection time and names for the server, database, table and index.
 */
namespace SelneNiaCore
{
    /// <summary>
    /// ToDo is the a "to do" item that displays in the "to do" list in the console tabs
    /// 
    /// All to do actions defragment database tables (or part of a table)
    /// </summary>
    public class ToDo : SelneNiaCore.DAL.ToDoRecord
    {
        #region fields
        private string _serverName;
        #endregion

        #region properties
        public int ServerId { get; set; }

        public int DatabaseId { get; set; }

        public int TableId { get; set; }

        public int IndexId { get; set; }

        /// <summary> Name of the Server </summary>
        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }

        private string _databaseName;
        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        private string _tableName;
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        private string _indexName;
        public string IndexName
        {
            get { return _indexName; }
            set { _indexName = value; }
        }

        /// <summary>
        /// This string property shares its name with the FragLevel enum, so inside this class the
        /// name means the property. A problem code of 1 gives "Caution"; any other value, including
        /// 0, gives "Critical".
        /// </summary>
        public string FragLevel
        {
            get
            {
                if (base.Problem == 1)
                {
                    return "Caution";
                }
                else
                {
                    return "Critical";
                }
            }
        }

        private bool _isClustered;
        public bool IsClustered
        {
            set { _isClustered = value; }
            get { return _isClustered; }
        }

        public string IsClusteredString
        {
            get
            {
                if (_isClustered == true)
                    return "Yes";
                else
                    return "No";
            }
        }

        /// <summary>
        /// Hides the numeric Problem of the base record, which stays reachable through
        /// base.Problem; the same rule maps 1 to caution and everything else to critical.
        /// </summary>
        public string Problem
        {
            get
            {
                if (base.Problem == 1)
                {
                    return "Exceeds caution level";
                }
                else
                {
                    return "Exceeds critical level";
                }
            }
        }

        public string Solution
        {
            get
            {
                // Both rebuild actions show as "Rebuild"; every other action, whatever it is,
                // shows as "Reorganize".
                if (RecommendedAction == SelneNiaCore.DAL.ActionType.Rebuild || RecommendedAction == SelneNiaCore.DAL.ActionType.RebuildOnline)
                {
                    return "Rebuild";
                }
                else
                {
                    return "Reorganize";
                }
            }
        }

        public System.DateTime DetectedOnLocal
        {
            get
            {
                // ToLocalTime leaves a value of Local kind unchanged and treats an Unspecified
                // value as UTC.
                return DetectedOn.ToLocalTime();
            }
        }

        private int _partitionNumber;
        public int PartitionNumber
        {
            get { return _partitionNumber; }
            set { _partitionNumber = value; }
        }
        #endregion
    }
}
