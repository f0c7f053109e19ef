/*
 * Registers a SQL Server instance: its name and how to log in to it (Windows authentication or a
 * SQL Server login). Registering needs a licence for one more server; without it the register is
 * refused with the licence message. The server row is written to the repository, the server is
 * contacted with the stored credentials, and AutoDiscover registers its databases, tables, indexes
 * and partitions. ShowDialog returns OK when a server was registered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BBS.TracerX;
using SelneNia.Core;
using SelneNia.UI.Controls;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Wizards
{
    public class WizardRegisterServer : SelneNiaOffice2007Form
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.Wizards.WizardRegisterServer");
        private readonly TextBox _server;
        private readonly RadioButton _windows;
        private readonly RadioButton _sql;
        private readonly TextBox _login;
        private readonly TextBox _password;

        public WizardRegisterServer()
        {
            Text = "Register a SQL Server";
            Name = "WizardRegisterServer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(380, 200);
            _server = new TextBox { Location = new Point(120, 12), Width = 246 };
            _windows = new RadioButton { Text = "Windows authentication", Location = new Point(12, 44), Width = 300, Checked = true };
            _sql = new RadioButton { Text = "SQL Server authentication", Location = new Point(12, 68), Width = 300 };
            _login = new TextBox { Location = new Point(120, 96), Width = 246, Enabled = false };
            _password = new TextBox { Location = new Point(120, 126), Width = 246, UseSystemPasswordChar = true, Enabled = false };
            // The login and password boxes are enabled only while SQL Server authentication is
            // selected; Windows authentication starts checked, so they start disabled.
            _sql.CheckedChanged += (s, e) => _login.Enabled = _password.Enabled = _sql.Checked;
            var register = new Button { Text = "Register", Location = new Point(210, 162) };
            // Cancel closes the modal dialog through its DialogResult alone, with no click
            // handler.
            var cancel = new Button { Text = "Cancel", Location = new Point(292, 162), DialogResult = DialogResult.Cancel };
            register.Click += register_Click;
            Controls.AddRange(new Control[] { new Label { Text = "SQL Server:", Location = new Point(12, 15), Width = 100 }, _server, _windows, _sql,
                new Label { Text = "Login name:", Location = new Point(28, 99), Width = 90 }, _login,
                new Label { Text = "Password:", Location = new Point(28, 129), Width = 90 }, _password, register, cancel });
            AcceptButton = register;
            CancelButton = cancel;
        }

        private void register_Click(object sender, EventArgs e)
        {
            string error;
            // Register runs on the UI thread, so the wait cursor stays up through the repository
            // writes, the connection and the whole discovery.
            using (new WaitCursorScope())
            {
                // The server and login names are trimmed but the password is kept exactly as
                // typed; 1 selects a SQL Server login and 0 Windows authentication.
                error = Register(_server.Text.Trim(), _sql.Checked ? 1 : 0, _login.Text.Trim(), _password.Text);
            }
            // On an error the dialog stays open so the user can correct the input; setting
            // DialogResult to OK closes it.
            if (error != null)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Registers the server and its objects; returns null on success, else the reason shown to
        /// the user.
        /// </summary>
        public static string Register(string name, int authenticationType, string login, string password)
        {
            // The input checks come before the licence checks, so a missing name or login is
            // reported first.
            if (name.Length == 0)
                return "Enter the name of the SQL Server instance.";
            if (authenticationType == 1 && login.Length == 0)
                return "Enter the SQL Server login name.";

            var licence = new FENSAREXProductLicense(2200, "1.1");
            if (!licence.IsProductLicensed())
                return LicenseErrorMsgs.LicenseNoValidLicense;
            // The licence must cover the servers already registered plus this one: with 3
            // registered, it must allow 4.
            if (!licence.IsLicenseGoodForServerCount(SDTICache.GetServerCount() + 1))
                return LicenseErrorMsgs.LicenseNoMoreLicenses;
            return AddServer(name, authenticationType, login, password);
        }

        /// <summary>Registers the server and its objects once the licence allows it (Register checks).</summary>
        internal static string AddServer(string name, int authenticationType, string login, string password)
        {
            // The name check ignores case, so "SQL01" is refused when "sql01" is already
            // registered.
            foreach (Server s in SDTICache.GetServers())
                if (string.Compare(s.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return string.Format("{0} is already registered.", name);

            int id;
            // GetNextId returning false means no id could be obtained, and nothing has been
            // written yet.
            if (!CoreGlobals.SdtiIdGenerator.GetNextId(out id))
                return "Unable to contact the repository to obtain a server id.";

            var server = new Server();
            server.Id = id;
            server.ServerId = id;
            server.Name = name;
            server.AuthenticationType = authenticationType;
            // Only a SQL Server login keeps its credentials; a Windows-authenticated server is
            // stored with empty login and password.
            server.LoginName = authenticationType == 1 ? login : "";
            server.Password = authenticationType == 1 ? password : "";
            // The row is written before the server is contacted, and the cache is flushed after
            // each repository write here.
            SqlBatch.SubmitAsBatches(new List<string> { SDTIDal.BuildInsertSDTIStatement(server) }, CoreGlobals.RepositoryConnectionString);
            SDTICache.Flush();

            try
            {
                // Connects with the credentials just stored for the server.
                Server live = SqlEnumerators.GetServer(name);
                // A null result is turned into an exception so it goes through the same cleanup as
                // any other failure below.
                if (live == null)
                    throw new Exception(string.Format("Unable to connect to {0}.", name));
                CentralDal.UpdateRegisteredServer(id, live, CoreGlobals.RepositoryConnectionString);
                SDTICache.Flush();
                AutoDiscover.AutoDiscoverServer(id);
            }
            catch (Exception ex)
            {
                logX.Error("Register " + name, ex);
                // The cleanup removes the row inserted above when the cache can still find it by
                // id; the message returned includes the exception's text.
                Server stored = SDTICache.GetServer(id);
                if (stored != null) SDTICache.DeleteRegisteredServer(stored);
                SDTICache.Flush();
                return string.Format("{0} could not be registered: {1}", name, ex.Message);
            }

            SDTICache.Flush();
            // A rollup is requested only after the server has been registered and discovered.
            RollupManager.Instance.RequestRollup();
            // Null means success, which register_Click turns into DialogResult.OK.
            return null;
        }
    }
}
