/*
 * Hold a server, its databases, their tables and each table's indexes and partitions as one tree.
 * Each object is paired with a public list of its children that starts empty and is filled in
 * place. After GetTablesAndIndexesFast, an index stored in a single partition keeps an empty
 * Partitions list.
 */
using System.Collections.Generic;

namespace SelneNiaCore.Utility
{
    /// <summary>A server with its databases, as AutoDiscover compares them.</summary>
    public class ServerContainer
    {
        public Server Server;
        public List<DatabaseContainer> Databases = new List<DatabaseContainer>();

        public ServerContainer(Server server) { Server = server; }
    }

    public class DatabaseContainer
    {
        public Database Database;
        public List<TableContainer> Tables = new List<TableContainer>();

        public DatabaseContainer(Database database) { Database = database; }
    }

    public class TableContainer
    {
        public Table Table;
        public List<IndexContainer> Indexes = new List<IndexContainer>();

        public TableContainer(Table table) { Table = table; }
    }

    public class IndexContainer
    {
        public Index Index;
        public List<Partition> Partitions = new List<Partition>();

        public IndexContainer(Index index) { Index = index; }
    }
}
