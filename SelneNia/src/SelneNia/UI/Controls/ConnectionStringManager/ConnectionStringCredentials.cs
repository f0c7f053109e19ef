/*
 * Maps a SqlConnectionStringBuilder's authentication settings to two radio buttons and
 * username/password boxes. Scatter shows the builder's settings, and Gather writes the chosen mode
 * back. The text boxes are enabled only while SQL Server authentication is chosen.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using SelneNia.UI.Screens.BaseForms;

namespace SelneNia.UI.Controls.ConnectionStringManager
{
    /// <summary>
    /// A SQL Server UI component for choosing Windows NT or SQL Server
    /// authentication and entering the SQL Server username and password.
    /// <para/>
    /// Call <see cref="Scatter"/> to show the provided SqlConnectionStringBuilder data.
    /// Call <see cref="Gather"/> to set the provided SqlConnectionStringBuilder data.
    /// </summary>
    public partial class ConnectionStringCredentials : SelneNiaOffice2007Control
    {
        #region Construct

        public ConnectionStringCredentials()
        {
            InitializeComponent();
        }

        #endregion

        public void Scatter(SqlConnectionStringBuilder sourceBuilder)
        {
            useNtAuth.Checked = sourceBuilder.IntegratedSecurity;
            // Both radios are set explicitly so the view matches the builder whatever state they
            // were in before.
            useSqlAuth.Checked = !useNtAuth.Checked;
            if (useNtAuth.Checked)
                sqlUsername.Text = sqlPassword.Text = string.Empty;
            else
            {
                sqlUsername.Text = sourceBuilder.UserID;
                sqlPassword.Text = sourceBuilder.Password;
            }
        }

        public SqlConnectionStringBuilder Gather(SqlConnectionStringBuilder builder)
        {
            if (useNtAuth.Checked)
                builder.IntegratedSecurity = true;
            else
            {
                builder.IntegratedSecurity = false;
                builder.UserID = sqlUsername.Text;
                builder.Password = sqlPassword.Text;
            }
            return builder;
        }

        private void useSqlAuth_CheckedChanged(object sender, EventArgs e)
        {
            // Both radios raise this handler, so the boxes follow either switch. They start
            // disabled because Windows NT is checked at design time.
            sqlUsername.Enabled = sqlPassword.Enabled = useSqlAuth.Checked;
        }
    }
}
