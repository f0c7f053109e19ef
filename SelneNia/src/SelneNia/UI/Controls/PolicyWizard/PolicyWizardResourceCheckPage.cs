/*
 * Resource checks of a policy: one row per check of ResourceCheckMap with its enabled flag,
 * comparison and value, starting from the policy's stored checks; a button runs the enabled checks
 * on the policy's target servers (ResourceCheckTestDlg); and the delay after which a policy kept
 * waiting by its checks is cancelled. Every check is stored with its flag in Policy.ResourceChecks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNia.UI.Screens.ModalDlgs;
using SelneNiaCore;
using SelneNiaCore.DAL;
using SelneNiaCore.ResourceCheck;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal class PolicyWizardResourceCheckPage : PolicyWizardPage
    {
        /// <summary>
        /// _checks is the page's working list: it is filled with defaults, edited by the row
        /// controls and turned into policy records by StoreChecks.
        /// </summary>
        private readonly List<ResourceCheck> _checks = new List<ResourceCheck>();

        public PolicyWizardResourceCheckPage(Policy policy, bool isOpenedForEdit)
            : base(policy, "Resource Check", isOpenedForEdit ? "Modify the conditions the servers must meet." : "Define the conditions the servers must meet before this Policy runs.")
        {
            // The defaults come first, and stored values are laid over them below, so a check the
            // policy never stored still gets a row.
            ResourceCheckMap.LoadDefaults(_checks);
            AddLabel(this, "Run only when:", 10, 5, 300);
            int y = 30;
            foreach (ResourceCheck check in _checks)
            {
                // Each delegate below needs its own variable, so that it edits this row's check
                // rather than whatever the loop variable holds later.
                ResourceCheck c = check;
                // Stored records are matched by ID. If several share an ID, the last one wins; a
                // null list keeps the defaults.
                if (policy.ResourceChecks != null)
                    foreach (PolicyToResourceCheckRecord stored in policy.ResourceChecks)
                        if (stored.idResourceCheck == c.ID)
                        {
                            c.IsEnabled = stored.IsEnabled;
                            c.ComparisonId = stored.Comparison;
                            c.Value = stored.Value;
                        }
                AddCheck(this, c.Name, 10, y, 280, c.IsEnabled, delegate(bool v) { c.IsEnabled = v; });
                string[] comparisons = ResourceCheckMap.GetValidComparisonList(ResourceCheckMap.IsNumeric((ResourceCheckId)c.ID));
                // Selecting the stored comparison after the handler is attached raises
                // SelectedIndexChanged, which writes ComparisonId. If the stored name is missing
                // from the list, the index is clamped to 0. When the combo is already at 0, no
                // event fires and the stored ComparisonId stays as it is.
                ComboBox combo = AddCombo(this, 295, y, 190, comparisons, 0, delegate(int i) { c.ComparisonId = ResourceCheckMap.GetComparisonId(comparisons[i]); });
                combo.SelectedIndex = Math.Max(0, Array.IndexOf(comparisons, ResourceCheckMap.GetName((ResourceCheckComparison)c.ComparisonId)));
                TextBox value = Place(this, new TextBox { Text = c.Value }, 495, y, 120);
                value.TextChanged += delegate { c.Value = value.Text; OnPageChanged(); };
                // Each row is 27 pixels high; the controls under the rows start from the final y.
                y += 27;
            }
            Button verify = Place(this, new Button { Text = "Verify..." }, 620, 30, 70);
            verify.Click += delegate
            {
                // The records are rebuilt first so that the dialog's policy carries the checks as
                // currently edited.
                StoreChecks();
                using (ResourceCheckTestDlg dlg = new ResourceCheckTestDlg(_checks, _policy))
                    dlg.ShowDialog(this);
            };

            AddLabel(this, "Cancel the Policy after waiting:", 10, y + 10, 200);
            // The item order must match the DelayFrequencyType values, since the index is cast
            // straight to the enum.
            AddCombo(this, 215, y + 10, 150, new object[] { "Never", "Minutes", "Hours", "Days" },
                (int)policy.CancelRCKAfterDelayFreq, delegate(int i) { _policy.CancelRCKAfterDelayFreq = (DelayFrequencyType)i; });
            AddNumber(this, 375, y + 10, policy.CancelRCKAfterDelayDuration, 100000, delegate(decimal v) { _policy.CancelRCKAfterDelayDuration = (int)v; });

            // Edits are stored on leaving the page as well as when it is validated.
            PageExit += delegate { StoreChecks(); };
            PageValidating += delegate(object sender, PageValidatingEventArgs e)
            {
                // Only enabled numeric checks must parse, using the current culture. For example,
                // "abc" on an enabled numeric check adds a message, while a disabled check is
                // skipped.
                StoreChecks();
                double number;
                foreach (ResourceCheck c in _checks)
                    if (c.IsEnabled && ResourceCheckMap.IsNumeric((ResourceCheckId)c.ID) && !double.TryParse(c.Value, out number))
                        e.CriticalMessages.Add(new ValidationMessage(string.Format("The value of '{0}' must be a number.", c.Name)));
            };
        }

        /// <summary>
        /// Builds a new collection from every check, enabled or not, and replaces the policy's
        /// list, so repeated calls never add duplicates.
        /// </summary>
        private void StoreChecks()
        {
            PolicyToResourceCheckRecords records = new PolicyToResourceCheckRecords();
            foreach (ResourceCheck check in _checks)
                records.Add(new PolicyToResourceCheckRecord(_policy.idPolicy, check));
            _policy.ResourceChecks = records;
        }
    }
}
