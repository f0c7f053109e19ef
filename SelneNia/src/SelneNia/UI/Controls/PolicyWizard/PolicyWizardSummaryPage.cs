/*
 * Binds a policy's name, description, enabled flag and severity to the page's controls in both
 * directions. On load the controls are filled from the policy. After that, each control's change
 * handler writes straight back into that same policy object, so edits take effect at once with no
 * separate save step. When the wizard validates the page, the policy's current values are checked,
 * and each violation is reported as a critical message tied to the control that holds it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Application.ManagementConsole.Wizards.WizardPages;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal partial class PolicyWizardSummaryPage : WizardPageSQLsafe
    {
        private readonly Policy _policy;
        private readonly bool _isOpenedForEdit;

        public PolicyWizardSummaryPage(Policy policy, bool IsOpenedForEdit)
        {
            // Runs first so that the Title and Subtitle set below replace the ones the designer
            // code assigns.
            InitializeComponent();
            Title = "Summary";
            if (!IsOpenedForEdit)
                Subtitle = "Select the general properties for this Policy.";
            else
                Subtitle = "Listed below are the general properties for this Policy."; 

            _policy = policy;
            _isOpenedForEdit = IsOpenedForEdit;
        }

        private void PolicyWizardSummaryPage_Load(object sender, EventArgs e)
        {
            UpdatePage();
        }

        private void UpdatePage()
        {
            if (_policy == null || !Visible)
                return;

            // Filling the controls fires their change handlers, which write the same values back
            // into the policy.
            txtName.Text = _policy.Name;
            txtDescription.Text = _policy.Description;
            chkEnabled.Checked = _policy.IsEnabled;
            // Any severity other than Caution or Critical leaves the radio buttons unchanged, and
            // they start with Caution checked.
            switch (_policy.SeverityLevel)
            {
                case SeverityLevel.Caution:
                    rbCautionType.Checked = true;
                    break;
                case SeverityLevel.Critical:
                    rbCriticalType.Checked = true;
                    break;
            }
        }

        private void PolicyWizardSummaryPage_PageValidating(object sender, PageValidatingEventArgs e)
        {
            if (_policy == null)
                return;

            if (string.IsNullOrEmpty(_policy.Name))
                e.CriticalMessages.Add(new ValidationMessage("Must provide policy name.",
                                                             txtName));

            else if (_policy.Name.Length > 256)
                e.CriticalMessages.Add(new ValidationMessage("Policy name must be less than 256 characters.", txtName));

            if (!String.IsNullOrEmpty(_policy.Description))
                if (_policy.Description.Length > 1024)
                    e.CriticalMessages.Add(new ValidationMessage("Policy description must be less than 1024 characters.", txtDescription));
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            _policy.Name = txtName.Text;
            OnPageChanged();
        }

        private void txtDescription_TextChanged(object sender, EventArgs e)
        {
            _policy.Description = txtDescription.Text;
        }

        private void txtDescription_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A typed single quote is dropped by marking the key press as handled.
            if (e.KeyChar == '\'')
                e.Handled = true;
        }

        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            _policy.IsEnabled = chkEnabled.Checked;
        }

        /// <summary>
        /// Both radio buttons share this handler, which fires on both check and uncheck. Reading
        /// both states gives the same result whichever button raised the event.
        /// </summary>
        private void SeverityLevel_CheckedChanged(object sender, EventArgs e)
        {
            if (rbCautionType.Checked) _policy.SeverityLevel = SeverityLevel.Caution;
            if (rbCriticalType.Checked) _policy.SeverityLevel = SeverityLevel.Critical;
        }
    }
}
