/*
 * Edits the DataSource of a SqlConnectionStringBuilder through an editable combo box. Scatter
 * copies the builder's server into the box, and Gather writes the box's text back. The first time
 * the list opens, it scans the network for SQL Server instances and fills the list. Pressing
 * Return in the box raises a notification through Evt.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevComponents.DotNetBar.Controls;
using SelneNia.Core;
using SelneNia.UI.Screens.BaseForms;

namespace SelneNia.UI.Controls.ConnectionStringManager
{
    /// <summary>
    /// A SQL Server UI component that has a title, and servername ComboBox.
    /// The ComboBox keeps its text in sync with  <see cref="ServerName"/>.
    /// <para/>
    /// Call <see cref="Scatter"/> to show the provided SqlConnectionStringBuilder data.
    /// Call <see cref="Gather"/> to set the provided SqlConnectionStringBuilder data.
    /// </summary>
    public partial class ConnectionStringServer : SelneNiaOffice2007Control
    {
        #region Fields

        /// <summary>
        /// Set only at the end of the first DropDown handling, so later openings skip the network
        /// scan.
        /// </summary>
        private bool gotServers;

        #endregion

        #region Construct

        public ConnectionStringServer()
        {
            InitializeComponent();
        }

        #endregion

        public SqlConnectionStringBuilder Gather(SqlConnectionStringBuilder builder)
        {
            // Only DataSource is written, and the same builder is returned so calls can be chained
            // with the credentials panel's Gather.
            builder.DataSource  = ServerName;
            return builder;
        }

        public void Scatter(SqlConnectionStringBuilder builder)
        {
            ServerName = builder.DataSource;
        }

        /// <summary>
        /// Gets or sets the components title text.
        /// </summary>
        public string TitleText
        {
            get { return serverTitle.Text; }
            set { serverTitle.Text = value; }
        }

        /// <summary>
        /// Gets or sets the component's empty server watermark text.
        /// </summary>
        public string ServerNamePromptText
        {
            get { return cmbServer.WatermarkText; }
            set { cmbServer.WatermarkText = value; }
        }

        /// <summary>
        /// Gets or sets the selected server name.
        /// </summary>
        public string ServerName
        {
            // Uses the box's text, so a typed name counts as much as a picked one.
            get { return cmbServer.Text; }
            set { cmbServer.Text = value; }
        }

        /// <summary>
        /// Populate the combo box with server names.
        /// </summary>
        private void cmbServer_DropDown(object sender, EventArgs e)
        {
            //      The first time the user opens the list, populate it with all available servers.
            if (gotServers) return;
            lblGettingServers.Visible = true;
            // The scan below blocks the UI thread, so the label is painted now or it would never
            // appear.
            lblGettingServers.Refresh();
            SuspendLayout();

            SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
            // GetDataSources waits on network replies and returns one row per server instance it
            // finds.
            DataTable table1 = instance.GetDataSources();

            cmbServer.BeginUpdate();

            DataRowCollection rows = table1.Rows;
            foreach (DataRow scaleRow in rows)
            {
                String str1;
                String str2 = scaleRow["ServerName"].ToString();
                String str3 = scaleRow["InstanceName"].ToString();
                // A null instance value converts to an empty string, so the empty check covers it.
                // For example, server DB1 with instance SQLEXPRESS gives DB1\SQLEXPRESS, and an
                // empty instance gives just DB1.
                if (str3 == null || str3.Length == 0)
                    str1 = str2;
                else
                    str1 = String.Format("{0}\\{1}", str2, str3);

                // Skips names already in the list, such as a row reported twice. The combo box is
                // sorted, so new names land in order.
                if (!cmbServer.Items.Contains(str1))
                    cmbServer.Items.Add(str1);
            }
            cmbServer.EndUpdate();

            ResumeLayout();
            lblGettingServers.Visible = false;
            gotServers = true;
        }

        private void cmbServer_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is acted on. The host listening on Evt decides what it means.
            if (e.KeyCode == Keys.Return)
                Evt.RepositoryConnectDialogEnterKey_Notify();
        }
    }
}
