/*
 * A shared xUnit fixture prepares one environment for every test in the collection. It starts an X
 * display when none is set and points the core globals at the repository instance. It then creates
 * database Shop9 with a 1000-row table and two indexes, registers the instance as a monitored
 * server and finds the clustered index in SDTICache. The tests drive the fragmentation explorer's
 * navigator through reflection on its non-public members, invoking command handlers as button
 * clicks and blocking until the central job manager reports a completed job. One test analyzes,
 * checks the rollup and its page-count filter, then rebuilds; the other registers and deletes a
 * second server.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using DevComponents.DotNetBar;
using SelneNia.Core;
using SelneNia.UI.Controls;
using SelneNia.UI.Screens.MDIChildren;
using SelneNia.UI.Wizards;
using SelneNiaCore;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>
    /// The repository of tests/run with its own stand-in registered as a monitored server (as the register wizard does
    /// once the licence allows it) holding a fragmented table Shop9.dbo.Orders; analyzed fast and its clustered index rebuilt.
    /// </summary>
    public class ConsoleRepository : IDisposable
    {
        /// <summary>
        /// SELNENIA_TEST_INSTANCE overrides the default "(local)"; the second test derives a second
        /// server name from this value.
        /// </summary>
        public readonly string Instance = Environment.GetEnvironmentVariable("SELNENIA_TEST_INSTANCE") ?? "(local)";
        public Server Server;
        public Index Clustered;
        /// <summary>
        /// Set only when this fixture started Xvfb itself, so Dispose never kills a display it did
        /// not start.
        /// </summary>
        private System.Diagnostics.Process xvfb;

        public ConsoleRepository()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {   // the console's forms need an X display: a private Xvfb, which prints its display number
                // ReadLine on the redirected output blocks until Xvfb has written its display
                // number, so DISPLAY is set before any form is created; -nolisten tcp keeps it off
                // the network.
                xvfb = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1280x1024x24 -nolisten tcp")
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }
            Cfg.GetS(Cfg.Key.RepositoryInstance);   // Cfg's first use sets the instance stored in the registry: set ours after it
            CoreGlobals.RepositoryInstance = Instance;
            CoreGlobals.Configuration = SelneNiaCore.DAL.GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);   // as Connect does
            using (var c = new SqlConnection("Data Source=" + Instance + ";User ID=sa;Password=Sa#12345;Initial Catalog=master"))
            {
                c.Open();
                // CREATE DATABASE fails when Shop9 already exists, so the constructor throws and
                // the whole collection fails unless the instance is fresh.
                Exec(c, "CREATE DATABASE Shop9");
                Exec(c, "USE Shop9; CREATE TABLE dbo.Orders (Id int NOT NULL, Customer nvarchar(100), Note nvarchar(400))");
                Exec(c, "USE Shop9; CREATE CLUSTERED INDEX CIX_Orders ON dbo.Orders (Id); CREATE NONCLUSTERED INDEX IX_Customer ON dbo.Orders (Customer)");
                // The fixed seed gives the same rows on every run. Ten batches of 100 rows make
                // 1000 rows, each with a 300-character note. Their keys come from 0 to 999999 in
                // random order, so inserts land all over the clustered index on Id, which is what
                // the analyze test expects to find above 30 percent fragmentation.
                var r = new Random(7);
                for (int b = 0; b < 10; b++)
                {
                    var sql = new System.Text.StringBuilder("USE Shop9; ");
                    for (int i = 0; i < 100; i++)
                        sql.AppendFormat("INSERT INTO dbo.Orders VALUES ({0}, N'c{1}', N'{2}');", r.Next(1000000), r.Next(5000), new string('x', 300));
                    Exec(c, sql.ToString());
                }
            }
            // A null result means the server was added; each Single below throws if nothing or
            // more than one record matches, so Orders must be Shop9's only table.
            Assert.Null(WizardRegisterServer.AddServer(Instance, 1, "sa", "Sa#12345"));
            Server = SDTICache.GetServers().Single(s => s.Name == Instance);
            var shop = SDTICache.GetDatabases(Server.Id).Single(d => d.Name == "Shop9");
            var orders = SDTICache.GetTables(shop.Id).Single();
            Clustered = SDTICache.GetIndexes(orders.Id).Single(i => i.IsClustered);
        }

        public static void Exec(SqlConnection c, string sql)
        {
            using (var k = new SqlCommand(sql, c)) k.ExecuteNonQuery();
        }

        /// <summary>Runs action and waits for the job it submits to finish.</summary>
        public static void RunJob(System.Action submit)
        {
            var done = new ManualResetEventSlim();
            EventHandler<JobCompletedEventArgs> h = (s, e) => done.Set();
            // The handler is attached before submit runs, so a job that completes at once is still
            // seen; any completed job sets the event, not only the one submitted.
            CoreGlobals.CentralJobManager.JobCompleted += h;
            try
            {
                submit();
                // Wait returns false after 120 seconds without a completion, which fails the test;
                // the finally then detaches the handler either way.
                Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "job did not complete");
            }
            finally { CoreGlobals.CentralJobManager.JobCompleted -= h; }
            // The cache is flushed only after the job completed, before the caller reads records
            // again.
            SDTICache.Flush();
        }

        public static object Call(object target, string method, params object[] args)
        {
            // The method is looked up by name alone, so an overloaded name throws
            // AmbiguousMatchException and an unknown one gives null and a NullReferenceException
            // on Invoke.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static object Field(object target, string name)
        {
            // Only non-public instance fields are searched, so a public field name gives null and
            // a NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public void Dispose()
        {
            // Only the display is torn down; Shop9 and the registered servers stay on the
            // instance.
            if (xvfb != null) { xvfb.Kill(); xvfb.Dispose(); }
        }
    }

    /// <summary>
    /// With ICollectionFixture, xUnit builds one ConsoleRepository before the first test of the
    /// collection, passes it to each test class constructor and disposes it after the last test.
    /// </summary>
    [CollectionDefinition("Console repository")]
    public class ConsoleRepositoryCollection : ICollectionFixture<ConsoleRepository> { }

    [Collection("Console repository")]
    public class ConsoleExplorerTests
    {
        private readonly ConsoleRepository repo;
        public ConsoleExplorerTests(ConsoleRepository repo) { this.repo = repo; }

        /// <summary>Focuses the object's node in the explorer's tree and clicks the navigator's command.</summary>
        private static void Command(LinkedSDTIRecord target, string handler, string caption)
        {
            // Each command gets a new explorer, disposed once the job has completed.
            using (var explorer = new MDIFragmentationExplorer())
            {
                var navigator = ConsoleRepository.Field(explorer, "navigator");
                ConsoleRepository.Call(navigator, "FillPartialTreeFromRepository", target);
                var tree = (SdtiTreeListNew)ConsoleRepository.Field(navigator, "sdtiTreeListNew");
                tree.FocusedNode = (SdtiTreeNodeNew)ConsoleRepository.Call(navigator, "FindNode", null, target, true);
                // Checks that the focused node is the target before the handler runs, so the
                // command cannot act on another object.
                Assert.Equal(target.Id, tree.FocusedSdtiNode.SDTIObject.Id);
                // The handler receives a new ButtonItem carrying the caption as sender, as a click
                // on that button would pass it.
                ConsoleRepository.RunJob(() => ConsoleRepository.Call(navigator, handler, new ButtonItem("b", caption), EventArgs.Empty));
            }
        }

        [Fact]
        public void AnalyzeThenRebuildFromTheNavigatorChangeTheStoredFiguresAndTheRollup()
        {
            Command(repo.Clustered, "Analyze", "Fast");
            var analyzed = (Index)SDTICache.GetSDTIRecord(repo.Clustered.Id);
            // The threshold matches the random-key inserts of the fixture; the message carries the
            // measured value.
            Assert.True(analyzed.AvgFragPercent > 30, "fragmentation " + analyzed.AvgFragPercent);
            // Kept so the rebuild can be checked for fewer pages.
            long pages = analyzed.CountPages;

            RollupManager.Instance.RequestRollup();
            RollupData table = RollupManager.Instance.GetRollupData(analyzed.TableId);
            // Orders has two indexes, the clustered one and IX_Customer, so the table rolls up to
            // two.
            Assert.Equal(2, table.CountTotal);
            Assert.True(table.CountCritical >= 1, string.Format("critical {0} caution {1} acceptable {2} unknown {3} filtered {4}", table.CountCritical, table.CountCaution, table.CountAcceptable, table.CountUnknown, table.CountFiltered));
            RollupData server = RollupManager.Instance.GetRollupData(repo.Server.Id);
            // The server's total must equal the sum of its databases' totals, whatever other
            // databases the instance holds.
            Assert.Equal(SDTICache.GetDatabases(repo.Server.Id).Sum(d => RollupManager.Instance.GetRollupData(d.Id).CountTotal), server.CountTotal);
            Assert.Equal(FragLevel.Critical, RollupManager.Instance.GetRollupData(analyzed.DatabaseId).FragLevel);

            // Below the minimum page count the (unpartitioned) index counts as filtered, and only as filtered.
            RollupManager.Instance.FilterByPageCount = true;
            RollupManager.Instance.MinPageCount = int.MaxValue;
            try
            {
                RollupManager.Instance.RequestRollup();
                RollupData small = RollupManager.Instance.GetRollupData(analyzed.Id);
                Assert.Equal(FragLevel.Excluded, small.FragLevel);
                // One unpartitioned index counts itself once, so its total is one, and here it is
                // filtered.
                Assert.Equal(1, small.CountTotal);
            }
            finally
            {
                // Turning the filter off and rolling up again keeps filtered figures out of later
                // assertions and tests.
                RollupManager.Instance.FilterByPageCount = false;
                RollupManager.Instance.RequestRollup();
            }

            Command(repo.Clustered, "Defragment", "Rebuild");
            var rebuilt = (Index)SDTICache.GetSDTIRecord(repo.Clustered.Id);
            Assert.True(rebuilt.AvgFragPercent < 5, "fragmentation after rebuild " + rebuilt.AvgFragPercent);
            // A rebuild that compacts the pages leaves fewer of them than the fragmented index the
            // analyze found.
            Assert.True(rebuilt.CountPages < pages, rebuilt.CountPages + " pages, were " + pages);
        }

        [Fact]
        public void RegisterAndRemoveAServer()
        {
            string name = repo.Instance == "(local)" ? "127.0.0.1" : repo.Instance.Replace("localhost", "127.0.0.1");
            Assert.Null(WizardRegisterServer.AddServer(name, 1, "sa", "Sa#12345"));
            Assert.NotNull(WizardRegisterServer.AddServer(name, 1, "sa", "Sa#12345"));   // already registered
            Server added = SDTICache.GetServers().Single(s => s.Name == name);
            Assert.Contains(SDTICache.GetDatabases(added.Id), d => d.Name == "Shop9");

            using (var explorer = new MDIFragmentationExplorer())
                ConsoleRepository.Call(ConsoleRepository.Field(explorer, "navigator"), "WorkerDelThread_DoWork", null, new DoWorkEventArgs(added));
            SDTICache.Flush();
            Assert.DoesNotContain(SDTICache.GetServers(), s => s.Name == name);
        }
    }
}
