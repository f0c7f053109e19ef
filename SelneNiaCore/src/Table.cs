/*
 * Represents a table record. It adds the owning server's name, the database's name and the
 * database's SQL id to what it inherits from LinkedSDTIRecord.
 */
namespace SelneNiaCore
{
    public class Table : LinkedSDTIRecord
    {
        public Table()
        {
        }

        private string _serverName;
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        private string _databaseName;
        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        private int _databaseSqlId;
        public int DatabaseSqlId
        {
            get { return _databaseSqlId; }
            set { _databaseSqlId = value; }
        }
    }
}
