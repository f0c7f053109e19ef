using System;
using System.Data.SqlClient;
using SelneNiaCore.DAL;

namespace SelneNiaCore.Alerting
{
    /// <summary>
    /// One raised alert, as stored in the AlertHistory table and shown by the console's alert history grid.
    /// Description and AlertType come from the AlertMap entry of the alert id; the object names are filled
    /// in by the repository from the alert's index id when the record is stored.
    /// </summary>
    public class AlertHistoryRecord
    {
        private int _recordId = -2000000001;
        private AlertId _id;
        private string _value;
        private string _description;
        private string _details;
        private int _policyId = -2000000001;
        private string _policyName;
        private int _targetItemId = -2000000001;
        private int _actionTypeId;
        private string _serverName;
        private string _databaseName;
        private string _tableName;
        private string _indexName;
        private int _partitionNumber;
        private DateTime _dateTimeUtc;

        /// <summary>
        /// A new alert raised now. info (may be null) supplies the policy and the index the alert is about.
        /// </summary>
        public AlertHistoryRecord(AlertId id, string value, string details, IAlertInfo info)
        {
            _id = id;
            _value = value ?? "";
            _details = details;
            _description = BuildDescription(id, _value);
            _dateTimeUtc = DateTime.UtcNow;

            if (info != null)
            {
                _policyId = info.AlertPolicyId(id);
                _policyName = info.AlertPolicyName(id);
                _targetItemId = info.AlertIndexId(id);
                _actionTypeId = info.AlertIndexActionType(id);
            }
        }

        /// <summary>
        /// A stored alert, from a row of p_GetAlertHistory.
        /// </summary>
        internal AlertHistoryRecord(SqlDataReader reader)
        {
            int j = 0;
            _recordId = SQLHelpers.GetInt32(reader, j++);
            _id = (AlertId)SQLHelpers.GetInt32(reader, j++);
            j++; // AlertType: always taken from the AlertMap
            _value = SQLHelpers.GetString(reader, j++);
            _details = SQLHelpers.GetString(reader, j++);
            _policyId = SQLHelpers.GetInt32(reader, j++);
            _policyName = SQLHelpers.GetString(reader, j++);
            _targetItemId = SQLHelpers.GetInt32(reader, j++);
            _actionTypeId = SQLHelpers.GetInt32(reader, j++);
            _serverName = SQLHelpers.GetString(reader, j++);
            _databaseName = SQLHelpers.GetString(reader, j++);
            _tableName = SQLHelpers.GetString(reader, j++);
            _indexName = SQLHelpers.GetString(reader, j++);
            _partitionNumber = SQLHelpers.GetInt32(reader, j++);
            _dateTimeUtc = DateTime.SpecifyKind(SQLHelpers.GetDateTime(reader, j++), DateTimeKind.Utc);
            _description = BuildDescription(_id, _value);
        }

        private static string BuildDescription(AlertId id, string value)
        {
            string name = AlertMap.GetName(id);
            try
            {
                return string.Format(name, value);
            }
            catch (FormatException)
            {
                return name;
            }
        }

        /// <summary>The repository's id of the stored record.</summary>
        public int RecordID
        {
            get { return _recordId; }
            internal set { _recordId = value; }
        }

        public AlertId ID
        {
            get { return _id; }
        }

        /// <summary>The alert's value (for example the number of days), as set in the policy.</summary>
        public string Value
        {
            get { return _value; }
        }

        public string Description
        {
            get { return _description; }
        }

        public AlertType AlertType
        {
            get { return AlertMap.GetAlertType(_id); }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        /// <summary>Details on one line, for the grid.</summary>
        public string DetailsStripNewLine
        {
            get
            {
                if (string.IsNullOrEmpty(_details))
                {
                    return "";
                }
                return _details.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
            }
        }

        public int PolicyId
        {
            get { return _policyId; }
        }

        public string PolicyName
        {
            get { return _policyName ?? ""; }
        }

        /// <summary>The index or partition the alert is about (-2000000001 = none).</summary>
        public int TargetItemId
        {
            get { return _targetItemId; }
        }

        public int ActionTypeId
        {
            get { return _actionTypeId; }
        }

        /// <summary>The action on the index, as text ("" when the alert is not about an action).</summary>
        public string ActionType
        {
            get
            {
                if (_actionTypeId == (int)DAL.ActionType.Unknown)
                {
                    return "";
                }
                return ActivityLog.GetActionTypeString((DAL.ActionType)_actionTypeId);
            }
        }

        public string ServerName
        {
            get { return _serverName ?? ""; }
        }

        public string DatabaseName
        {
            get { return _databaseName ?? ""; }
        }

        public string TableName
        {
            get { return _tableName ?? ""; }
        }

        public string IndexName
        {
            get { return _indexName ?? ""; }
        }

        /// <summary>The partition number when the alert is about a partition, else 0.</summary>
        public int PartitionNumber
        {
            get { return _partitionNumber; }
        }

        /// <summary>When the alert was raised, in local time (for display).</summary>
        public DateTime DateTime
        {
            get { return _dateTimeUtc.ToLocalTime(); }
        }

        /// <summary>When the alert was raised, in UTC (as stored).</summary>
        public DateTime DateTimeUtc
        {
            get { return _dateTimeUtc; }
        }
    }
}
