/*
 * Drives the policy screen and the policy wizard end to end against the repository that
 * Ui.UseRepository sets up in the constructor. The main test creates a policy through the wizard
 * and reads it back through the screen and the DAL classes. It then edits the policy in a second
 * wizard, turns it off and on, and deletes it from the Shell's button, checking the stored rules,
 * resource checks and alerts along the way. The second test inserts a server row straight into the
 * SDTI table, runs every default resource check against it in ResourceCheckTestDlg, and deletes
 * the row in a finally block. Both tests are in the Console collection, so xUnit does not run them
 * in parallel with the other Console tests.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Indispensable.Mvc;
using SelneNia.UI.Controls.PolicyWizard;
using SelneNia.UI.Screens;
using SelneNia.UI.Screens.MDIChildren;
using SelneNia.UI.Screens.ModalDlgs;
using SelneNia.UI.Utility;
using SelneNia.UI.Wizards;
using SelneNiaCore;
using SelneNiaCore.Alerting;
using SelneNiaCore.DAL;
using SelneNiaCore.ResourceCheck;
using Xunit;

namespace SelneNia.Tests
{
    [Collection("Console")]
    public class ConsolePolicyTests
    {
        /// <summary>
        /// Passed to SetTarget on the targets page, and expected back as the idTargetItem of the
        /// only stored rule.
        /// </summary>
        private const int AllServers = -2000000001;

        public ConsolePolicyTests()
        {
            Ui.UseRepository();
        }

        /// <summary>
        /// Depth-first search of the control tree. Each child is tested before its own children, so
        /// the first match in Controls order wins. Returns null when no control of type T exists,
        /// and callers use the result directly.
        /// </summary>
        private static T Page<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Page<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static List<string> Finish(WizardPolicyDialog wizard)
        {
            // Sends the wizard's Finish command while any message box it raises is answered OK.
            // The returned list holds the texts of those boxes, so an empty list means Finish went
            // through without a message.
            return Ui.Answering(DialogResult.OK, delegate { wizard.Execute(new DispatchCommand<string>("WizardDialog_Finish")); });
        }

        [Fact]
        public void PolicyIsCreatedEditedSwitchedAndDeleted()
        {
            // Six hex characters from a new GUID keep the name unique across runs, since the
            // policy stays in the shared repository until it is deleted at the end.
            string name = "Nightly " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Shell shell = new Shell();
            // Any message boxes raised while the Shell shows are answered OK, and DoEvents lets
            // its load handlers run before the screen is attached.
            Ui.Answering(DialogResult.OK, delegate { shell.Show(); Application.DoEvents(); });
            MDIPolicy screen = new MDIPolicy { MdiParent = shell };   // as the Shell opens its screens
            screen.Show();
            screen.InitializeForRepository();
            using (WizardPolicyDialog wizard = new WizardPolicyDialog(new Policy(), false))
            {
                wizard.Show();
                Page<PolicyWizardSummaryPage>(wizard).Controls.Find("txtName", true)[0].Text = name;
                Assert.Contains("Select at least one server", string.Join(" ", Finish(wizard)));   // no target: Finish is refused
                // IsCanceled is true after the refused Finish, and it is false after the accepted
                // Finish at the end of this block.
                Assert.True(wizard.IsCanceled);

                Page<PolicyWizardTargetsPage>(wizard).SetTarget(AllServers, true);
                // Exactly one resource check is ticked, found by its label; after saving, it must
                // be the only enabled check in the repository.
                Page<PolicyWizardResourceCheckPage>(wizard).Controls.OfType<CheckBox>().First(c => c.Text == "Active Session Count").Checked = true;
                // SelectPage returns true when the Alerts page is found. The grid's DataSource is
                // then cast to PolicyToAlertRecords, and the PolicyFailed row is set to write to
                // the event log.
                Assert.True(wizard.SelectPage("Alerts"));
                ((PolicyToAlertRecords)Ui.Field<DevExpress.XtraGrid.GridControl>(Page<PolicyWizardAlertsPage>(wizard), "gridAlerts").DataSource).Single(a => a.idAlert == AlertId.PolicyFailed).EventLog = true;
                Assert.Empty(Finish(wizard));
                Assert.False(wizard.IsCanceled);
            }

            screen.RefreshView();
            Policy stored = screen.GetActivePolicy();   // the new policy gets the focus
            Assert.Equal(name, stored.Name);
            // Exactly one rule is expected: the single target set on the targets page, stored as
            // included rather than excluded.
            Assert.Equal(AllServers, stored.PolicyRules.Single().idTargetItem);
            Assert.False(stored.PolicyRules.Single().IsExcluded);
            PolicyToResourceCheckRecords checks = PolicyToResourceCheckDal.GetRecords(stored.idPolicy, CoreGlobals.RepositoryConnectionString);
            Assert.Equal(new[] { (int)ResourceCheckId.ActiveSessionCount }, checks.Where(c => c.IsEnabled).Select(c => c.idResourceCheck).ToArray());
            PolicyToAlertRecords alerts = PolicyToAlertDal.GetRecords(stored.idPolicy, CoreGlobals.RepositoryConnectionString);
            // Every alert that Alert.GetAlertList gives for a new policy gets a stored record, not
            // only the one changed in the grid.
            Assert.Equal(Alert.GetAlertList(new Policy()).Count, alerts.Count);
            Assert.True(alerts.Single(a => a.idAlert == AlertId.PolicyFailed).EventLog);

            // Reopens the stored policy with true as the second argument. Only the description
            // changes, and the screen's active policy must show it after RefreshView.
            using (WizardPolicyDialog wizard = new WizardPolicyDialog(stored, true))
            {
                wizard.Show();
                Page<PolicyWizardSummaryPage>(wizard).Controls.Find("txtDescription", true)[0].Text = "edited";
                Assert.Empty(Finish(wizard));
            }
            screen.RefreshView();
            Assert.Equal("edited", screen.GetActivePolicy().Description);

            // Each switch is read back from the repository through CentralDal rather than from the
            // screen's copy of the policy.
            screen.EnableDisablePolicy(false);
            Assert.False(CentralDal.GetPolicy(stored.idPolicy, CoreGlobals.RepositoryConnectionString).IsEnabled);
            screen.EnableDisablePolicy(true);
            Assert.True(CentralDal.GetPolicy(stored.idPolicy, CoreGlobals.RepositoryConnectionString).IsEnabled);

            // The screen is activated so the Shell's delete button acts on it. Yes answers the
            // prompt whose text is checked below.
            screen.Activate();
            List<string> asked = Ui.Answering(DialogResult.Yes, delegate { Ui.Call(shell, "btnPolicyDelete_Click", shell, EventArgs.Empty); });
            Assert.Contains("Delete Selected Policy", string.Join(" ", asked));
            // After the Shell closes, the policy must be gone from the repository, and GetRecords
            // returns null for both its resource check records and its alert records.
            shell.Close();
            Assert.DoesNotContain(CentralDal.GetAllPolicies(CoreGlobals.RepositoryConnectionString), p => p.idPolicy == stored.idPolicy);
            Assert.Null(PolicyToResourceCheckDal.GetRecords(stored.idPolicy, CoreGlobals.RepositoryConnectionString));
            Assert.Null(PolicyToAlertDal.GetRecords(stored.idPolicy, CoreGlobals.RepositoryConnectionString));
        }

        [Fact]
        public void ResourceCheckTestRunsEachCheckOnTheTargetServer()
        {
            // The same id, 990001, goes into Id and ServerId so the finally block can delete the
            // row by ServerID. Name is the test instance, which every result row must report as
            // its server.
            Server server = new Server { Id = 990001, ServerId = 990001, Name = Ui.Instance };
            using (SqlConnection conn = SQLHelpers.GetConnection(Ui.Instance, "SelneNiaRepository"))
                new SqlCommand(SDTIDal.BuildInsertSDTIStatement(server), conn).ExecuteNonQuery();
            // The SDTI cache is turned off around the row inserted directly in SQL above, and the
            // finally block turns it back on.
            SDTICache.Enabled = false;
            try
            {
                List<ResourceCheck> checks = new List<ResourceCheck>();
                // Loads every default check and enables all of them, so the dialog is expected to
                // list one row per check.
                ResourceCheckMap.LoadDefaults(checks);
                checks.ForEach(c => c.IsEnabled = true);
                Policy policy = new Policy();
                policy.PolicyRules = new List<PolicyToSDTIRecord> { new PolicyToSDTIRecord { idTargetItem = server.Id } };
                using (ResourceCheckTestDlg dlg = new ResourceCheckTestDlg(checks, policy))
                {
                    // Shows the dialog and keeps pumping messages, answering boxes OK, until the
                    // caption reads the completion text or 30 seconds pass.
                    List<string> messages = Ui.Answering(DialogResult.OK, dlg.Show, () => dlg.Text == "Resource Check Verify Complete");
                    Assert.Contains("have been verified", string.Join(" ", messages));
                    List<ResourceCheckTest> rows = Ui.Field<List<ResourceCheckTest>>(dlg, "_list");
                    Assert.Equal(checks.Count, rows.Count);
                    Assert.All(rows, r => Assert.Equal(Ui.Instance, r.Server));
                    // Each row must end in Success or Failure rather than an intermediate step;
                    // when it does not, the message names the check and its status.
                    Assert.All(rows, r => Assert.True(r.Step == ResourceTestStep.Success || r.Step == ResourceTestStep.Failure, r.Name + ": " + r.Status));
                    Assert.Equal(ResourceTestStep.Success, rows.First(r => r.ID == (int)ResourceCheckId.ActiveSessionCount).Step);
                }
            }
            finally
            {
                SDTICache.Enabled = true;
                using (SqlConnection conn = SQLHelpers.GetConnection(Ui.Instance, "SelneNiaRepository"))
                    new SqlCommand("DELETE FROM SDTI WHERE ServerID = 990001", conn).ExecuteNonQuery();
            }
        }
    }
}
