/*
 * Exercises the repository-backed MDI screens: the recent activity filters, the stored objects
 * report, alert history filtering and clearing, the to-do auto fix and grid export. xUnit injects
 * the ConsoleRepository instance shared by the Console repository collection, and its Clustered
 * object is the target of the submitted jobs and the inserted rows. Several tests first run an
 * AnalyzeFast job and a Reorganize job through ConsoleRepository.RunJob so the activity grid has
 * batches of both kinds. Grids are reached through the screens' private fields, named as strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SelneNia.UI.Screens;
using SelneNia.UI.Screens.BaseForms;
using SelneNia.UI.Screens.MDIChildren;
using SelneNiaCore;
using SelneNiaCore.DAL;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>Recent activity, reports, alert history, to-do and export, through the screens the Shell opens.</summary>
    [Collection("Console repository")]
    public class ConsoleScreensTests
    {
        private readonly ConsoleRepository repo;
        public ConsoleScreensTests(ConsoleRepository repo) { this.repo = repo; }

        /// <summary>
        /// Reads the batches straight from the grid's DataSource. The filter calls in the tests
        /// must therefore rebind the data source for the counts to change.
        /// </summary>
        private static List<JobActivity> Batches(MDIRecentActivity screen)
        {
            var view = (DevExpress.XtraGrid.Views.Grid.GridView)ConsoleRepository.Field(screen, "batchView");
            return ((IEnumerable)view.GridControl.DataSource).Cast<JobActivity>().ToList();
        }

        private void AnalyzeAndReorganize()
        {
            // Each job runs through RunJob before the next is submitted, so the activity screen
            // gets batches of both action types for repo.Clustered.
            ConsoleRepository.RunJob(() => CoreGlobals.CentralJobManager.SubmitJob(ActionType.AnalyzeFast, repo.Clustered));
            ConsoleRepository.RunJob(() => CoreGlobals.CentralJobManager.SubmitJob(ActionType.Reorganize, repo.Clustered));
        }

        [Fact]
        public void ActivityTypeAndActionFiltersNarrowTheBatches()
        {
            AnalyzeAndReorganize();
            using (var screen = new MDIRecentActivity())
            {
                screen.InitializeForRepository();
                // all is the unfiltered count. Each filter must give a strict subset, and
                // resetting the filters must bring the count back to all.
                int all = Batches(screen).Count;
                Assert.Contains(Batches(screen), b => b.ActionType == ActionType.AnalyzeFast);

                screen.ActionFilterChanged(4);   // the Shell's "Reorganize"
                Assert.NotEmpty(Batches(screen));
                Assert.True(Batches(screen).Count < all);
                Assert.All(Batches(screen), b => Assert.Equal(ActionType.Reorganize, b.ActionType));
                // Index 0 resets the action filter before the type filter is tried, so the two
                // filters are tested one at a time.
                screen.ActionFilterChanged(0);

                screen.TypeFilterChanged(1);     // policy runs: all of ours are manual
                Assert.Empty(Batches(screen));
                screen.TypeFilterChanged(0);
                Assert.Equal(all, Batches(screen).Count);
            }
        }

        [Fact]
        public void ActivityResultFilterKeepsTheSuccessfulBatches()
        {
            AnalyzeAndReorganize();
            using (var screen = new MDIRecentActivity())
            {
                screen.InitializeForRepository();
                screen.ResultFilterChanged(1);   // "Success"
                Assert.NotEmpty(Batches(screen));
                screen.ResultFilterChanged(2);   // "Failure"
                // The jobs above succeed, so no batch is expected under Failure; this needs the
                // repository to hold no failed batches from other tests.
                Assert.Empty(Batches(screen));
            }
        }

        [Fact]
        public void AllRegisteredObjectsReportListsTheStoredObjects()
        {
            using (var screen = new MDIReports())
            {
                screen.InitializeForRepository();
                // RunReport returns the report as a DataTable. Every cell is flattened to a string
                // so the expected names are found whatever their column.
                DataTable rows = screen.RunReport();
                var cells = rows.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).Select(Convert.ToString).ToList();
                Assert.Contains("Shop9", cells);
                Assert.Contains("CIX_Orders", cells);
            }
        }

        [Fact]
        public void AlertHistoryFiltersByTypeAndDateAndClearsTheSelectedAlert()
        {
            using (var c = new SqlConnection(CoreGlobals.RepositoryConnectionString))
            {
                c.Open();
                // Four alerts for repo.Clustered. Two of them, of types 0 and 2 near the present,
                // serve the type and date filters. The other two, of type 0 at fixed UTC times on
                // either side of a local day boundary, serve the Shell's date boxes.
                foreach (var alert in new[] { Tuple.Create(0, DateTime.UtcNow.AddDays(-10)), Tuple.Create(2, DateTime.UtcNow),
                                              Tuple.Create(0, new DateTime(2025, 1, 15, 3, 0, 0)), Tuple.Create(0, new DateTime(2025, 1, 16, 2, 0, 0)) })
                    using (var k = new SqlCommand("p_InsertAlertHistory", c) { CommandType = CommandType.StoredProcedure })
                    {
                        // AlertID, the policy id and the action type are the same for all four
                        // rows; only the type and the time differ.
                        k.Parameters.AddWithValue("@AlertID", 1); k.Parameters.AddWithValue("@AlertType", alert.Item1);
                        k.Parameters.AddWithValue("@idPolicy", -2000000001); k.Parameters.AddWithValue("@TargetItemID", repo.Clustered.Id);
                        k.Parameters.AddWithValue("@ActionType", (int)ActionType.Rebuild); k.Parameters.AddWithValue("@AlertDateTime", alert.Item2);
                        k.ExecuteNonQuery();
                    }
            }
            // The Shell's From and To boxes take whole local days: in New York (UTC-5) Jan 15 holds the alert at
            // 02:00 UTC on Jan 16 (21:00 local) and not the one at 03:00 UTC on Jan 15 (22:00 local on Jan 14).
            string zone = Environment.GetEnvironmentVariable("TZ");
            // TZ is set and the cached zone data cleared so local days follow New York time. The
            // finally block restores the previous TZ, which removes the variable if it was unset,
            // and clears the cache again.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                using (Shell shell = new Shell())
                {
                    Ui.Answering(System.Windows.Forms.DialogResult.OK, delegate { shell.Show(); System.Windows.Forms.Application.DoEvents(); });
                    var screen = new MDIAlertHistory { MdiParent = shell };
                    screen.Show();
                    screen.InitializeForRepository();
                    // From and To are the same day, so only alerts inside that one local day
                    // remain.
                    Ui.Field<DevExpress.XtraEditors.DateEdit>(shell, "dateAlertHistoryFrom").DateTime = new DateTime(2025, 1, 15);
                    Ui.Field<DevExpress.XtraEditors.DateEdit>(shell, "dateAlertHistoryTo").DateTime = new DateTime(2025, 1, 15);
                    var view = (DevExpress.XtraGrid.Views.Grid.GridView)ConsoleRepository.Field(screen, "alertHistoryView");
                    // Reads each visible row through the view, so this checks the grid's filtered
                    // rows rather than its data source.
                    Assert.Equal(new[] { new DateTime(2025, 1, 16, 2, 0, 0) }, Enumerable.Range(0, view.RowCount).Select(r => ((SelneNiaCore.Alerting.AlertHistoryRecord)view.GetRow(r)).DateTimeUtc));
                    shell.Close();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            // A fresh screen, without the Shell, is driven through its own filter methods while
            // the process zone is back in place.
            using (var screen = new MDIAlertHistory())
            {
                var view = (DevExpress.XtraGrid.Views.Grid.GridView)ConsoleRepository.Field(screen, "alertHistoryView");
                screen.InitializeForRepository();
                int all = view.RowCount;
                // At least the two recent rows inserted above are present. Other runs may leave
                // more, so only relative counts are checked.
                Assert.True(all >= 2);
                // Type 2 keeps the type-2 alert and drops the type-0 ones; -1 then clears the type
                // filter.
                screen.FilterTypeChanged(2);
                Assert.True(view.RowCount >= 1 && view.RowCount < all);
                screen.FilterTypeChanged(-1);
                // A From date of one day ago keeps the alert stamped now and drops the one from
                // ten days ago; null clears the filter.
                screen.FilterDateFromChanged(DateTime.UtcNow.AddDays(-1));
                Assert.True(view.RowCount >= 1 && view.RowCount < all);
                screen.FilterDateFromChanged(null);

                // The first row is focused so ClearSome removes exactly that alert, and the row
                // count drops by one.
                view.FocusedRowHandle = 0;
                screen.ClearSome();
                Assert.Equal(all - 1, view.RowCount);
            }
        }

        [Fact]
        public void ToDoAutoFixRunsTheRecommendedActionAndTheItemLeavesTheList()
        {
            // A to-do item for repo.Clustered that recommends a Rebuild. AddToDo returns true when
            // it is stored.
            var item = new ToDoRecord { TargetItemId = repo.Clustered.Id, DetectedOn = DateTime.UtcNow, Problem = 1, RecommendedAction = ActionType.Rebuild, IdPolicy = -2000000001 };
            Assert.True(CentralDal.AddToDo(item, CoreGlobals.RepositoryConnectionString));
            using (var screen = new MDIToDo())
            {
                screen.InitializeForRepository();
                var view = (DevExpress.XtraGrid.Views.Grid.GridView)ConsoleRepository.Field(screen, "toDoView");
                Func<List<ToDo>> listed = () => ((IEnumerable)view.GridControl.DataSource).Cast<ToDo>().ToList();
                Assert.Contains(listed(), t => t.TargetItemId == item.TargetItemId);
                // AutoFixAll runs inside RunJob so the work it submits is finished before the grid
                // and the repository are checked.
                ConsoleRepository.RunJob(() => screen.AutoFixAll());
                Assert.DoesNotContain(listed(), t => t.TargetItemId == item.TargetItemId);
            }
            Assert.DoesNotContain(CentralDal.GetToDoList(CoreGlobals.RepositoryConnectionString), t => t.TargetItemId == item.TargetItemId);
            // The fix must show in recent activity as a Rebuild batch owned by repo.Clustered.
            Assert.Contains(CentralDal.GetRecentBatchActivity(CoreGlobals.RepositoryConnectionString), b => b.ActionType == ActionType.Rebuild && b.OwnerId == repo.Clustered.Id);
        }

        [Fact]
        public void ExportWritesTheGridRowsInEachFormat()
        {
            AnalyzeAndReorganize();
            string dir = Path.Combine(Path.GetTempPath(), "selnenia-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The static AskFileName hook is saved here and restored in the finally block.
            var ask = SelneNiaOffice2007MdiGridForm.AskFileName;
            try
            {
                // The static AskOpen hook is replaced with a delegate that returns false for every
                // export below.
                SelneNiaOffice2007MdiGridForm.AskOpen = () => false;
                using (var screen = new MDIRecentActivity())
                {
                    screen.InitializeForRepository();
                    foreach (ExportFormat format in new[] { ExportFormat.Html, ExportFormat.Txt, ExportFormat.Xls, ExportFormat.Xml })
                    {
                        // The extension is the enum name, e.g. activity.Xls for ExportFormat.Xls.
                        string file = Path.Combine(dir, "activity." + format);
                        // Replaces the file prompt with a delegate that ignores the title and
                        // filter and returns this format's path.
                        SelneNiaOffice2007MdiGridForm.AskFileName = (title, filter) => file;
                        screen.Export(format);
                        // Every format must hold the text of the Reorganize batch created at the
                        // start of the test.
                        Assert.Contains("Reorganize", File.ReadAllText(file));
                    }
                }
            }
            finally
            {
                SelneNiaOffice2007MdiGridForm.AskFileName = ask;
                Directory.Delete(dir, true);
            }
        }
    }
}
