/*
 * Reads what exists right now on a SQL Server instance from its system catalog. GetServer probes
 * one server for its version and edition. GetDatabases lists that server's online databases.
 * GetTablesAndIndexesFast reads one database's tables, indexes and partitions from a single result
 * set into a TableContainer tree. Each level copies the server name, version and engine edition
 * down from its parent, so a Database or Table can be used to reconnect without the objects above
 * it. The version that GetServer reads chooses between the SQL 2000 query and the later query in
 * each following call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using BBS.TracerX;
using SelneNiaCore.DAL;
using SelneNiaCore.Properties;
using SelneNiaCore.Utility;

namespace SelneNiaCore
{
    /// <summary>
    /// Reads the objects that exist now on a monitored server: the server itself, its databases and their tables,
    /// indexes and partitions. The objects come back unregistered (ids are the sentinel).
    /// </summary>
    public static class SqlEnumerators
    {
        private static Logger logX = Logger.GetLogger("SelneNiaCore.SqlEnumerators");

        /// <summary>Connects to the server and reads its version and edition; null when it can't be reached.</summary>
        public static Server GetServer(string name)
        {
            // Any failure, such as an unreachable server, a failed login or a timeout, is logged
            // and turned into null, so callers must check for null before using the result.
            try
            {
                using (SqlConnection conn = SQLHelpers.GetConnection(name, "master"))
                using (SqlCommand cmd = new SqlCommand("SELECT CONVERT(int, SERVERPROPERTY('EngineEdition'))", conn))
                {
                    cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    Server server = new Server();
                    server.Name = name;
                    // The major version number is mapped through ToServerVersion. For example, 10
                    // gives SQL2008 and 13 gives SQL2012.
                    server.ServerVersion = ToServerVersion(SQLHelpers.GetSqlVersion(conn));
                    object edition = cmd.ExecuteScalar();
                    // When SERVERPROPERTY yields NULL, ExecuteScalar returns DBNull, which is not
                    // an int. The edition then becomes Unknown instead of failing on the cast.
                    server.EngineEdition = edition is int ? (EngineEdition)(int)edition : EngineEdition.Unknown;
                    return server;
                }
            }
            catch (Exception ex)
            {
                logX.Error("GetServer(" + name + ")", ex);
                return null;
            }
        }

        /// <summary>
        /// Every major version from 11 up collapses to SQL2012, so 15 is handled like 11. Majors
        /// below 8 give Unknown, and Unknown takes the non-2000 catalog queries in the methods
        /// below.
        /// </summary>
        private static ServerVersionType ToServerVersion(int major)
        {
            if (major >= 11) return ServerVersionType.SQL2012;
            switch (major)
            {
                case 8: return ServerVersionType.SQL2000;
                case 9: return ServerVersionType.SQL2005;
                case 10: return ServerVersionType.SQL2008;
                default: return ServerVersionType.Unknown;
            }
        }

        /// <summary>The online databases of the server.</summary>
        public static List<Database> GetDatabases(Server server)
        {
            // Only SQL2000 reads sysdatabases. Every other version, including Unknown, reads
            // sys.databases, where state 0 means ONLINE. Unlike GetServer, this method catches
            // nothing, so connection or query errors reach the caller.
            string sql = server.ServerVersion == ServerVersionType.SQL2000
                ? "SELECT name, dbid FROM master.dbo.sysdatabases WHERE DATABASEPROPERTYEX(name, 'Status') = 'ONLINE' ORDER BY name"
                : "SELECT name, database_id FROM sys.databases WHERE state = 0 ORDER BY name";
            List<Database> list = new List<Database>();
            using (SqlConnection conn = SQLHelpers.GetConnection(server.Name, "master"))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Database db = new Database();
                        db.Name = reader.GetString(0);
                        // Reading through GetValue and Convert handles both id column types:
                        // sysdatabases.dbid is smallint and sys.databases.database_id is int.
                        db.SqlId = Convert.ToInt32(reader.GetValue(1));
                        // Ids 1 to 4 are master, tempdb, model and msdb.
                        db.IsSystem = db.SqlId <= 4;
                        db.ServerName = server.Name;
                        db.ServerVersion = server.ServerVersion;
                        db.EngineEdition = server.EngineEdition;
                        list.Add(db);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the tables of a database with their indexes (heaps left out) and, for partitioned indexes, their
        /// partitions, in one query. Returns false when the database could not be read.
        /// </summary>
        public static bool GetTablesAndIndexesFast(Database database, out List<TableContainer> tables)
        {
            // The list is assigned before the try block, so the caller always gets a list, never
            // null, even when false is returned. GetTables and GetIndexes rely on this.
            tables = new List<TableContainer>();
            try
            {
                string sql = database.ServerVersion == ServerVersionType.SQL2000
                    ? Resources.GetTablesAndIndexes2000
                    : Resources.GetTablesAndIndexes2005;
                using (SqlConnection conn = SQLHelpers.GetConnection(database.ServerName, database.Name))
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        TableContainer table = null;
                        IndexContainer index = null;
                        // Columns are read by position: table id, schema, table name, is-system,
                        // index id, index name, is-clustered and partition number. The grouping
                        // needs rows ordered by table and then by index. For example, rows
                        // (5,1,p1), (5,1,p2), (5,2,p1) and (7,1,p1) give table 5 with index 1
                        // holding two partitions and index 2 holding one, then table 7.
                        while (reader.Read())
                        {
                            int tableSqlId = reader.GetInt32(0);
                            // A new table starts only when the id differs from the previous row's.
                            // If rows for one table were not adjacent, that table would be added
                            // twice.
                            if (table == null || table.Table.SqlId != tableSqlId)
                            {
                                Table t = new Table();
                                t.SqlId = tableSqlId;
                                t.SchemaName = reader.GetString(1);
                                t.Name = reader.GetString(2);
                                t.IsSystem = reader.GetBoolean(3);
                                t.ServerName = database.ServerName;
                                t.DatabaseName = database.Name;
                                t.DatabaseSqlId = database.SqlId;
                                t.ServerVersion = database.ServerVersion;
                                t.EngineEdition = database.EngineEdition;
                                table = new TableContainer(t);
                                tables.Add(table);
                                // Index ids repeat across tables (clustered indexes are 1 in every
                                // table). Resetting here stops table 7's index 1 from being taken
                                // as a continuation of table 5's index 1.
                                index = null;
                            }
                            int indexSqlId = reader.GetInt32(4);
                            if (index == null || index.Index.SqlId != indexSqlId)
                            {
                                Index i = new Index();
                                i.SqlId = indexSqlId;
                                i.Name = reader.GetString(5);
                                i.IsClustered = reader.GetBoolean(6);
                                Locate(i, database, table.Table);
                                index = new IndexContainer(i);
                                table.Indexes.Add(index);
                            }
                            // Each row adds one partition, so an unpartitioned index briefly holds
                            // a single Partition until the pass after the reader removes it.
                            Partition p = new Partition();
                            p.SqlId = reader.GetInt32(7);
                            // A partition has no name of its own and carries its index's name as
                            // both Name and IndexName.
                            p.Name = index.Index.Name;
                            p.IndexName = index.Index.Name;
                            p.IndexSqlId = indexSqlId;
                            p.IsClustered = index.Index.IsClustered;
                            Locate(p, database, table.Table);
                            index.Partitions.Add(p);
                        }
                    }
                }
                // An index stored in one partition is its own target: only partitioned indexes list partitions.
                foreach (TableContainer t in tables)
                {
                    foreach (IndexContainer i in t.Indexes)
                    {
                        if (i.Partitions.Count < 2) i.Partitions.Clear();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logX.Error("GetTablesAndIndexesFast(" + database.ServerName + "." + database.Name + ")", ex);
                return false;
            }
        }

        /// <summary>Sets where an index or partition lives: its server, database and table.</summary>
        private static void Locate(Index index, Database database, Table table)
        {
            index.SchemaName = table.SchemaName;
            index.IsSystem = table.IsSystem;
            index.ServerName = database.ServerName;
            index.DatabaseName = database.Name;
            index.DatabaseSqlId = database.SqlId;
            index.TableName = table.Name;
            index.TableSqlId = table.SqlId;
            index.ServerVersion = database.ServerVersion;
            index.EngineEdition = database.EngineEdition;
        }

        /// <summary>
        /// The success flag is ignored, so a database that can't be read gives an empty list, just
        /// like one with no tables. Each call still runs the full query, including indexes and
        /// partitions.
        /// </summary>
        public static List<Table> GetTables(Database database)
        {
            List<TableContainer> containers;
            GetTablesAndIndexesFast(database, out containers);
            return containers.ConvertAll(c => c.Table);
        }

        /// <summary>
        /// Rebuilds just enough of a Database from the fields the table carries, reruns the whole
        /// database query and finds the table by SqlId. A table that no longer exists, or a failed
        /// read, gives an empty list. Partition lists are read but dropped from the result.
        /// </summary>
        public static List<Index> GetIndexes(Table table)
        {
            Database database = new Database();
            database.Name = table.DatabaseName;
            database.SqlId = table.DatabaseSqlId;
            database.ServerName = table.ServerName;
            database.ServerVersion = table.ServerVersion;
            database.EngineEdition = table.EngineEdition;
            List<TableContainer> containers;
            GetTablesAndIndexesFast(database, out containers);
            TableContainer match = containers.Find(c => c.Table.SqlId == table.SqlId);
            return match == null ? new List<Index>() : match.Indexes.ConvertAll(c => c.Index);
        }
    }
}
