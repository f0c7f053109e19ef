/*
 * Lists the repository's policies in a grid for the Shell's policy commands. The focused row is the
 * active policy; idPolicy is 0 when there is none. RefreshView reloads the list and keeps the focus
 * on the same policy, or moves it to a policy that was not listed before (after a create). Enabling or disabling a
 * policy saves its flag, tells the service and the console and raises the matching policy alert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using BBS.TracerX;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using SelneNia.UI.Controls.PolicyWizard;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.Alerting;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Screens.MDIChildren
{
    public class MDIPolicy : SelneNiaOffice2007MdiGridForm
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.MDIChildren.MDIPolicy");
        private readonly GridControl policyGrid = new GridControl();
        private readonly GridView policyView = new GridView();
        /// <summary>
        /// The list behind the grid; row N of the table RefreshView builds is _policies[N], which
        /// idPolicy relies on. RefreshView replaces the list rather than editing it, so it can
        /// compare against the old one.
        /// </summary>
        private List<Policy> _policies = new List<Policy>();
        /// <summary>
        /// When true, RefreshView keeps the focus on the previously focused policy even if a policy
        /// that was not listed before appears.
        /// </summary>
        private bool _isEditLastOperation;

        public MDIPolicy()
        {
            Text = "Policies";
            policyGrid.Dock = DockStyle.Fill;
            policyGrid.MainView = policyView;
            policyView.OptionsBehavior.Editable = false;
            policyView.OptionsView.ShowGroupPanel = false;
            policyView.OptionsView.RowAutoHeight = true;
            // Each pair is a field name, which must match a column of the DataTable RefreshView
            // builds, and its caption. Column 3 (Rules) is 350 pixels wide and the rest are 120;
            // RowAutoHeight lets long rule summaries grow their rows.
            string[,] columns = { { "Name", "Name" }, { "Enabled", "Enabled" }, { "Description", "Description" }, { "Rules", "Rules" }, { "LastRun", "Last run" }, { "NextRun", "Next run" } };
            for (int i = 0; i < columns.GetLength(0); i++)
                policyView.Columns.Add(new GridColumn { FieldName = columns[i, 0], Caption = columns[i, 1], Visible = true, VisibleIndex = i, Width = i == 3 ? 350 : 120 });
            Controls.Add(policyGrid);
            Grid = policyView;
        }

        public bool IsEditLastOperation
        {
            get { return _isEditLastOperation; }
            set { _isEditLastOperation = value; }
        }

        /// <summary>Id of the focused policy; 0 when no policy is listed.</summary>
        public int idPolicy
        {
            get
            {
                // The focused row handle is read as an index into _policies. A handle outside the
                // list, such as a negative one when nothing is focused, falls back to the first
                // policy: with ids 7 and 9 and no focus the result is 7. Only an empty list gives
                // 0.
                int row = policyView.FocusedRowHandle;
                return row >= 0 && row < _policies.Count ? _policies[row].idPolicy : (_policies.Count > 0 ? _policies[0].idPolicy : 0);
            }
        }

        public override void InitializeForRepository()
        {
            base.InitializeForRepository();
            RefreshView();
        }

        public override void RefreshView()
        {
            // The focused id and the old list are both taken before _policies is replaced, because
            // idPolicy reads the list.
            int focusedId = idPolicy;
            List<Policy> before = _policies;
            try
            {
                _policies = CentralDal.GetAllPolicies(CoreGlobals.RepositoryConnectionString);
            }
            catch (Exception ex)
            {
                logX.Error("MDIPolicy.RefreshView", ex);
                MessageBox.Show("Unable to retrieve policies from the repository: " + ex.Message, "Policies", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // After a failed read the grid is emptied, so idPolicy then returns 0.
                _policies = new List<Policy>();
            }
            DataTable table = new DataTable("Policies");
            table.Columns.Add("Name");
            table.Columns.Add("Enabled");
            table.Columns.Add("Description");
            table.Columns.Add("Rules");
            table.Columns.Add("LastRun");
            table.Columns.Add("NextRun");
            // kept is the row of the previously focused policy, or 0 if it is gone; added is the
            // last row whose id was absent from the old list, or -1. With old ids {3,5}, 5 focused
            // and new ids {3,5,8}, kept is 1 and added is 2, so policy 8 gets the focus. On the
            // first load the old list is empty, so added is the last row.
            int kept = 0, added = -1;
            for (int i = 0; i < _policies.Count; i++)
            {
                Policy p = _policies[i];
                // An unset run time (DateTime.MinValue) is shown blank; any other is converted to
                // local time and shown in the short date and time format.
                table.Rows.Add(p.Name, p.IsEnabled ? "Yes" : "No", p.Description, PolicyWizardHelper.BuildTextSummary(p),
                    p.LastAutoRun == DateTime.MinValue ? "" : p.LastAutoRun.ToLocalTime().ToString("g"),
                    p.NextAutoRun == DateTime.MinValue ? "" : p.NextAutoRun.ToLocalTime().ToString("g"));
                if (p.idPolicy == focusedId)
                    kept = i;
                if (!before.Exists(delegate(Policy o) { return o.idPolicy == p.idPolicy; }))
                    added = i;
            }
            policyGrid.DataSource = table;
            policyView.FocusedRowHandle = added >= 0 && !_isEditLastOperation ? added : kept;
        }

        /// <summary>The focused policy read afresh with its rules, checks and alerts; null when none.</summary>
        public Policy GetActivePolicy()
        {
            int id = idPolicy;
            if (id == 0)
                return null;
            // All policies are read again instead of using _policies, so the result reflects the
            // repository now; a policy deleted since the list loaded gives null.
            Policy policy = CentralDal.GetAllPolicies(CoreGlobals.RepositoryConnectionString).Find(delegate(Policy p) { return p.idPolicy == id; });
            if (policy != null)
                policy.PolicyRules = CentralDal.GetPolicyToSDTIByPolicyId(id, CoreGlobals.RepositoryConnectionString);
            return policy;
        }

        public void EnableDisablePolicy(bool enable)
        {
            Policy policy = GetActivePolicy();
            // Nothing is saved or announced when no policy is found or it already has the
            // requested state.
            if (policy == null || policy.IsEnabled == enable)
                return;
            try
            {
                policy.IsEnabled = enable;
                policy.LastModified = DateTime.UtcNow;
                // The flag is saved first; if this or any later step throws, the remaining
                // notifications are skipped and the error is shown.
                PolicyDal.UpdatePolicy(policy, CoreGlobals.RepositoryConnectionString);
                SelneNia.Core.Remoting.PolicyChanged(policy.idPolicy);
                SelneNia.Core.Evt.PolicyStateChange_Notify(this, policy);
                Alert.Generate(enable ? AlertId.PolicyEnabled : AlertId.PolicyDisabled, "", "", policy);
            }
            catch (Exception ex)
            {
                logX.Error("MDIPolicy.EnableDisablePolicy", ex);
                MessageBox.Show("Unable to save the policy: " + ex.Message, enable ? "Enable Policy" : "Disable Policy", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The refresh runs after success and failure alike, so the grid shows the flag as
            // stored; the flag keeps the focus on this policy and is cleared so later refreshes
            // can move to new policies.
            _isEditLastOperation = true;
            RefreshView();
            _isEditLastOperation = false;
        }
    }
}
