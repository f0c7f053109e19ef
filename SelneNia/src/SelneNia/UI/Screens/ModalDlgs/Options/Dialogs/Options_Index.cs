/*
 * Edits how the console and service log in to a registered server: Windows authentication or a
 * SQL Server login with its password. Save leaves the new settings in newOptionData and sets
 * actionSaveOptions; the caller writes them to the repository.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Screens.ModalDlgs.Options.Dialogs
{
    /// <summary>
    /// Edits only the authentication fields of one server record; it writes nothing itself.
    /// </summary>
    public class Options_Index : SelneNiaOffice2007Form
    {
        public bool actionResetOptions;
        public bool actionSaveOptions;
        public bool actionOverride;
        /// <summary>
        /// Stays null unless Save passes validation. It holds the target Id and the new
        /// authentication fields, and its other fields keep their defaults.
        /// </summary>
        public SDTIRecord newOptionData;

        private readonly SDTIRecord _target;
        private readonly RadioButton _windows;
        private readonly RadioButton _sql;
        private readonly TextBox _login;
        private readonly TextBox _password;

        public Options_Index(SDTIRecord target)
        {
            _target = target;
            Text = "Edit configuration for " + target.Name;
            Name = "Options_Index";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(340, 180);
            _windows = new RadioButton { Text = "Windows authentication", Location = new Point(12, 12), Width = 300 };
            _sql = new RadioButton { Text = "SQL Server authentication", Location = new Point(12, 38), Width = 300 };
            _login = new TextBox { Location = new Point(110, 68), Width = 210, Text = target.LoginName ?? "" };
            _password = new TextBox { Location = new Point(110, 98), Width = 210, UseSystemPasswordChar = true, Text = target.Password ?? "" };
            var save = new Button { Text = "Save", Location = new Point(172, 140) };
            var cancel = new Button { Text = "Cancel", Location = new Point(254, 140), DialogResult = DialogResult.Cancel };
            // Keeps the login and password boxes usable only while SQL Server authentication is
            // chosen.
            _sql.CheckedChanged += (s, e) => _login.Enabled = _password.Enabled = _sql.Checked;
            _windows.Checked = target.IsWindowsAuthentication();
            // The two radio buttons are set explicitly so that exactly one is checked, whatever
            // the record held.
            _sql.Checked = !_windows.Checked;
            // Repeated here because the handler does not run when _sql stays unchecked: it starts
            // false, and setting false raises no CheckedChanged.
            _login.Enabled = _password.Enabled = _sql.Checked;
            save.Click += save_Click;
            Controls.AddRange(new Control[] { _windows, _sql,
                new Label { Text = "Login name:", Location = new Point(28, 71), Width = 80 }, _login,
                new Label { Text = "Password:", Location = new Point(28, 101), Width = 80 }, _password, save, cancel });
            AcceptButton = save;
            CancelButton = cancel;
        }

        private void save_Click(object sender, EventArgs e)
        {
            // Only a non-blank login is required for SQL authentication; an empty password is
            // accepted.
            if (_sql.Checked && _login.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Enter the SQL Server login name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            newOptionData = new SDTIRecord();
            newOptionData.Id = _target.Id;
            // Windows authentication stores type 0 with blank login and password. SQL stores type
            // 1, the trimmed login and the password exactly as typed, without trimming.
            newOptionData.AuthenticationType = _sql.Checked ? 1 : 0;
            newOptionData.LoginName = _sql.Checked ? _login.Text.Trim() : "";
            newOptionData.Password = _sql.Checked ? _password.Text : "";
            actionSaveOptions = true;
            // Setting DialogResult closes the modal dialog; the caller checks actionSaveOptions
            // and newOptionData.
            DialogResult = DialogResult.OK;
        }
    }
}
