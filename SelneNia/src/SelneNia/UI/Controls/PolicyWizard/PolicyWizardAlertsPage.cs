/*
 * Binds a policy's alert list to a grid and mirrors the email options into the policy as the user
 * edits them. The checkbox and text handlers write straight into the policy object, so validation
 * always reads the policy rather than the controls. On Load, UpdatePage fills the controls, and
 * only then does the page count as loaded. From that point, PageExit and PageValidating store the
 * grid's alert records back into the policy. PageValidating adds critical messages for a bad
 * address list, missing SMTP settings, or alerts marked for email with neither recipient option
 * checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNiaCore;
using SelneNiaCore.Alerting;
using SelneNiaCore.DAL;
using SelneNia.UI.Screens.ModalDlgs;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal partial class PolicyWizardAlertsPage : Melretro.SQLsafe.Application.ManagementConsole.Wizards.WizardPages.WizardPageSQLsafe
    {        
        /// <summary>
        /// Shared with the rest of the wizard; every edit on this page is written into this object.
        /// </summary>
        private readonly Policy _policy = null;
        /// <summary>
        /// Stays false until Load has bound the grid, so exit and validation do not replace the
        /// policy's alerts with the null that ExtractAlerts returns from an unbound grid.
        /// </summary>
        private bool _loaded = false;

        public PolicyWizardAlertsPage(Policy policy, bool isOpenedForEdit)
        {            
            InitializeComponent();
            _policy = policy;
            _loaded = false;

            Title = "Alerts";
            if (!isOpenedForEdit)
            {
                Subtitle = "Define the Alerts for this Policy.";                
            }
            else
            {
                Subtitle = "Modify the Alerts for this Policy.";
            }
        }

        private void UpdatePage()
        {            
            // Rebinds the grid inside Begin/EndUpdate, then copies the three email settings into
            // the controls. The send-alerts checkbox is set before the address text, which matters
            // to the TextChanged handler.
            gridAlerts.BeginUpdate();
            gridAlerts.DataSource = Alert.GetAlertList(_policy);
            gridAlerts.EndUpdate();

            chkEmailDefaultRecipient.Checked = _policy.EmailDefaultRecipient;
            chkSendEmailAlerts.Checked = _policy.SendEmailAlerts;
            txtAlertEmailAddresses.Text = _policy.AlertEmailAddresses;
        }

        private void PolicyWizardAlertsPage_Load(object sender, EventArgs e)
        {
            UpdatePage();

            // Set only after UpdatePage, so the handlers that fire while the controls are filled
            // still see the page as not loaded.
            _loaded = true;
        }

        private void PolicyWizardAlertsPage_PageValidating(object sender, PageValidatingEventArgs e)
        {
            if (_policy != null)
            {
                #region Check email field contents

                // The address format is checked only when the field holds something other than
                // whitespace; the empty-but-required case is handled further down.
                if (string.IsNullOrEmpty(_policy.AlertEmailAddresses.Trim())  == false)
                {
                    // see if the value in the email text is valid format
                    if (EmailConfiguration.ValidEmailAddress(_policy.AlertEmailAddresses, true, null) == false)
                    {
                        e.CriticalMessages.Add(new ValidationMessage("The email address entry is not valid."));
                    }
                }
                #endregion

                if (_loaded)
                {
                    // Called during validation as well as on exit, so the checks below that read
                    // Alerts see the rows as currently edited.
                    _policy.Alerts = ExtractAlerts();
                }
                                
                // Either email option needs an SMTP server, and the message points the user to the
                // Configure link by its caption.
                if (_policy.SendEmailAlerts || _policy.EmailDefaultRecipient)
                {
                    #region Validate SMTP Server and email
                    if (string.IsNullOrEmpty(SMTPConfig.Server))
                    {
                        string msg = "To send email alerts, the SMTP Server must be configured.  Use the <b>{0}</b> link to enter the needed SMTP Server information.";
                        e.CriticalMessages.Add(new ValidationMessage(string.Format(msg, linkEmailDefaultConfig.Text)));
                    }
                    #endregion
                }

                #region Validate email address when send email to default recipient is checked
                if (string.IsNullOrEmpty(SMTPConfig.DefaultEmail) && _policy.EmailDefaultRecipient)
                {
                    String message = "When <b>{0}</b> is checked, the 'Default' email address must be entered in the Email Configuration Dialog.  Use the <b>{1}</b> link to enter the needed email address.";
                    e.CriticalMessages.Add(new ValidationMessage(string.Format(message, chkEmailDefaultRecipient.Text, linkEmailDefaultConfig.Text)));
                }
                #endregion

                #region Validate email address when send email alters is checked
                if (string.IsNullOrEmpty(_policy.AlertEmailAddresses.Trim()) && _policy.SendEmailAlerts)
                {
                    String message = "When <b>{0}</b> is checked, at least one valid email address must be entered";
                    e.CriticalMessages.Add(new ValidationMessage(string.Format(message, chkSendEmailAlerts.Text)));
                }
                #endregion

                #region Validate ot least one alert is defined to send email

                // Covers the opposite case: alerts are marked for email but no recipient option is
                // on. The loop stops at the first such alert, so at most one message is added.
                if (_policy.SendEmailAlerts == false && _policy.EmailDefaultRecipient == false)
                {
                    if (_policy.Alerts != null)
                    {
                        foreach (PolicyToAlertRecord alert in _policy.Alerts)
                        {
                            if (alert.Email)
                            {
                                String message = "At least one alert is defined to send emails.  The <b>{0}</b> or <b>{1}</b> check box should be selected for the emails to be sent.";
                                e.CriticalMessages.Add(new ValidationMessage(string.Format(message, chkEmailDefaultRecipient.Text, chkSendEmailAlerts.Text)));
                                break;
                            }
                        }
                    }
                }
                #endregion
            }
        }

        private void PolicyWizardAlertsPage_PageEnter(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Returns the grid's bound data source itself rather than building a new list, so values
        /// edited in grid cells reach the policy. It returns null when nothing of that type is
        /// bound.
        /// </summary>
        private PolicyToAlertRecords ExtractAlerts()
        {
            if (this.gridAlerts.DataSource != null && this.gridAlerts.DataSource is PolicyToAlertRecords)
            {                
                return (PolicyToAlertRecords)gridAlerts.DataSource;
            }
            return null;
        }
        
        private void PolicyWizardAlertsPage_PageExit(object sender, EventArgs e)
        {
            if (_loaded)
            {                
                _policy.Alerts = ExtractAlerts();
            }
        }

        private void gridAlertsView_ShowingEditor(object sender, CancelEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView view = (DevExpress.XtraGrid.Views.Grid.GridView)sender;

            // A null focused column is treated the same as the Value column.
            if (view.FocusedColumn == null || view.FocusedColumn == colValue)
            {
                object row = view.GetRow(view.FocusedRowHandle);
                if (row != null && row is PolicyToAlertRecord)
                {
                    PolicyToAlertRecord record = (PolicyToAlertRecord)row;
                    txtValue.Mask.EditMask = "########0"; // allow only displaying numbers, there is no decimal place
                    txtValue.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
                    // Rows whose Value is null or empty refuse the editor, so a threshold can only
                    // be changed on alerts that already have one.
                    if (string.IsNullOrEmpty(record.Value))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        private void chkEmailDefaultRecipient_CheckedChanged(object sender, EventArgs e)
        {
            this._policy.EmailDefaultRecipient = chkEmailDefaultRecipient.Checked;
        }

        private void chkSendEmailAlerts_CheckedChanged(object sender, EventArgs e)
        {
            this._policy.SendEmailAlerts = chkSendEmailAlerts.Checked;
        }

        private void txtAlertEmailAddresses_TextChanged(object sender, EventArgs e)
        {
            // Typing a new address turns on the send-alerts checkbox. Comparing against the stored
            // value keeps UpdatePage's own assignment of the saved text from forcing the box on,
            // since at that moment the text equals the policy value.
            if (string.IsNullOrEmpty(txtAlertEmailAddresses.Text) == false &&
                chkSendEmailAlerts.Checked == false &&
                txtAlertEmailAddresses.Text != this._policy.AlertEmailAddresses)
            {
                chkSendEmailAlerts.Checked = true;
            }
            // Written after the comparison above, which depends on still seeing the previous
            // value.
            this._policy.AlertEmailAddresses = txtAlertEmailAddresses.Text;
        }

        /// <summary>
        /// Show the email configuration dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkEmailDefaultConfig_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Modal, so SMTPConfig reflects any saved changes by the time the user moves on and
            // validation runs.
            EmailConfiguration emailConfiguration = new EmailConfiguration();
            emailConfiguration.ShowDialog();
        }

        /// <summary>
        /// Show the dialog that allows user to select email addresses from his contact
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTo_Click(object sender, EventArgs e)
        {
            EmailListDlg listForm = new EmailListDlg();

            if (DialogResult.OK == listForm.ShowDialog() && listForm.EmailAddresses.Length > 0)
            {
                if (txtAlertEmailAddresses.Text.Length > 0)
                {
                    if (!txtAlertEmailAddresses.Text.EndsWith(";") && !txtAlertEmailAddresses.Text.EndsWith(","))
                        txtAlertEmailAddresses.Text += ";";

                    txtAlertEmailAddresses.Text += listForm.EmailAddresses;
                }
                else
                {
                    txtAlertEmailAddresses.Text = listForm.EmailAddresses;
                }

                // Picking recipients always enables email alerts, and the policy is updated
                // explicitly to match the controls.
                chkSendEmailAlerts.Checked = true;
                _policy.SendEmailAlerts = chkSendEmailAlerts.Checked;
                _policy.AlertEmailAddresses = txtAlertEmailAddresses.Text;
            }
        }
    }
}
