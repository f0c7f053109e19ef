/*
 * Runs the core's repository data access against a live repository database: registering servers
 * with their databases, tables and indexes, reserving id blocks, storing and updating policies
 * with their rules, resource checks and alerts, and writing and deleting batch logs, activity
 * logs, to-do entries, alert history, e-mail addresses and licence keys. Tests build their own
 * rows with Repo.Unique names, so leftover rows from earlier runs do not collide. After each write
 * they flush SDTICache before reading through it, then check what CentralDal and the other DAL
 * classes return.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelneNiaCore;
using SelneNiaCore.Alerting;
using SelneNiaCore.DAL;
using SelneNiaCore.ResourceCheck;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>The repository jobs of the core against the schema the test command installs.</summary>
    public class RepositoryTests
    {
        /// <summary>
        /// Registers a server (SQL login, stored encrypted) with a database, a table and an index through SDTIDal and
        /// SqlBatch, with ids from the SDTI id generator, as discovery builds them; returns the index.
        /// </summary>
        internal static Index RegisterServerObjects(string serverName)
        {
            // Four ids are drawn from the generator one at a time, for the server, database, table
            // and index in that order; the test fails at once if a draw fails.
            int[] ids = new int[4];
            for (int i = 0; i < ids.Length; i++) Assert.True(CoreGlobals.SdtiIdGenerator.GetNextId(out ids[i]));
            // AuthenticationType 1 is paired with a SQL login and password; the registration test
            // later checks that the password reads back in plain form while the stored column
            // differs.
            Server server = new Server { Id = ids[0], ServerId = ids[0], Name = serverName, AuthenticationType = 1, LoginName = "sa", Password = "Sa#12345" };
            Database db = new Database { Id = ids[1], ServerId = ids[0], DatabaseId = ids[1], SqlId = 5, Name = "Sales", ServerName = serverName };
            Table table = new Table { Id = ids[2], ServerId = ids[0], DatabaseId = ids[1], TableId = ids[2], SqlId = 77, Name = "Orders", SchemaName = "dbo" };
            Index index = new Index { Id = ids[3], ServerId = ids[0], DatabaseId = ids[1], TableId = ids[2], IndexId = ids[3], SqlId = 1, Name = "cx_Orders", SchemaName = "dbo", IsClustered = true };
            List<string> inserts = new List<string>();
            // The insert statements are built parent first and sent in one SubmitAsBatches call;
            // the cache is flushed before GetIndex so the lookup does not answer from what it held
            // before these rows existed.
            foreach (SDTIRecord r in new SDTIRecord[] { server, db, table, index }) inserts.Add(SDTIDal.BuildInsertSDTIStatement(r));
            SqlBatch.SubmitAsBatches(inserts, Repo.Cs);
            SDTICache.Flush();
            return SDTICache.GetIndex(ids[3]);
        }

        [Fact]
        public void SchemaVersionCheckAcceptsTheRepositoryAndFailsWithoutOne()
        {
            // The repository instance passes the schema check and leaves LastError empty.
            Assert.True(Sql.Validation.CheckSchemaVersion(Repo.Instance));
            Assert.Equal(string.Empty, Sql.Validation.LastError);
            // "localhost,1" names port 1 on the local machine, where no repository is expected, so
            // the check fails.
            Assert.False(Sql.Validation.CheckSchemaVersion("localhost,1"));
        }

        [Fact]
        public void RegisteredObjectsReadBackThroughCentralDalAndTheCache()
        {
            string name = Repo.Unique("srv");
            Index index = RegisterServerObjects(name);

            Server server = CentralDal.GetServer(index.ServerId, Repo.Cs);
            Assert.Equal(name, server.Name);
            Assert.Equal(1, server.AuthenticationType);
            Assert.Equal("sa", server.LoginName);
            Assert.Equal("Sa#12345", server.Password);
            // CentralDal.GetServer returned the password in plain text, yet the raw column read
            // straight from dbo.SDTI differs from it, so the value is changed on the way in and
            // restored on the way out.
            Assert.NotEqual("Sa#12345", Repo.Scalar("SelneNiaRepository", "SELECT Password FROM dbo.SDTI WHERE ID = " + server.Id));
            Database db = Assert.Single(CentralDal.GetDatabases(server.Id, Repo.Cs));
            Assert.Equal("Sales", db.Name);
            Table table = Assert.Single(CentralDal.GetTables(db.Id, Repo.Cs));
            Assert.Equal("Orders", table.Name);
            // The table and index come back with their parents' names filled in (server, table,
            // database), not only their own.
            Assert.Equal(name, table.ServerName);
            Assert.Equal("Orders", index.TableName);
            Assert.Equal("Sales", index.DatabaseName);
            Assert.True(index.IsClustered);
            // A freshly registered index carries AnalysisState -2000000001, the same state the
            // policy tests rate as Unknown.
            Assert.Equal(-2000000001, index.AnalysisState);
            Assert.Equal(index.Id, Assert.Single(SDTICache.GetServerIndexes(server.Id)).Id);
            Assert.Contains(SDTICache.GetServers(), s => s.Id == server.Id);

            // Deleting the server also removes its index from the repository, as the final null
            // check on GetIndex shows.
            Assert.True(CentralDal.DeleteServer(server, Repo.Cs));
            SDTICache.Flush();
            Assert.DoesNotContain(SDTICache.GetServers(), s => s.Id == server.Id);
            Assert.Null(CentralDal.GetServer(server.Id, Repo.Cs));
            Assert.Null(CentralDal.GetIndex(index.Id, Repo.Cs));
        }

        [Fact]
        public void IdBlocksAreReservedWithoutOverlap()
        {
            int first = GeneralDal.GetSdtiIdBlock(10, Repo.Cs);
            int second = GeneralDal.GetSdtiIdBlock(10, Repo.Cs);
            // Each call reserves a fresh block of 10, so the second block starts at least 10 ids
            // past the first.
            Assert.True(second >= first + 10);
            int a = GeneralDal.GetAnalysisStateIdBlock(5, Repo.Cs);
            Assert.True(GeneralDal.GetAnalysisStateIdBlock(5, Repo.Cs) >= a + 5);

            int id1, id2;
            Assert.True(CoreGlobals.SdtiIdGenerator.GetNextId(out id1));
            Assert.True(CoreGlobals.SdtiIdGenerator.GetNextId(out id2));
            // The generator hands out ids one after another from its block, so two draws differ by
            // exactly one.
            Assert.Equal(id1 + 1, id2);
            // The generator's id lies outside the range that spans both blocks reserved above, so
            // direct block reservations and the generator never hand out the same id.
            Assert.True(id1 >= second + 10 || id1 < first);
        }

        /// <summary>
        /// Builds a policy with one record of each child kind: two rules (one with target
        /// -2000000001 and one excluding the given target), one enabled resource check and one
        /// e-mail alert, for the round-trip test to read back.
        /// </summary>
        private static Policy NewPolicy(int target)
        {
            Policy policy = new Policy();
            policy.Name = Repo.Unique("policy");
            policy.Description = "nightly";
            policy.IsEnabled = true;
            policy.IsFragmentation = true;
            policy.FragmentationThreshold = 27.5;
            policy.ResponseType = ResponseType.Reorg;
            policy.ScheduleType = ScheduleType.Interval;
            policy.IntervalMinutes = 90;
            // A fixed StartTime with whole seconds lets the stored value be compared for exact
            // equality after the round trip.
            policy.StartTime = new DateTime(2026, 1, 2, 3, 4, 5);
            policy.AlertEmailAddresses = "a@example.com;b@example.com";
            policy.PolicyRules = new List<PolicyToSDTIRecord>
            {
                new PolicyToSDTIRecord { idTargetItem = -2000000001 },
                new PolicyToSDTIRecord { idTargetItem = target, IsExcluded = true },
            };
            List<ResourceCheck> checks = new List<ResourceCheck>();
            // The check is taken from the default list rather than built by hand; if ExeJobNames
            // were missing, Find would return null and the next line would throw.
            ResourceCheckMap.LoadDefaults(checks);
            ResourceCheck check = checks.Find(c => c.ID == (int)ResourceCheckId.ExeJobNames);
            check.IsEnabled = true;
            // The apostrophe in the value must survive storage unchanged, as the round-trip test
            // asserts.
            check.Value = "backup's job";
            policy.ResourceChecks = new PolicyToResourceCheckRecords { new PolicyToResourceCheckRecord(-2000000001, check) };
            // The alert record comes from the list Alert.GetAlertList builds for this policy, and
            // only its Email flag and value are changed.
            PolicyToAlertRecord alert = Alert.GetAlertList(policy).Find(r => r.idAlert == AlertId.PolicyDidNotRunInXDays);
            alert.Email = true;
            alert.Value = "3";
            policy.Alerts = new PolicyToAlertRecords { alert };
            return policy;
        }

        [Fact]
        public void PolicyWithRulesChecksAndAlertsIsStoredUpdatedAndDeleted()
        {
            Policy policy = NewPolicy(12345);
            CentralDal.InsertPolicy(policy);
            Assert.True(policy.idPolicy > 0);
            // A second policy with the same name is refused with an ApplicationException.
            Assert.Throws<ApplicationException>(() => { Policy twin = NewPolicy(1); twin.Name = policy.Name; CentralDal.InsertPolicy(twin); });

            Policy stored = CentralDal.GetEnabledPolicies(Repo.Cs).Find(p => p.idPolicy == policy.idPolicy);
            Assert.Equal(policy.Name, stored.Name);
            Assert.Equal("nightly", stored.Description);
            Assert.True(stored.IsEnabled);
            Assert.Equal(27.5, stored.FragmentationThreshold);
            Assert.Equal(ResponseType.Reorg, stored.ResponseType);
            Assert.Equal(90, stored.IntervalMinutes);
            Assert.Equal(policy.StartTime, stored.StartTime);
            Assert.Equal(policy.AlertEmailAddresses, stored.AlertEmailAddresses);
            Assert.Equal(2, stored.PolicyRules.Count);
            Assert.Equal(-2000000001, stored.PolicyRules[0].idTargetItem);
            Assert.True(stored.PolicyRules[1].IsExcluded);
            Assert.Equal(12345, stored.PolicyRules[1].idTargetItem);
            PolicyToResourceCheckRecord check = Assert.Single(stored.ResourceChecks);
            Assert.Equal((int)ResourceCheckId.ExeJobNames, check.idResourceCheck);
            Assert.Equal("backup's job", check.Value);
            Assert.True(check.IsEnabled);
            // NewPolicy never sets Comparison, yet the stored check is expected to read back as
            // DoesNotContain.
            Assert.Equal((byte)ResourceCheckComparison.DoesNotContain, check.Comparison);
            PolicyToAlertRecord alert = Assert.Single(stored.Alerts);
            Assert.Equal(AlertId.PolicyDidNotRunInXDays, alert.idAlert);
            Assert.True(alert.Email);
            Assert.Equal("3", alert.Value);
            Assert.Equal("3", stored.AlertPolicyValue(AlertId.PolicyDidNotRunInXDays));

            Policy changed = CentralDal.GetAllPolicies(Repo.Cs).Find(p => p.idPolicy == policy.idPolicy);
            // GetAllPolicies returns policies without their rules loaded (PolicyRules is null),
            // although both rule rows are still stored, as the next line shows.
            Assert.Null(changed.PolicyRules);
            Assert.Equal(2, CentralDal.GetPolicyToSDTIByPolicyId(policy.idPolicy, Repo.Cs).Count);
            changed.Name = Repo.Unique("renamed");
            changed.IsEnabled = false;
            changed.PolicyRules = new List<PolicyToSDTIRecord> { new PolicyToSDTIRecord { idTargetItem = 777 } };
            changed.ResourceChecks = null;
            changed.Alerts = null;
            // UpdatePolicy takes the stored and the changed policy; the two rules are replaced by
            // the single rule for 777, and null check and alert lists leave none stored.
            CentralDal.UpdatePolicy(stored, changed);
            Policy updated = CentralDal.GetAllPolicies(Repo.Cs).Find(p => p.idPolicy == policy.idPolicy);
            Assert.Equal(changed.Name, updated.Name);
            Assert.False(updated.IsEnabled);
            // A disabled policy drops out of GetEnabledPolicies while still being listed by
            // GetAllPolicies.
            Assert.DoesNotContain(CentralDal.GetEnabledPolicies(Repo.Cs), p => p.idPolicy == policy.idPolicy);
            Assert.Equal(777, Assert.Single(CentralDal.GetPolicyToSDTIByPolicyId(policy.idPolicy, Repo.Cs)).idTargetItem);
            Assert.Null(updated.ResourceChecks);
            Assert.Null(updated.Alerts);

            PolicyDal.DeletePolicyAndTargets(policy.idPolicy, Repo.Cs);
            Assert.DoesNotContain(CentralDal.GetAllPolicies(Repo.Cs), p => p.idPolicy == policy.idPolicy);
            Assert.Empty(CentralDal.GetPolicyToSDTIByPolicyId(policy.idPolicy, Repo.Cs));
        }

        [Fact]
        public void BatchAndActivityLogsAreStoredFilteredAndDeleted()
        {
            Index index = RegisterServerObjects(Repo.Unique("log"));
            BatchLogRecord batch = new BatchLogRecord { ActionType = ActionType.Rebuild, OwnerId = index.Id, Description = "Manual rebuild", BatchStart = DateTime.UtcNow, IndexCount = 1 };
            Assert.True(BatchLogDal.InsertBatchLog(batch, Repo.Cs));
            Assert.True(batch.Id > 0);
            // With these filter arguments the batch is listed while it is still unfinished.
            Assert.Contains(CentralDal.GetRecentBatchActivity(2, -1, -1, -2000000001, Repo.Cs), j => j.Id == batch.Id);

            AnalysisStateRecord state = new AnalysisStateRecord { TargetItemId = index.Id, WhenCounted = DateTime.UtcNow, AvgFragPercent = 42.5, CountPages = 80, AvgPageDensity = 70, AvgRecordSize = 100, AvgPages = 2 };
            int stateId;
            Assert.True(CoreGlobals.AnalysisStateIdGenerator.GetNextId(out stateId));
            state.Id = stateId;
            ActivityLogRecord activity = new ActivityLogRecord { BatchId = batch.Id, TargetItemId = index.Id, ActionType = ActionType.Rebuild, AnalysisStateFinish = stateId, ActualStart = DateTime.UtcNow, ActualFinish = DateTime.UtcNow, Success = false, Details = "it's broken" };
            // The analysis state and the activity row go in one submission; the activity points to
            // the state through AnalysisStateFinish.
            SqlBatch.SubmitAsBatches(new List<string> { AnalysisStateDal.BuildInsertAnalysisStateStatement(state), ActivityLogDal.BuildInsertActivityLogStatement(activity) }, Repo.Cs);
            batch.Success = false;
            batch.Details = "it's broken";
            batch.BatchFinish = DateTime.UtcNow;
            BatchLogDal.UpdateBatchLog(batch, Repo.Cs);

            // After the batch is finished and marked failed, it is found with Rebuild as the
            // action argument, and the join supplies the table name of its owner index.
            JobActivity job = CentralDal.GetRecentBatchActivity(1, (int)ActionType.Rebuild, 0, -2000000001, Repo.Cs).Find(j => j.Id == batch.Id);
            Assert.NotNull(job);
            Assert.Equal("it's broken", job.Details);
            Assert.Equal("Orders", job.TableName);
            Assert.DoesNotContain(CentralDal.GetRecentBatchActivity(0, -1, -1, -2000000001, Repo.Cs), j => j.Id == batch.Id);
            // With Reorganize as the action argument the Rebuild batch is not returned.
            Assert.DoesNotContain(CentralDal.GetRecentBatchActivity(-1, (int)ActionType.Reorganize, -1, -2000000001, Repo.Cs), j => j.Id == batch.Id);
            ActivityLog row = Assert.Single(CentralDal.GetRecentActivityForBatchID(batch.Id, Repo.Cs));
            Assert.Equal("it's broken", row.Details);
            Assert.Equal("cx_Orders", row.IndexName);
            Assert.Equal(42.5, row.FragPercentAfter);
            Assert.Equal(80, row.CountPagesAfter);
            // The after figures come from the state written above; no start state is set on the
            // activity, and the before figure reads back negative.
            Assert.True(row.FragPercentBefore < 0);
            // The overload with extra filter arguments returns nothing for this batch with 0, -1
            // and -1.
            Assert.Empty(CentralDal.GetRecentActivityForBatchID(batch.Id, 0, -1, -1, Repo.Cs));
            SDTICache.Flush();
            // The cached index shows the fragmentation of the latest analysis state written for
            // it.
            Assert.Equal(42.5, SDTICache.GetIndex(index.Id).AvgFragPercent);

            using (SqlConnection conn = new SqlConnection(Repo.Cs))
            {
                conn.Open();
                // Deleting by target object removes exactly the one activity row written above and
                // reports that count.
                Assert.Equal(1, ActivityLogDal.DeleteActivityLogsByTargetObject(index.Id, conn));
            }
            Assert.Empty(CentralDal.GetRecentActivityForBatchID(batch.Id, Repo.Cs));
            BatchLogDal.DeleteBatchLogByOwnerID(index.Id, Repo.Cs);
            Assert.DoesNotContain(CentralDal.GetRecentBatchActivity(Repo.Cs), j => j.Id == batch.Id);
        }

        [Fact]
        public void ToDoEntriesAreListedWithTheirObjectsAndDeleted()
        {
            Index index = RegisterServerObjects(Repo.Unique("todo"));
            ToDoRecord item = new ToDoRecord { TargetItemId = index.Id, DetectedOn = DateTime.UtcNow, Problem = 1, RecommendedAction = ActionType.Reorganize, IdPolicy = -2000000001 };
            // AddToDo assigns item.Id, which the lookup below relies on.
            Assert.True(CentralDal.AddToDo(item, Repo.Cs));

            ToDo todo = CentralDal.GetToDoList(Repo.Cs).Find(t => t.Id == item.Id);
            Assert.NotNull(todo);
            // The to-do list is joined with its objects, so it carries server name, index name and
            // clustered flag.
            Assert.Equal(index.ServerName, todo.ServerName);
            Assert.Equal("cx_Orders", todo.IndexName);
            Assert.Equal(ActionType.Reorganize, todo.RecommendedAction);
            Assert.True(todo.IsClustered);

            // DeleteToDo works by target item id and returns the number of rows it removed, here
            // the single entry.
            Assert.Equal(1, ToDoDal.DeleteToDo(index.Id, Repo.Cs));
            Assert.DoesNotContain(CentralDal.GetToDoList(Repo.Cs), t => t.Id == item.Id);
        }

        [Fact]
        public void AlertHistoryIsFilteredByTypeAndDateAndDeleted()
        {
            using (SqlConnection conn = new SqlConnection(Repo.Cs))
            {
                conn.Open();
                // All alert history is cleared first so the counts below are exact; tests run one
                // at a time under the assembly setting, so no other test writes alerts meanwhile.
                AlertHistoryDal.DeleteAllAlertHistory(conn);
                DateTime before = DateTime.UtcNow.AddMinutes(-1);
                Alert.Generate(AlertId.AutoDiscoverFailed, "", "Server: x", null);
                Policy policy = new Policy { Name = "P1", idPolicy = 4711 };
                // The value "7" is worked into the caution description, and the policy's name is
                // recorded with the entry.
                Alert.Generate(AlertId.PolicyDidNotRunInXDays, "7", "", policy);

                List<AlertHistoryRecord> all = AlertHistoryDal.SelectAlertHistory(conn, -1, null, null);
                Assert.Equal(2, all.Count);
                // Filtering by Caution with a start a minute before generation leaves only the
                // policy alert; the discovery failure is filed as Error.
                AlertHistoryRecord caution = Assert.Single(AlertHistoryDal.SelectAlertHistory(conn, (int)AlertType.Caution, before, null));
                Assert.Equal("Policy has not completed successfully in 7 days", caution.Description);
                Assert.Equal("P1", caution.PolicyName);
                AlertHistoryRecord error = Assert.Single(AlertHistoryDal.SelectAlertHistory(conn, (int)AlertType.Error, null, DateTime.UtcNow.AddMinutes(1)));
                Assert.Equal(AlertId.AutoDiscoverFailed, error.ID);
                Assert.StartsWith("Server: x", error.Details);
                // A start date in the future or an end date before the alerts were written each
                // return nothing.
                Assert.Empty(AlertHistoryDal.SelectAlertHistory(conn, -1, DateTime.UtcNow.AddMinutes(1), null));
                Assert.Empty(AlertHistoryDal.SelectAlertHistory(conn, -1, null, before));

                // Deleting one record by its RecordID removes exactly that row and leaves the
                // other.
                Assert.Equal(1, AlertHistoryDal.DeleteAlertHistory(error.RecordID, conn));
                Assert.Equal(caution.RecordID, Assert.Single(AlertHistoryDal.SelectAlertHistory(conn, -1, null, null)).RecordID);
                AlertHistoryDal.DeleteAllAlertHistory(conn);
                Assert.Empty(AlertHistoryDal.SelectAlertHistory(conn, -1, null, null));
            }
        }

        [Fact]
        public void PolicyAlertAddressesJoinTheStoredListOnceEach()
        {
            string a = Repo.Unique("a") + "@example.com", b = Repo.Unique("b") + "@example.com";
            Policy policy = new Policy { Name = Repo.Unique("mail"), AlertEmailAddresses = a + "; " + b };
            // Addresses are separated by "; " on insert and by "," on update, with the first
            // address upper-cased.
            policy.idPolicy = PolicyDal.InsertPolicy(policy, Repo.Cs);
            policy.AlertEmailAddresses = a.ToUpperInvariant() + "," + b;
            PolicyDal.UpdatePolicy(policy, Repo.Cs);
            // The policy itself is deleted, but the addresses it introduced remain in the stored
            // e-mail list.
            PolicyDal.DeletePolicyAndTargets(policy.idPolicy, Repo.Cs);
            using (SqlConnection conn = new SqlConnection(Repo.Cs))
            {
                conn.Open();
                List<string> stored = EmailHelper.GetEmailAddressList(conn);
                // Each address appears exactly once and the upper-cased copy was not added, so
                // matching against the stored list ignores case and both separators split the
                // list.
                Assert.Single(stored, s => s == a);
                Assert.Single(stored, s => s == b);
                Assert.DoesNotContain(a.ToUpperInvariant(), stored);
            }
        }

        [Fact]
        public void StoredLicenceKeysAreLoadedAndRefused()
        {
            FENSAREXProductLicense licence = new FENSAREXProductLicense(2200, "1.1");
            int count = licence.Licenses.Count;
            // The key added here does not appear after ReLoadLicenses, so the count is unchanged.
            licence.AddLicense("AAAA-BBBB-CCCC-DDDD");
            licence.ReLoadLicenses();
            Assert.Equal(count, licence.Licenses.Count);

            using (SqlConnection conn = new SqlConnection(Repo.Cs))
            using (SqlCommand cmd = new SqlCommand("p_AddLicense", conn))
            {
                conn.Open();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@licensekey", "EEEE-FFFF-GGGG-HHHH");
                cmd.ExecuteNonQuery();
            }
            // A key written through the p_AddLicense procedure is loaded by a new licence object,
            // yet it neither licenses the product nor covers a single server.
            licence = new FENSAREXProductLicense(2200, "1.1");
            Assert.Contains(licence.Licenses, l => l.key == "EEEE-FFFF-GGGG-HHHH");
            Assert.False(licence.IsProductLicensed());
            Assert.False(licence.IsLicenseGoodForServerCount(1));
        }
    }
}
