using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using SelneNiaCore;
using SelneNiaCore.DAL;
using Xunit;

// The core keeps static state (CoreGlobals, SDTICache, the job manager): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelneNia.Tests
{
    /// <summary>
    /// The repository the test command starts ("(local)", Windows authentication) and the monitored server played by
    /// the same SQL Server stand-in ("localhost").
    /// </summary>
    internal static class Repo
    {
        /// <summary>The repository instance (tests/run names it) and the same stand-in under another name as the monitored server.</summary>
        public static readonly string Instance = Environment.GetEnvironmentVariable("SELNENIA_TEST_INSTANCE") ?? "(local)";
        public static readonly string MonitoredServer = Instance == "(local)" ? "localhost" : Instance.Replace("localhost", "127.0.0.1");
        private static readonly object _lock = new object();
        private static int _serverId = -2000000001;

        static Repo()
        {
            CoreGlobals.RepositoryInstance = Instance;
        }

        public static string Cs
        {
            get { return CoreGlobals.RepositoryConnectionString; }
        }

        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Runs T-SQL on the stand-in in the given database (Windows authentication).</summary>
        public static object Scalar(string database, string sql)
        {
            using (SqlConnection conn = new SqlConnection(SQLHelpers.CreateRepositoryConnectionString(Instance, database)))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Registers the monitored server the way the console's register wizard does, once.</summary>
        public static int MonitoredServerId
        {
            get
            {
                lock (_lock)
                {
                    if (_serverId != -2000000001) return _serverId;
                    int id;
                    Assert.True(CoreGlobals.SdtiIdGenerator.GetNextId(out id));
                    Server server = new Server();
                    server.Id = id;
                    server.ServerId = id;
                    server.Name = MonitoredServer;
                    server.LoginName = "";
                    server.Password = "";
                    SqlBatch.SubmitAsBatches(new List<string> { SDTIDal.BuildInsertSDTIStatement(server) }, Cs);
                    Server live = SqlEnumerators.GetServer(MonitoredServer);
                    Assert.NotNull(live);
                    CentralDal.UpdateRegisteredServer(id, live, Cs);
                    SDTICache.Flush();
                    _serverId = id;
                    return id;
                }
            }
        }

        /// <summary>
        /// Creates a table with a clustered and a nonclustered index in the database (created when missing) and fills it
        /// out of key order, so both indexes are fragmented; then rediscovers the monitored server.
        /// </summary>
        public static Table CreateFragmentedTable(string database, string table, int rows = 600)
        {
            Scalar("master", "IF DB_ID('" + database + "') IS NULL CREATE DATABASE [" + database + "]");
            Scalar(database, "CREATE TABLE dbo.[" + table + "] (id int NOT NULL, pad nvarchar(300) NOT NULL)");
            Scalar(database, "CREATE CLUSTERED INDEX [cx_" + table + "] ON dbo.[" + table + "] (id)");
            Scalar(database, "CREATE NONCLUSTERED INDEX [ix_" + table + "] ON dbo.[" + table + "] (pad)");
            // the first row lays the indexes out; the rest arrive out of key order and split pages
            StringBuilder insert = new StringBuilder("INSERT INTO dbo.[" + table + "] (id, pad) VALUES ");
            for (int i = 0; i < rows; i++)
            {
                int key = (i * 397) % rows;
                insert.AppendFormat("{0}({1}, N'{2}')", i <= 1 ? "" : ",", key, new string((char)('a' + key % 26), 150) + key);
                if (i == 0)
                {
                    Scalar(database, insert.ToString());
                    insert.Length = 0;
                    insert.Append("INSERT INTO dbo.[" + table + "] (id, pad) VALUES ");
                }
            }
            if (rows > 1) Scalar(database, insert.ToString());
            AutoDiscover.AutoDiscoverServer(MonitoredServerId);
            SDTICache.Flush();
            Table found = SDTICache.GetTablesForServer(MonitoredServerId).Find(t => t.DatabaseName == database && t.Name == table);
            Assert.NotNull(found);
            return found;
        }

        public static Index GetIndex(Table table, bool clustered)
        {
            SDTICache.Flush();
            return SDTICache.GetIndexes(table.Id).Find(i => i.IsClustered == clustered);
        }

        /// <summary>The stand-in's own fragmentation figure of an index (LIMITED scan).</summary>
        public static double StandInFragmentation(Index index)
        {
            return Convert.ToDouble(Scalar(index.DatabaseName,
                "SELECT avg_fragmentation_in_percent FROM sys.dm_db_index_physical_stats(DB_ID(), OBJECT_ID('dbo." + index.TableName +
                "'), " + index.SqlId + ", NULL, 'LIMITED') WHERE index_level = 0"));
        }

        /// <summary>Submits a job the way the console does and waits for the job manager to report it.</summary>
        public static BatchLogRecord RunJob(ActionType action, SDTIRecord target)
        {
            return Wait(() => CoreGlobals.CentralJobManager.SubmitJob(action, target));
        }

        public static BatchLogRecord RunJob(BatchJob job)
        {
            return Wait(() => CoreGlobals.CentralJobManager.SubmitJob(job));
        }

        /// <summary>
        /// Waits for the submitted job's batch row to be finished. (Polled: a console screen's JobCompleted handler
        /// left subscribed by another test may throw before later handlers of that event run.)
        /// </summary>
        private static BatchLogRecord Wait(System.Action submit)
        {
            int last = 0;
            foreach (JobActivity j in CentralDal.GetRecentBatchActivity(Cs)) last = Math.Max(last, j.Id);
            submit();
            DateTime until = DateTime.UtcNow.AddSeconds(120);
            JobActivity done = null;
            while (done == null)
            {
                Assert.True(DateTime.UtcNow < until, "the job did not complete");
                Thread.Sleep(100);
                if (CoreGlobals.CentralJobManager.HasActiveJobs || CoreGlobals.CentralJobManager.PendingJobCount > 0) continue;
                done = CentralDal.GetRecentBatchActivity(Cs).Find(j => j.Id > last && j.BatchFinish != DateTime.MinValue);
            }
            SDTICache.Flush();
            return done;
        }
    }
}
