using System;
using System.Data.SqlTypes;

namespace SelneNiaCore
{
    /// <summary>
    /// A report of the repository: its number (which parameters CentralDal.GetReportDS passes), the stored
    /// procedure that produces it and the filter values passed to that procedure.
    /// </summary>
    public class SelneNiaReport
    {
        private int _id;
        private string _name;
        private string _storedProc;
        private SelneNiaReportFilter _filter = new SelneNiaReportFilter();

        public SelneNiaReport()
        {
        }

        public SelneNiaReport(int id, string name, string storedProc)
        {
            _id = id;
            _name = name;
            _storedProc = storedProc;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>The title shown to the user.</summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string StoredProc
        {
            get { return _storedProc; }
            set { _storedProc = value; }
        }

        public SelneNiaReportFilter Filter
        {
            get { return _filter; }
            set { _filter = value ?? new SelneNiaReportFilter(); }
        }

        public override string ToString()
        {
            return _name ?? "";
        }
    }

    /// <summary>
    /// Filter values of a report. An empty ServerName, DatabaseName or TableName means all; the dates (UTC)
    /// start with the widest range a SQL datetime holds, so they never overflow the parameter.
    /// </summary>
    public class SelneNiaReportFilter
    {
        private string _serverName = "";
        private DateTime _startingDate = SqlDateTime.MinValue.Value;
        private DateTime _endingDate = SqlDateTime.MaxValue.Value;
        private string _databaseName = "";
        private string _tableName = "";
        private long _minPageCount;
        private bool _isClustered;

        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value ?? ""; }
        }

        public DateTime StartingDate
        {
            get { return _startingDate; }
            set { _startingDate = Clamp(value); }
        }

        public DateTime EndingDate
        {
            get { return _endingDate; }
            set { _endingDate = Clamp(value); }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value ?? ""; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value ?? ""; }
        }

        public long MinPageCount
        {
            get { return _minPageCount; }
            set { _minPageCount = value; }
        }

        public bool IsClustered
        {
            get { return _isClustered; }
            set { _isClustered = value; }
        }

        private static DateTime Clamp(DateTime value)
        {
            if (value < SqlDateTime.MinValue.Value) return SqlDateTime.MinValue.Value;
            if (value > SqlDateTime.MaxValue.Value) return SqlDateTime.MaxValue.Value;
            return value;
        }
    }
}
