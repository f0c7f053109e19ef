/*
 * The server box and the credentials panel in one control; Scatter and Gather pass the builder through both.
 * The credentials panel stays hidden: the repository is always reached with Windows authentication (the core
 * builds its connection string with Integrated Security and Connect saves only the server name).
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using SelneNia.UI.Screens.BaseForms;

namespace SelneNia.UI.Controls.ConnectionStringManager
{
    public class ConnectionStringServerAndCredentials : SelneNiaOffice2007Control
    {
        private readonly ConnectionStringServer server = new ConnectionStringServer();
        private readonly ConnectionStringCredentials credentials = new ConnectionStringCredentials();

        public ConnectionStringServerAndCredentials()
        {
            server.Dock = DockStyle.Fill;
            credentials.Dock = DockStyle.Bottom;
            credentials.Visible = false;
            Controls.Add(server);
            Controls.Add(credentials);
        }

        public void Scatter(SqlConnectionStringBuilder builder)
        {
            server.Scatter(builder);
            credentials.Scatter(builder);
        }

        public SqlConnectionStringBuilder Gather(SqlConnectionStringBuilder builder)
        {
            return credentials.Gather(server.Gather(builder));
        }

        public string ServerName
        {
            get { return server.ServerName; }
            set { server.ServerName = value; }
        }

        public string ServerNamePromptText
        {
            get { return server.ServerNamePromptText; }
            set { server.ServerNamePromptText = value; }
        }

        public string TitleText
        {
            get { return server.TitleText; }
            set { server.TitleText = value; }
        }
    }
}
