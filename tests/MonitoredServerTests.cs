/*
 * Runs discovery, analysis and defragmentation jobs against the monitored server set up by Repo,
 * on fragmented tables that Repo creates in one database per class. Each test builds its own table
 * and runs a job through Repo.RunJob. It then checks the stored batch, its activity rows and the
 * index state read back through SDTICache, mostly by way of AssertRecorded. Stored fragmentation
 * is compared with Repo.StandInFragmentation to two decimal places. Other tests cover discovery
 * dropping vanished objects with their policy rules, a job on an unreachable server, a resource
 * check holding a job back and the online rebuild limit.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using SelneNiaCore;
using SelneNiaCore.Chronos;
using SelneNiaCore.DAL;
using SelneNiaCore.ResourceCheck;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>Discovery, analysis and defragmentation on the monitored server the stand-in plays.</summary>
    public class MonitoredServerTests
    {
        /// <summary>
        /// One database name for the whole class, made unique by Repo.Unique, so every test's
        /// tables sit side by side in it.
        /// </summary>
        private static readonly string Db = Repo.Unique("frag");

        private static List<ActivityLog> Activity(BatchLogRecord batch)
        {
            return CentralDal.GetRecentActivityForBatchID(batch.Id, Repo.Cs);
        }

        /// <summary>Checks the stored batch and its activity rows, and returns the stored state of the index.</summary>
        private static Index AssertRecorded(BatchLogRecord batch, ActionType action, int indexId, int stateBefore, int actions)
        {
            // The batch details are the assertion message, so a failed job shows why it failed.
            Assert.True(batch.Success, batch.Details);
            // The batch must also appear in the recent batch list with the same action type and a
            // success flag.
            JobActivity stored = CentralDal.GetRecentBatchActivity(Repo.Cs).Find(j => j.Id == batch.Id);
            Assert.NotNull(stored);
            Assert.Equal(action, stored.ActionType);
            Assert.True(stored.Success);
            List<ActivityLog> rows = Activity(batch);
            // actions is the expected number of activity rows, one per index the job touched, e.g.
            // 2 for a table with a clustered and a nonclustered index.
            Assert.Equal(actions, rows.Count);
            Assert.All(rows, r => Assert.True(r.Success));
            Index after = SDTICache.GetIndex(indexId);
            // stateBefore is the analysis state the index had before the job. A recorded job must
            // have changed it and left a positive page count.
            Assert.NotEqual(stateBefore, after.AnalysisState);
            Assert.True(after.CountPages > 0);
            return after;
        }

        [Fact]
        public void DiscoveryRegistersObjectsAndRemovesVanishedOnesWithTheirPolicyLinks()
        {
            // Both tables come from CreateFragmentedTable, and each is expected to carry two
            // indexes, one clustered and named cx_ plus the table name.
            Table kept = Repo.CreateFragmentedTable(Db, Repo.Unique("kept"));
            Table gone = Repo.CreateFragmentedTable(Db, Repo.Unique("gone"));
            List<Index> indexes = SDTICache.GetIndexes(gone.Id);
            Assert.Equal(2, indexes.Count);
            Assert.Single(indexes, i => i.IsClustered && i.Name == "cx_" + gone.Name);
            Assert.Equal(Repo.MonitoredServerId, gone.ServerId);
            Assert.Contains(SDTICache.GetDatabases(Repo.MonitoredServerId), d => d.Id == gone.DatabaseId && d.Name == Db);

            Policy policy = new Policy();
            policy.Name = Repo.Unique("discovery");
            // The rules target the table to be dropped, one of its indexes as an exclusion, and
            // the table that is kept; after discovery only the last rule must remain.
            policy.PolicyRules = new List<PolicyToSDTIRecord>
            {
                new PolicyToSDTIRecord { idTargetItem = gone.Id },
                new PolicyToSDTIRecord { idTargetItem = indexes[0].Id, IsExcluded = true },
                new PolicyToSDTIRecord { idTargetItem = kept.Id },
            };
            CentralDal.InsertPolicy(policy);

            // The table is dropped on the monitored server and the server is rediscovered, which
            // must remove the table's objects from the repository.
            Repo.Scalar(Db, "DROP TABLE dbo.[" + gone.Name + "]");
            AutoDiscover.AutoDiscoverServer(Repo.MonitoredServerId);
            SDTICache.Flush();

            // The dropped table and its index are gone, and so are the two policy rules that
            // pointed at them.
            Assert.Null(CentralDal.GetTable(gone.Id, Repo.Cs));
            Assert.Null(CentralDal.GetIndex(indexes[0].Id, Repo.Cs));
            Assert.NotNull(CentralDal.GetTable(kept.Id, Repo.Cs));
            List<PolicyToSDTIRecord> rules = CentralDal.GetPolicyToSDTIByPolicyId(policy.idPolicy, Repo.Cs);
            Assert.Single(rules);
            Assert.Equal(kept.Id, rules[0].idTargetItem);
            // Removes the policy and its remaining target so the repository is not left holding
            // them.
            PolicyDal.DeletePolicyAndTargets(policy.idPolicy, Repo.Cs);
        }

        [Fact]
        public void AnalyzeFastOfServerStoresTheStandInsFragmentation()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("fast"));
            Index index = Repo.GetIndex(table, true);
            // Must be above 10 before the job runs, so the analysis has real fragmentation to
            // record.
            double fragmentation = Repo.StandInFragmentation(index);
            Assert.True(fragmentation > 10, "the table is not fragmented: " + fragmentation);

            // The server is the job target, so the batch owner is the server id and every index on
            // the server gets an activity row.
            BatchLogRecord batch = Repo.RunJob(ActionType.AnalyzeFast, SDTICache.GetServer(Repo.MonitoredServerId));

            Assert.Equal(Repo.MonitoredServerId, batch.OwnerId);
            Index after = AssertRecorded(batch, ActionType.AnalyzeFast, index.Id, -2000000001, SDTICache.GetServerIndexes(Repo.MonitoredServerId).Count);
            // The stored average fragmentation must match the measured value to two decimal
            // places.
            Assert.Equal(fragmentation, after.AvgFragPercent, 2);
        }

        [Fact]
        public void AnalyzeThoroughSampledOfDatabaseStoresEachIndex()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("sampled"));
            Index index = Repo.GetIndex(table, false);
            Database database = SDTICache.GetDatabase(table.DatabaseId);

            // Sampled analysis of the whole database; the stored page density is a percentage, so
            // it must lie above 0 and at most 100.
            BatchLogRecord batch = Repo.RunJob(ActionType.AnalyzeThoroughSampled, database);

            Assert.Equal(database.Id, batch.OwnerId);
            Index after = AssertRecorded(batch, ActionType.AnalyzeThoroughSampled, index.Id, -2000000001, SDTICache.GetDatabaseIndexes(database.Id).Count);
            Assert.Equal(Repo.StandInFragmentation(index), after.AvgFragPercent, 2);
            Assert.True(after.AvgPageDensity > 0 && after.AvgPageDensity <= 100);
        }

        [Fact]
        public void AnalyzeThoroughOfTableStoresDensityAndRecordSize()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("detailed"));
            Index index = Repo.GetIndex(table, true);

            // The table is the target, giving two activity rows; the thorough mode must also store
            // a record size above 300 and a positive density.
            BatchLogRecord batch = Repo.RunJob(ActionType.AnalyzeThorough, table);

            Assert.Equal(table.Id, batch.OwnerId);
            Index after = AssertRecorded(batch, ActionType.AnalyzeThorough, index.Id, -2000000001, 2);
            Assert.True(after.AvgRecordSize > 300);
            Assert.True(after.AvgPageDensity > 0);
        }

        [Fact]
        public void ReorganizeOfIndexLowersItsFragmentation()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("reorg"));
            Index index = Repo.GetIndex(table, false);
            // Measured before the job so the stored result can be compared with it, and then with
            // a fresh measurement afterwards.
            double before = Repo.StandInFragmentation(index);

            BatchLogRecord batch = Repo.RunJob(ActionType.Reorganize, index);

            Index after = AssertRecorded(batch, ActionType.Reorganize, index.Id, -2000000001, 1);
            Assert.True(after.AvgFragPercent < before, after.AvgFragPercent + " >= " + before);
            Assert.Equal(Repo.StandInFragmentation(index), after.AvgFragPercent, 2);
        }

        [Fact]
        public void RebuildOfTableLowersTheFragmentationOfBothIndexes()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("rebuild"));
            Index clustered = Repo.GetIndex(table, true), nonclustered = Repo.GetIndex(table, false);
            double before = Repo.StandInFragmentation(clustered);

            BatchLogRecord batch = Repo.RunJob(ActionType.Rebuild, table);

            Assert.True(AssertRecorded(batch, ActionType.Rebuild, clustered.Id, -2000000001, 2).AvgFragPercent < before);
            // The nonclustered index's stored fragmentation is checked against a fresh measurement
            // rather than its earlier value.
            Assert.Equal(Repo.StandInFragmentation(nonclustered), SDTICache.GetIndex(nonclustered.Id).AvgFragPercent, 2);
        }

        [Fact]
        public void RebuildOnlineOfDatabaseLowersFragmentation()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("online"));
            Index index = Repo.GetIndex(table, true);
            double before = Repo.StandInFragmentation(index);

            BatchLogRecord batch = Repo.RunJob(ActionType.RebuildOnline, SDTICache.GetDatabase(table.DatabaseId));

            Assert.True(AssertRecorded(batch, ActionType.RebuildOnline, index.Id, -2000000001, SDTICache.GetDatabaseIndexes(table.DatabaseId).Count).AvgFragPercent < before);
        }

        [Fact]
        public void FillFactorRebuildStoresTheFillFactorAndSpreadsThePages()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("fill"));
            Index index = Repo.GetIndex(table, true);
            // A plain rebuild first gives the baseline page count.
            Repo.RunJob(ActionType.Rebuild, index);
            long fullPages = SDTICache.GetIndex(index.Id).CountPages;

            // Rebuilding with fill factor 50 leaves pages about half full, so the page count must
            // exceed one and a half times the baseline. In integer terms, 101 pages give 101 * 3 /
            // 2 = 151, so 152 or more is required.
            BatchLogRecord batch = Repo.RunJob(ActionType.Rebuild, new IndexWithFillFactor(SDTICache.GetIndex(index.Id), 50, true));

            Assert.True(batch.Success, batch.Details);
            // The fill factor is read back from sys.indexes in the monitored database, by the cx_
            // index name.
            Assert.Equal(50, Convert.ToInt32(Repo.Scalar(Db, "SELECT fill_factor FROM sys.indexes WHERE name = 'cx_" + table.Name + "'")));
            Assert.True(SDTICache.GetIndex(index.Id).CountPages > fullPages * 3 / 2);
        }

        [Fact]
        public void JobOnUnreachableServerIsLoggedAsFailed()
        {
            // Registers objects for the address localhost,1, which the test treats as an
            // unreachable server.
            Index index = RepositoryTests.RegisterServerObjects("localhost,1");

            BatchLogRecord batch = Repo.RunJob(ActionType.AnalyzeFast, index);

            Assert.False(batch.Success);
            JobActivity stored = CentralDal.GetRecentBatchActivity(1, (int)ActionType.AnalyzeFast, 0, -2000000001, Repo.Cs).Find(j => j.Id == batch.Id);
            Assert.NotNull(stored);
            Assert.False(stored.Success);
            ActivityLog row = Assert.Single(Activity(batch));
            Assert.False(row.Success);
            Assert.False(string.IsNullOrEmpty(row.Details));
            // The analysis state must still hold the value that AssertRecorded elsewhere treats as
            // the state before a job.
            Assert.Equal(-2000000001, SDTICache.GetIndex(index.Id).AnalysisState);
            BatchLogDal.DeleteBatchAndActivityLog(batch.Id, Repo.Cs);   // the console's activity tests count failed batches
        }

        [Fact]
        public void ResourceCheckThatFailsItsComparisonHoldsTheActionBack()
        {
            Table table = Repo.CreateFragmentedTable(Db, Repo.Unique("check"));
            Policy policy = new Policy();
            policy.Name = Repo.Unique("check");
            policy.PolicyRules = new List<PolicyToSDTIRecord> { new PolicyToSDTIRecord { idTargetItem = table.Id } };
            List<ResourceCheck> checks = new List<ResourceCheck>();
            ResourceCheckMap.LoadDefaults(checks);
            // ActiveSessionCount with LessThan 0 cannot pass, because the measured count is at
            // least 0, as the assertion below checks; so the check must hold the job back.
            ResourceCheck check = checks.Find(c => c.ID == (int)ResourceCheckId.ActiveSessionCount);
            check.IsEnabled = true;
            check.ComparisonId = (byte)ResourceCheckComparison.LessThan;
            check.Value = "0";
            PolicyToResourceCheckRecord rec = new PolicyToResourceCheckRecord(policy.idPolicy, check);
            policy.ResourceChecks = new PolicyToResourceCheckRecords { rec };

            ScheduledBatchJob job;
            using (SqlConnection conn = new SqlConnection(Repo.Cs))
            {
                conn.Open();
                // BuildAnalyzeJobs must give exactly one job for this one-table policy, and its
                // first action's index is the one the check runs for.
                job = Assert.Single(ScheduledBatchJob.BuildAnalyzeJobs(policy, conn));
            }
            Index target = job.Actions[0].TargetIndex;

            ResourceCheckResult result = null;
            // On refusal, AllowJobRun fills result with the failing record and the measured value.
            Assert.False(ResourceCheck.AllowJobRun(job, target, ref result));
            Assert.Same(rec, result.Rec);
            Assert.True(Convert.ToInt32(result.Value) >= 0);

            // GreaterThanEqualTo 0 is met by any count. result is reset because it is passed by
            // ref, and it stays null when the job is allowed.
            rec.Comparison = (byte)ResourceCheckComparison.GreaterThanEqualTo;
            result = null;
            Assert.True(ResourceCheck.AllowJobRun(job, target, ref result));
            Assert.Null(result);
        }

        [Fact]
        public void RebuildOnlineIsRefusedForIndexesOverMaxColumns()
        {
            string name = Repo.Unique("lob");
            Repo.CreateFragmentedTable(Db, name, 20);
            // A second table with an nvarchar(max) column. Its clustered index holds that column,
            // while the nonclustered one on id does not.
            Repo.Scalar(Db, "CREATE TABLE dbo.[" + name + "x] (id int NOT NULL, body nvarchar(max) NULL)");
            Repo.Scalar(Db, "CREATE CLUSTERED INDEX [cx_" + name + "x] ON dbo.[" + name + "x] (id)");
            Repo.Scalar(Db, "CREATE NONCLUSTERED INDEX [ix_" + name + "x] ON dbo.[" + name + "x] (id)");
            AutoDiscover.AutoDiscoverServer(Repo.MonitoredServerId);
            SDTICache.Flush();
            Table lob = SDTICache.GetTablesForServer(Repo.MonitoredServerId).Find(t => t.Name == name + "x");
            Table plain = SDTICache.GetTablesForServer(Repo.MonitoredServerId).Find(t => t.Name == name);
            // IsRebuildOnlineSupported is non-public on Index, so it is reached by reflection and
            // invoked with no arguments.
            MethodInfo supported = typeof(Index).GetMethod("IsRebuildOnlineSupported", BindingFlags.Instance | BindingFlags.NonPublic);

            // Only the clustered index of the table with the nvarchar(max) column is refused.
            Assert.False((bool)supported.Invoke(Repo.GetIndex(lob, true), null));
            Assert.True((bool)supported.Invoke(Repo.GetIndex(lob, false), null));
            Assert.True((bool)supported.Invoke(Repo.GetIndex(plain, true), null));
        }
    }
}
