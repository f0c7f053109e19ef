/*
 * Edits the SMTP settings the service sends alert e-mail with (SMTPConfig, stored in the
 * repository): server, port, sender, authentication, format and the default recipient. OK checks
 * the addresses, saves the settings and tells the service to reload them; Test sends a message to
 * the default recipient with the settings as entered.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;

namespace SelneNia.UI.Screens.ModalDlgs
{
    public class EmailConfiguration : SelneNiaOffice2007Form
    {
        private readonly TextBox txtServer = new TextBox();
        /// <summary>
        /// 65535 is the largest TCP port; 0 is allowed, and its label calls it the default.
        /// </summary>
        private readonly NumericUpDown numPort = new NumericUpDown { Maximum = 65535 };
        private readonly TextBox txtSenderEmail = new TextBox();
        private readonly TextBox txtSenderName = new TextBox();
        private readonly CheckBox chkAuthentication = new CheckBox { Text = "Server requires authentication" };
        private readonly TextBox txtUserName = new TextBox();
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly CheckBox chkHtml = new CheckBox { Text = "Send HTML e-mail" };
        private readonly TextBox txtDefaultEmail = new TextBox();

        public EmailConfiguration()
        {
            Text = "E-mail Configuration";
            ClientSize = new System.Drawing.Size(420, 330);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // labels and fields are parallel arrays of nine, and entry i is placed 30 pixels below
            // entry i-1. The two check boxes carry their own text, so their labels are empty.
            string[] labels = { "SMTP server:", "Port (0 = default):", "Sender address:", "Sender name:", "", "User name:", "Password:", "", "Default recipient:" };
            Control[] fields = { txtServer, numPort, txtSenderEmail, txtSenderName, chkAuthentication, txtUserName, txtPassword, chkHtml, txtDefaultEmail };
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Left = 10, Top = 12 + i * 30, Width = 120 });
                fields[i].SetBounds(135, 10 + i * 30, 270, 21);
                Controls.Add(fields[i]);
            }
            // User name and password are editable only while authentication is ticked. The
            // constructor's last line sets the same state after loading, because assigning Checked
            // its current value raises no CheckedChanged.
            chkAuthentication.CheckedChanged += delegate { txtUserName.Enabled = txtPassword.Enabled = chkAuthentication.Checked; };
            AddButton("&Test", 10, delegate { SendTest(); });
            LinkLabel help = new LinkLabel { Text = "Help", Left = 100, Top = 297, Width = 50 };
            help.LinkClicked += delegate { HelpTopics.ShowHelpTopic("Configure Email Settings.htm"); };
            Controls.Add(help);
            // OK closes the dialog only when SaveSettings succeeds; after rejected input or a
            // failed save the dialog stays open with the input kept.
            AcceptButton = AddButton("OK", 250, delegate { if (SaveSettings()) { DialogResult = DialogResult.OK; } });
            CancelButton = AddButton("Cancel", 335, delegate { DialogResult = DialogResult.Cancel; });

            // ReLoad runs before the fields are read so they show the stored settings; SendTest
            // ends with ReLoad for the same reason.
            SMTPConfig.ReLoad();
            txtServer.Text = SMTPConfig.Server;
            // The stored port is clamped into 0 to 65535 first, because assigning a NumericUpDown
            // a Value outside its range throws.
            numPort.Value = Math.Max(0, Math.Min(65535, SMTPConfig.Port));
            txtSenderEmail.Text = SMTPConfig.SenderEmail;
            txtSenderName.Text = SMTPConfig.SenderName;
            chkAuthentication.Checked = SMTPConfig.RequiresAuthentication;
            txtUserName.Text = SMTPConfig.UserName;
            txtPassword.Text = SMTPConfig.Password;
            chkHtml.Checked = SMTPConfig.HTMLFormat;
            txtDefaultEmail.Text = SMTPConfig.DefaultEmail;
            txtUserName.Enabled = txtPassword.Enabled = chkAuthentication.Checked;
        }

        private Button AddButton(string text, int left, EventHandler click)
        {
            Button button = new Button { Text = text, Left = left, Top = 292, Width = 75 };
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// True when the text holds a valid address, or (allowList) a list of them separated by ';'
        /// or ','. Each invalid entry is added to invalidAddresses when it is given.
        /// </summary>
        public static bool ValidEmailAddress(string addresses, bool allowList, ICollection<string> invalidAddresses)
        {
            string[] entries = (addresses ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Two valid addresses with allowList false fail on the count alone, and nothing is
            // added to invalidAddresses.
            bool valid = entries.Length > 0 && (allowList || entries.Length == 1);
            foreach (string entry in entries)
                if (entry.Trim().Length > 0 && !Regex.IsMatch(entry.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                {
                    valid = false;
                    if (invalidAddresses != null)
                        invalidAddresses.Add(entry.Trim());
                }
            return valid;
        }

        private bool CheckInput()
        {
            // The checks run in order and only the first failure is reported: the server, then a
            // single sender address, then the default recipient, which may be blank here.
            string error = null;
            if (txtServer.Text.Trim().Length == 0)
                error = "Enter the SMTP server.";
            else if (!ValidEmailAddress(txtSenderEmail.Text, false, null))
                error = "Enter a valid sender address.";
            else if (txtDefaultEmail.Text.Trim().Length > 0 && !ValidEmailAddress(txtDefaultEmail.Text, false, null))
                error = "The default recipient is not a valid address.";
            if (error != null)
                MessageDialog.Show(this, error, Text, MessageBoxType.Warning);
            return error == null;
        }

        private void ApplySettings()
        {
            // Everything except user name and password is trimmed; the credentials are stored as
            // typed, even when authentication is unticked.
            SMTPConfig.Server = txtServer.Text.Trim();
            SMTPConfig.Port = (int)numPort.Value;
            SMTPConfig.SenderEmail = txtSenderEmail.Text.Trim();
            SMTPConfig.SenderName = txtSenderName.Text.Trim();
            SMTPConfig.RequiresAuthentication = chkAuthentication.Checked;
            SMTPConfig.UserName = txtUserName.Text;
            SMTPConfig.Password = txtPassword.Text;
            SMTPConfig.HTMLFormat = chkHtml.Checked;
            SMTPConfig.DefaultEmail = txtDefaultEmail.Text.Trim();
        }

        private bool SaveSettings()
        {
            // The order matters: settings are checked, applied to SMTPConfig and saved, and only
            // then is the service told, so the notice follows the save.
            if (!CheckInput())
                return false;
            try
            {
                ApplySettings();
                SMTPConfig.Save();
                SelneNia.Core.Remoting.NotifyServiceEmailChangeAsync();
                return true;
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("EmailConfiguration.Save", ex);
                MessageDialog.Show(this, new ExceptionHtmlMessageFormatter("The e-mail settings could not be saved.", ex), Text, MessageBoxType.Error);
                return false;
            }
        }

        private void SendTest()
        {
            if (!CheckInput())
                return;
            // Unlike saving, a test needs the default recipient, so blank or invalid text stops
            // here.
            if (!ValidEmailAddress(txtDefaultEmail.Text, false, null))
            {
                MessageDialog.Show(this, "Enter the default recipient to send the test message to.", Text, MessageBoxType.Warning);
                return;
            }
            // The entered values go into SMTPConfig for the send without being saved.
            ApplySettings();
            try
            {
                Cursor = Cursors.WaitCursor;
                EmailHelper.SendEmail(new string[] { SMTPConfig.DefaultEmail }, "Test message", "This is a test message of the e-mail settings.", true);
                MessageDialog.Show(this, "The test message was sent to " + SMTPConfig.DefaultEmail + ".", Text, MessageBoxType.Information);
            }
            catch (Exception ex)
            {
                MessageDialog.Show(this, new ExceptionHtmlMessageFormatter("The test message could not be sent.", ex), Text, MessageBoxType.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
                // ReLoad in the finally block drops the applied but unsaved values from SMTPConfig
                // whether or not the send worked; the fields keep what was typed.
                SMTPConfig.ReLoad();
            }
        }
    }
}
