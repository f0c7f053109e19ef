/*
 * Lets the user choose the repository server and credentials, pre-filling the editor from the
 * stored connection string, or with Windows authentication when none is stored. Clicking Connect,
 * or the broadcast Enter-key event, gathers the editor values into the shared builder and fixes
 * the database, application name and timeout. It then runs the schema-version check on a
 * background worker while the controls are locked. The completion handler either reports the
 * failure and unlocks the controls, or saves the server, reloads the configuration and closes with
 * OK.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using SelneNia.UI.Controls.ConnectionStringManager;
using SelneNia.UI.Screens.BaseForms;

namespace SelneNia.UI.Screens.ModalDlgs
{
	/// <summary>
	/// Dialog for choosing and testing the repository connection.
	/// </summary>
	public class Connect : SelneNiaOffice2007Form
	{
		/// <summary>
		/// Set once the dispose handler has run, so the finalizer does not run the unsubscription a
		/// second time.
		/// </summary>
		private bool isDisposed;
		private System.ComponentModel.Container components = null;
		protected ButtonX accept;
		private ConnectionStringServerAndCredentials connStringMgr;
		protected ButtonX cancel;
		private SelneNia.UI.Controls.StatusPane testingConn;

		protected override void OnCreateControl()
		{
			// Disposal is hooked here so that the broadcast subscription made in the constructor
			// is removed whenever the form is disposed.
			Disposed += DynamicDispose;
			base.OnCreateControl();
		}



		private void DynamicDispose(Object sender, EventArgs e)
		{
			isDisposed = true;
			// Without this, the broadcast would keep invoking accept_Click on a dialog that has
			// been disposed.
			Core.Evt.RepositoryConnectDialogEnterKey_Broadcast -= Evt_RepositoryNameEntered_Received;
			builder = null;
			Disposed -= DynamicDispose;
			GC.SuppressFinalize(this);
		}



		/// <summary>
		/// Finalise (destructor)
		/// </summary>
		~Connect()  
		{ 
			if(!isDisposed)
			{
				DynamicDispose(this, null);
			}
		}


		/// <summary>
		/// Pressing Enter takes the same path as clicking Connect; the null event args are never
		/// read by accept_Click.
		/// </summary>
		void Evt_RepositoryNameEntered_Received()
		{
			accept_Click(this, null);
		}


		/// <summary>
		/// Shared by the constructor, Gather and the completion handler; it holds the last gathered
		/// connection, and its DataSource is what gets saved.
		/// </summary>
		SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
		private readonly BackgroundWorker workerThread = new BackgroundWorker();


		public Connect()
		{
			#region PERSISTENT SUBSCRIPTIONS
			Core.Evt.RepositoryConnectDialogEnterKey_Broadcast += Evt_RepositoryNameEntered_Received;
			#endregion


			InitializeComponent();


			// load the existing repository connection string, if it exists
			string repositoryConnectionString = SelneNiaCore.CoreGlobals.RepositoryConnectionString;

			// An empty or whitespace-only stored string selects integrated security; otherwise
			// every stored setting, including credentials, is loaded back into the editor.
			if(repositoryConnectionString.Trim().Length == 0)
			{ // first run, default to Windows authentication
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.ConnectionString = repositoryConnectionString;
			}

			connStringMgr.Scatter(builder);
		}



		private void Gather()
		{
			// harvest the user options into the builder
			builder = connStringMgr.Gather(builder);

			// These three values are overwritten on every gather, so the user can only choose the
			// server and the credentials.
			builder.InitialCatalog = "SelneNiaRepository";
			builder.ApplicationName = SelneNiaCore.CoreGlobals.SqlApplicationName;
			// SqlConnectionStringBuilder.ConnectTimeout is in seconds.
			builder.ConnectTimeout = 30;
		}



		/// <summary>
		///  Attempts a test of the connection to verify the connection string/credentials
		/// provided by the user are valid, and if so, save the changes.
		/// </summary>
		protected void accept_Click(object sender, EventArgs e)
		{
			Gather();

			// With a blank server name the click does nothing, and the controls stay enabled.
			if(builder.DataSource.Trim().Length == 0)
				return;


			// prepare async thread to handle testing the connection
			workerThread.DoWork -= workerThread_DoWork;
			// Removing before adding leaves exactly one subscription of each handler, so a retry
			// after a failure does not run the completion handler twice.
			workerThread.RunWorkerCompleted -= workerThread_DoneWork;
			workerThread.DoWork += workerThread_DoWork;
			workerThread.RunWorkerCompleted += workerThread_DoneWork;
			// The dialog stays locked while the test runs, because a second RunWorkerAsync on a
			// busy worker throws InvalidOperationException.
			cancel.Enabled = accept.Enabled = connStringMgr.Enabled = false;
			testingConn.Visible = true;

			// execute connection test
			workerThread.RunWorkerAsync(builder.DataSource);
		}



		private static void workerThread_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs off the UI thread, so it gets only the server name and touches no controls; its
			// boolean result is passed to workerThread_DoneWork.
			e.Result = SelneNiaCore.Sql.Validation.CheckSchemaVersion(e.Argument.ToString());
		}



		private void workerThread_DoneWork(object sender, RunWorkerCompletedEventArgs e)
		{
			bool connectionIsValid = (bool)e.Result;
			testingConn.Visible = false;

			if(!connectionIsValid)
			{ // failure!
				// A non-empty LastError gives the specific reason; otherwise a generic list of
				// likely causes is shown.
				if(SelneNiaCore.Sql.Validation.LastError != string.Empty)
				{
					MessageBox.Show(string.Format("{0} could not be contacted.  The reason given is: \r\n\r\n{1}", SelneNiaCore.Sql.Conn.GetServerName(builder.ConnectionString), SelneNiaCore.Sql.Validation.LastError), "Repository Connection Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show(string.Format("{0} could not be contacted.  This is likely because the Repository database is configured incorrectly, permissions are lacking, or the schema revision of the repository does not match the client.", SelneNiaCore.Sql.Conn.GetServerName(builder.ConnectionString)), "Repository Connection Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);					
				}

				cancel.Enabled = accept.Enabled = connStringMgr.Enabled = true;
				return;
			}


			// try to write it out
			try
			{
				// Only the server name is persisted; this write and the configuration reload share
				// one catch, so either failure keeps the dialog open with the controls unlocked.
				Core.Cfg.Set(Core.Cfg.Key.RepositoryInstance, builder.DataSource);

				SelneNiaCore.CoreGlobals.RepositoryInstance = builder.DataSource;
				SelneNiaCore.CoreGlobals.Configuration = SelneNiaCore.DAL.GeneralDal.SelectConfiguration(SelneNiaCore.CoreGlobals.RepositoryConnectionString);
			}
			catch
			{
				MessageBox.Show("The connection could not be saved.\r\n\r\nThis is not due to a failure to connect to the database.  It is most likely caused by insufficient permissions to read and write the application's config file.\r\n\r\nCheck to make sure selnenia.exe.config is not read-only.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				cancel.Enabled = accept.Enabled = connStringMgr.Enabled = true;
				return;
			}

			// ... otherwise move on
			DialogResult = DialogResult.OK;
			// Reached only after a passed check and a successful save; OK tells the caller that
			// the repository changed.
			Close();
		}




		/// <summary>
		///  User is bailing out of dialog...
		/// </summary>
		protected void cancel_Click(object sender, EventArgs e)
		{	// return to caller
			DialogResult = DialogResult.Cancel;
			Close();
		}


		private void Connect_HelpRequested( object sender, HelpEventArgs hlpevent)
		{
			HelpTopics.ShowHelpTopic("Connect to Repository.htm");
		}


		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
			GC.SuppressFinalize(this);
		}
		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			accept = new ButtonX();
			connStringMgr = new ConnectionStringServerAndCredentials();
			cancel = new ButtonX();
			testingConn = new SelneNia.UI.Controls.StatusPane();
			var pictureBox11 = new System.Windows.Forms.PictureBox();
			var label11 = new System.Windows.Forms.Label();
			((ISupportInitialize)(pictureBox11)).BeginInit();
			SuspendLayout();
			// 
			// pictureBox1
			// 
			pictureBox11.BackColor = System.Drawing.Color.Transparent;
			pictureBox11.BackgroundImage = global::SelneNia.Gfx_Shell._48_Connection;
			pictureBox11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			pictureBox11.Location = new System.Drawing.Point(12, 7);
			pictureBox11.Name = "icon";
			pictureBox11.Size = new System.Drawing.Size(48, 45);
			pictureBox11.TabIndex = 4;
			pictureBox11.TabStop = false;
			// 
			// label1
			// 
			label11.BackColor = System.Drawing.Color.Transparent;
			label11.CausesValidation = false;
			label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			label11.Location = new System.Drawing.Point(66, 21);
			label11.Name = "label1";
			label11.Size = new System.Drawing.Size(365, 34);
			label11.TabIndex = 0;
			label11.Text = "Connect to Repository";
			// 
			// accept
			// 
			accept.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			accept.AntiAlias = true;
			accept.CausesValidation = false;
			accept.Location = new System.Drawing.Point(331, 248);
			accept.Name = "accept";
			accept.Size = new System.Drawing.Size(76, 23);
			accept.TabIndex = 2;
			accept.Text = "Connect";
			accept.Click += accept_Click;
			// 
			// ServerName
			// 
			connStringMgr.BackColor = System.Drawing.Color.White;
			connStringMgr.CausesValidation = false;
			connStringMgr.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			connStringMgr.Location = new System.Drawing.Point(35, 101);
			connStringMgr.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			connStringMgr.Name = "connStringMgr";
			connStringMgr.ServerName = "";
			connStringMgr.ServerNamePromptText = "Enter the name of the SQL Server hosting the SQL defrag manger Repository.";
			connStringMgr.Size = new System.Drawing.Size(430, 104);
			connStringMgr.TabIndex = 1;
			connStringMgr.TitleText = "Repository SQL Server";
			// 
			// cancel
			// 
			cancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			cancel.AntiAlias = true;
			cancel.CausesValidation = false;
			cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			cancel.Location = new System.Drawing.Point(413, 248);
			cancel.Name = "cancel";
			cancel.Size = new System.Drawing.Size(76, 23);
			cancel.TabIndex = 3;
			cancel.Text = "Cancel";
			cancel.Click += cancel_Click;
			// 
			// testingConn
			// 
			testingConn.CausesValidation = false;
			testingConn.Location = new System.Drawing.Point(131, 127);
			testingConn.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			testingConn.Name = "testingConn";
			testingConn.Size = new System.Drawing.Size(244, 62);
			testingConn.StatusText = "Testing Connection...";
			testingConn.TabIndex = 5;
			testingConn.Visible = false;
			// 
			// Connect
			// 
			AcceptButton = accept;
			AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			BackColor = System.Drawing.Color.White;
			BackgroundImage = global::SelneNia.Gfx_Headers.header_BackgroundImage11;
			BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			CancelButton = cancel;
			CausesValidation = false;
			ClientSize = new System.Drawing.Size(501, 284);
			ControlBox = false;
			Controls.Add(testingConn);
			Controls.Add(label11);
			Controls.Add(connStringMgr);
			Controls.Add(pictureBox11);
			Controls.Add(cancel);
			Controls.Add(accept);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximumSize = new System.Drawing.Size(507, 316);
			MinimumSize = new System.Drawing.Size(507, 316);
			Name = "Connect";
			ShowIcon = false;
			ShowInTaskbar = false;
			Text = "Connect to Repository";
			HelpRequested += Connect_HelpRequested;
			((ISupportInitialize)(pictureBox11)).EndInit();
			ResumeLayout(false);

		}
		#endregion
	}
}
