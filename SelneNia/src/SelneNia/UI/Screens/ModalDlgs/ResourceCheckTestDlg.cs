/*
 * Verifies that every enabled resource check of a policy can be run on each of the policy's target
 * servers, showing one grid row per server and check. The constructor builds the rows and starts a
 * BackgroundWorker. DoWork walks the servers in order, and TestServer runs each matching row's
 * script through PerformTest on one shared connection per server. When a check needs OLE
 * automation and the diagnostic script reports it unsupported, the worker blocks on an event while
 * the UI thread asks whether to enable it. Rows are updated on the worker thread, and the grid is
 * laid out again on each progress report and at completion, when a summary message is shown.
 */
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNia.UI.Screens.BaseForms;
using SelneNia.UI.Utility;
using SelneNiaCore;
using SelneNiaCore.DAL;
using SelneNiaCore.ResourceCheck;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace SelneNia.UI.Screens.ModalDlgs
{
  public partial class ResourceCheckTestDlg : SelneNiaOffice2007Form
  {
    /// <summary>
    /// Codes compared against the integer in the first column of the diagnostic script's result.
    /// PerformTest also handles -1, which GetOleDiagResult returns when there is no script or no
    /// row, and treats any other value as its own case.
    /// </summary>
    private enum OleDiagResult : int
    {
      Success = 1,
      LightWeightPooling = 100,
      OACreateNotFound = 101,
      OAMethodNotFound = 102,
      OAGetErrorInfoNotFoundScripting = 103,
      ScriptingError = 104,
      OAGetErrorInfoNotFoundWmiService = 105,
      WmiServiceError = 106,
      AutomationNotSupported = 107,
    }

    #region Fields
    /// <summary>
    /// One row per enabled check per target server, bound to the grid and filled in by the worker
    /// thread; also read at completion to tell whether anything was tested.
    /// </summary>
    private List<ResourceCheckTest> _list;
    private IEnumerable<string> _serverNames;
    /// <summary>
    /// Set on the worker thread whenever a row ends in Failure, and read on the UI thread in
    /// RunWorkerCompleted to choose a warning over an info message.
    /// </summary>
    private bool _testFailed;
    /// <summary>
    /// True when at least one check was enabled, so an empty row list at completion must mean the
    /// policy has no target servers.
    /// </summary>
    private bool _enabledResourceCheck;
    /// <summary>
    /// True once any enabled check needs automation; then every server is probed with the
    /// diagnostic script before its checks run.
    /// </summary>
    private bool _automationRequired;
    /// <summary>
    /// Auto-reset handshake: the worker waits on it after handing the prompt to the UI thread, and
    /// PromptForAutomation sets it in its finally block.
    /// </summary>
    private System.Threading.EventWaitHandle _eventWait;
    /// <summary>
    /// Loaded once and shared by all instances; the order in which they are added to the image
    /// collection fixes their glyph indexes.
    /// </summary>
    private static readonly Image _imgSuccess = SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_check2");
    private static readonly Image _imgFailure = SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_error");
    private static readonly Image _imgInProgress = SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_refresh");
    private static readonly Image _imgPending = SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_clock");
    #endregion

    #region Constructors

    public ResourceCheckTestDlg(List<ResourceCheck> list, Policy policy)
    {
      _serverNames = policy.GetTargetServerNames();
      _enabledResourceCheck = false;
      _automationRequired = false;
      InitializeComponent();

      // Each item's third argument is an index into imgCol in the order added: Success 0, Failure
      // 1, InProgress 2 and Pending 3. Reordering the AddImage calls would give the Step values
      // the wrong glyphs. Empty text makes the Step column show only the icon.
      DevExpress.Utils.ImageCollection imgCol = new DevExpress.Utils.ImageCollection();
      imgCol.AddImage(_imgSuccess);
      imgCol.AddImage(_imgFailure);
      imgCol.AddImage(_imgInProgress);
      imgCol.AddImage(_imgPending);
      comboStep.SmallImages = imgCol;
      comboStep.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", ResourceTestStep.Success, 0));
      comboStep.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", ResourceTestStep.Failure, 1));
      comboStep.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", ResourceTestStep.InProgress, 2));
      comboStep.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", ResourceTestStep.Pending, 3));
      comboStep.GlyphAlignment = DevExpress.Utils.HorzAlignment.Center;

      statusInProgress.Visible = true;
      btnOK.Enabled = false;
      btnCancel.Enabled = true;

      _list = new List<ResourceCheckTest>();
      // Example: two enabled checks and three target servers give six rows, created check by
      // check; the grid sorts them by server.
      foreach (ResourceCheck check in list)
      {
        if (check.IsEnabled)
        {
          foreach (string serverName in _serverNames)
          {
            _list.Add(new ResourceCheckTest(serverName, check));
          }
          _enabledResourceCheck = true;
          // The guard keeps the flag true once it is set, so a later check that needs no
          // automation cannot clear it.
          if (!_automationRequired)
          {
            _automationRequired = ResourceCheckMap.IsAutomationRequired((ResourceCheckId)check.ID);
          }
        }
      }
      gridChecks.BeginUpdate();
      gridChecks.DataSource = _list;
      gridChecks.EndUpdate();

      _testFailed = false;
      // Created before the worker starts because VerifyAutomationIsEnabled may use it on the first
      // server.
      _eventWait = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
      workerThread.RunWorkerAsync(_list);
    }
    #endregion

    #region Events
    /// <summary>
    /// Empty; the button's DialogResult of OK closes the dialog.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {}

    /// <summary>
    /// Holds the form open until the worker stops. Cancellation is requested once, and
    /// Application.DoEvents keeps pumping messages for two reasons: a prompt marshaled by
    /// PromptForAutomation can run and release the waiting worker, and the worker's completion
    /// callback, which clears IsBusy, can run.
    /// </summary>
    private void ResourceCheckTestDlg_FormClosing(object sender, FormClosingEventArgs e)
    {
      while (workerThread.IsBusy)
      {
        if (!workerThread.CancellationPending)
        {
          statusInProgress.StatusText = "Cancel In Progress... Please Wait.";
          workerThread.CancelAsync();
        }
        btnCancel.Enabled = false;
        Application.DoEvents();
      }
    }

    /// <summary>
    /// Servers are tested in the order of _serverNames, and cancellation is checked between
    /// servers; TestServer also checks it between rows. Setting e.Cancel marks the result
    /// Cancelled, which RunWorkerCompleted uses to skip its summary.
    /// </summary>
    private void workerThread_DoWork(object sender, DoWorkEventArgs e)
    {
      if (e.Argument is List<ResourceCheckTest>)
      {
        List<ResourceCheckTest> list = (List<ResourceCheckTest>)e.Argument;
        foreach (string server in _serverNames)
        {
          if (workerThread.CancellationPending)
            break;

          TestServer(server, list);
        }
      }
      if (workerThread.CancellationPending)
      {
        e.Cancel = true;
      }
    }

    private delegate void PromptForAutomationDelegate(Server server);
    /// <summary>
    /// Runs on the worker thread with its own connection, separate from the one TestServer uses for
    /// the checks. Only a diagnostic result of AutomationNotSupported leads to a prompt, and only
    /// if a cached server matches the name case-insensitively; the first match is used.
    /// </summary>
    private void VerifyAutomationIsEnabled(string serverName)
    {
      using (System.Data.SqlClient.SqlConnection conn = SQLHelpers.GetConnection(serverName, null))
      {
        string msg = string.Empty;
        if ((int)OleDiagResult.AutomationNotSupported == GetOleDiagResult(conn, ref msg))
        {
          // Closed before the prompt so the connection is not held while the user decides.
          conn.Close();
          // look for any server matching the server name
          IList<Server> list = SDTICache.GetServers();
          foreach (Server server in list)
          {
            if (0 == string.Compare(serverName, server.Name, true))
            {
              // Reset clears any leftover signal, so WaitOne blocks until the prompt marshaled to
              // the UI thread has finished.
              _eventWait.Reset();
              PromptForAutomation(server);
              _eventWait.WaitOne();
              break;  // done.
            }
          }
        }
      }
    }

    /// <summary>
    /// When called from the worker, it reposts itself to the UI thread with BeginInvoke and returns
    /// at once. The UI-thread call then sets _eventWait in finally on every path, including
    /// versions that get no prompt and exceptions, so the waiting worker is released.
    /// </summary>
    private void PromptForAutomation(Server server)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new PromptForAutomationDelegate(PromptForAutomation), new object[] { server });
        return;
      }

      try
      {
        // Only SQL2005 leads to a prompt; any other version, or a null
        // server, just releases the worker.
        if (null != server
          && (server.ServerVersion == ServerVersionType.SQL2005))
        {
          if (DialogResult.Yes == MessageDialog.Show(
            string.Format("OLE Automation procedures must be available to collect operating system statistics for {0}!\n\nThis is required for certain Resource Checks selected within the Policy.\n\n<FONT COLOR=RED>Would you like to enable <b>Ole Automation Procedures</b> for server {0}?</FONT>", server.Name),
            "Enable Ole Automation Procedures?",
            MessageBoxType.Error,
            MessageBoxButtons.YesNo))
          {
            ExecuteSqlScriptDlg dlg = new ExecuteSqlScriptDlg(server, Sql.GetEnableOleAutomationScript());
            dlg.ShowDialog();
          }
        }
      }
      catch (Exception exc)
      {
        ExceptionLogger.Log("ResourceCheckTestDlg.PromptForAutomation ", exc);
      }
      finally
      { _eventWait.Set(); }
    }

    /// <summary>
    /// All rows for this server share one connection. Rows are matched by exact, case-sensitive
    /// string equality with the name from _serverNames. A failure in one row's test is recorded on
    /// that row, and the loop moves on to the next row.
    /// </summary>
    private void TestServer(string server, List<ResourceCheckTest> list)
    {
      try
      {
        if (_automationRequired)
        {
          VerifyAutomationIsEnabled(server);
        }
        using (System.Data.SqlClient.SqlConnection conn = SQLHelpers.GetConnection(server, null))
        {
          foreach (ResourceCheckTest test in list)
          {
            if (workerThread.CancellationPending)
              break;

            if (server == test.Server)
            {
              test.Status = "in progress...";
              test.Step = ResourceTestStep.InProgress;
              try
              {
                PerformTest(test, conn);
                if (ResourceTestStep.Failure == test.Step)
                {
                  _testFailed = true;
                }
              }
              catch (Exception exc)
              {
                ExceptionLogger.Log("ResourceCheckTestDlg.TestServer.PerformTest()", exc);
                test.Status = exc.Message;
                test.Step = ResourceTestStep.Failure;
                _testFailed = true;
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        // Reached when verifying automation, or getting or disposing the connection, throws. Only
        // rows of this server that are still Pending or InProgress are failed with the exception
        // message, so finished rows keep their results. Example: an unreachable server leaves all
        // its rows as Failure with the connection error.
        ExceptionLogger.Log("ResourceCheckTestDlg.TestServer()", exc);

        try
        {
          // sometimes we get exception while trying to close the database...if the user is trying to close the form.
          // the user doesn't need to see that and it shouldn't prompt for errors.

          foreach (ResourceCheckTest test in list)
          {
            if (workerThread.CancellationPending)
              break;

            if (server == test.Server) // if the server is in the list, fail all the tests
            {  // set status to failure
              if (ResourceTestStep.InProgress == test.Step || ResourceTestStep.Pending == test.Step)
              {
                test.Status = exc.Message;
                test.Step = ResourceTestStep.Failure;
                _testFailed = true;
              }
            }
          }
        }
        catch (Exception exc2)
        {
          ExceptionLogger.Log("ResourceCheckTestDlg.TestServer()Catch ", exc2);
        }
      }
    }

    private void PerformTest(ResourceCheckTest test, System.Data.SqlClient.SqlConnection conn)
    {
      // The script is chosen by check ID; an empty script fails the row without touching the
      // database.
      string script = ResourceCheckMap.GetScript((ResourceCheckId)test.ID);
      // Progress is reported before and after the check only to make the UI thread lay out the
      // grid again; the handler does not read the value passed.
      workerThread.ReportProgress(test.ID);
      if (string.IsNullOrEmpty(script))
      {
        test.Status = "Error!\n\nResource Check script not found!";
        test.Step = ResourceTestStep.Failure;
        return;
      }

      using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(script, conn))
      {
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;  // the check can take a while to run, allow enough time
        // Only the first column of the first row is used. A null result fails the row with Value
        // set, leaving Status as it was unless the automation diagnosis below rewrites it. A SQL
        // NULL comes back as DBNull rather than null, so it counts as success with an empty Value.
        object ret = cmd.ExecuteScalar();
        if (null != ret)
        {
          test.Status = "complete";
          test.Step = ResourceTestStep.Success;
          test.Value = ret.ToString();
          if (ResourceCheckMap.IsNumeric((ResourceCheckId)test.ID))
          {
            try
            {
              // Example: -5 becomes "0"; a non-numeric value throws, is logged and is kept as it
              // is.
              if (Convert.ToInt64(test.Value) < 0)
              {
                test.Value = "0";
              }
            }
            catch (Exception exc)
            {
              ExceptionLogger.Log("ResourceCheckTestDlg.PerformTest ResourceCheckMap.IsNumeric ", exc);
            }
            // Any string result of a numeric check is marked a failure whatever its text, while
            // Status stays "complete" unless it is rewritten below.
            if (ret is System.String) // system load average error comes back as a message
            {
              test.Value = "Error!\n\n" + ret.ToString();
              test.Step = ResourceTestStep.Failure;
            }
          }
        }
        else
        {
          test.Value = "Error!\n\nNo value returned!";
          test.Step = ResourceTestStep.Failure;
        }
      }

      // For failed checks that need automation, the diagnostic script runs on the same connection
      // to explain the failure in Status.
      if (ResourceTestStep.Failure == test.Step
        && ResourceCheckMap.IsAutomationRequired((ResourceCheckId)test.ID))
      {
        string msg = string.Empty;
        int result = GetOleDiagResult(conn, ref msg);
        switch (result)
        {
          case -1:
            test.Status = "No Diagnostic Script Found!";
            break;
          case (int)OleDiagResult.Success:
            test.Status = "Success ";
            break;
          case (int)OleDiagResult.LightWeightPooling:
            test.Status = Properties.Resources.LightWeightPooling;
            break;
          case (int)OleDiagResult.OACreateNotFound:
            test.Status = Properties.Resources.OACreateNotFound;
            break;
          case (int)OleDiagResult.OAMethodNotFound:
            test.Status = Properties.Resources.OAMethodNotFound;
            break;
          case (int)OleDiagResult.OAGetErrorInfoNotFoundScripting:
            test.Status = Properties.Resources.OAGetErrorInfoNotFoundScripting;
            break;
          case (int)OleDiagResult.ScriptingError:
            test.Status = Properties.Resources.ScriptingError;
            break;
          case (int)OleDiagResult.OAGetErrorInfoNotFoundWmiService:
            test.Status = Properties.Resources.OAGetErrorInfoNotFoundWmiService;
            break;
          case (int)OleDiagResult.WmiServiceError:
            test.Status = Properties.Resources.WmiServiceError;
            break;
          case (int)OleDiagResult.AutomationNotSupported:
            test.Status = Properties.Resources.AutomationNotSupported;
            break;
          default:
            // An unknown code that comes with a message leaves Status with its earlier text, and
            // the message is appended below.
            if (string.IsNullOrEmpty(msg))
            {
              test.Status = "No Diagnostic Information returned! " + result.ToString() + " ";
            }
            break;
        }
        // Appends the diagnostic message to every status except Success. Example: code 101 with
        // message M gives the OACreateNotFound text followed by M.
        if ((int)OleDiagResult.Success != result)
        {
          test.Status = test.Status + msg.ToString();
        }
      }
      workerThread.ReportProgress(test.ID);
    }

    /// <summary>
    /// Returns -1 and leaves msg unchanged when there is no diagnostic script or it returns no row;
    /// otherwise the first column is the code and the second the message. The reader is disposed
    /// before returning, so the shared connection is free for the next command.
    /// </summary>
    private int GetOleDiagResult(System.Data.SqlClient.SqlConnection conn, ref string msg)
    {
      int retVal = -1;
      string script = Sql.GetOleDiagScript();
      if (!string.IsNullOrEmpty(script))
      {
        using (System.Data.SqlClient.SqlCommand msgCmd = new System.Data.SqlClient.SqlCommand(script, conn))
        {
          msgCmd.CommandType = System.Data.CommandType.Text;
          msgCmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
          using (System.Data.SqlClient.SqlDataReader row = msgCmd.ExecuteReader())
          {
            if (row.Read())
            {
              int col = 0;
              retVal = SQLHelpers.GetInt32(row, col++);
              msg = SQLHelpers.GetString(row, col++);
            }
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Runs on the UI thread. Because the rows change on the worker thread, LayoutChanged redraws
    /// them and recomputes row heights for multi-line Value and Status text.
    /// </summary>
    private void workerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      gridChecksView.OptionsView.RowAutoHeight = true;
      gridChecksView.LayoutChanged();
    }

    /// <summary>
    /// On cancellation only the grid is refreshed. Otherwise an empty row list closes the dialog
    /// with a reason, and any other result enables OK, disables Cancel and shows a summary.
    /// </summary>
    private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      statusInProgress.Visible = false;
      gridChecks.BeginUpdate();
      gridChecks.EndUpdate();
      gridChecksView.OptionsView.RowAutoHeight = true;
      gridChecksView.LayoutChanged();
      if (!e.Cancelled)
      {
        // _enabledResourceCheck picks the reason: true means checks were enabled but no servers
        // were targeted.
        if (0 >= _list.Count)
        {
          MessageDialog.Show(null, "The verify could not be performed for this policy because "
            + (_enabledResourceCheck ? "no targets are selected." : "no resource checks are selected.")
            , "No verifications to perform"
            , MessageBoxType.Error);
          Close();
          return;
        }

        string errorMsg = _testFailed ? "\n\n<FONT COLOR=RED><B>Verification failed for one or more Resource Checks!\n\nPlease review the grid to determine which failed.</B></FONT>" : "";
        btnOK.Enabled = true;
        btnCancel.Enabled = false;
        MessageDialog.Show(this,
          "The selected Resource Checks have been verified." + errorMsg,
          "Verify Complete",
          _testFailed ? MessageBoxType.Warning : MessageBoxType.Information);
        Text = "Resource Check Verify Complete";
      }
    }
    #endregion

    private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      HelpTopics.ShowHelpTopic("Verify resource checks.htm");
    }
  }

  /// <summary>
  /// One grid row: a check tested on a server. ID, Name and Server are fixed at construction and
  /// bound by field name; Step, Value and Status are written by the worker thread and start as
  /// Pending with "test pending...".
  /// </summary>
  public class ResourceCheckTest
  {
    #region Fields
    private string _name;
    private int _id;
    private ResourceTestStep _step;
    private string _value;
    private string _status;
    private string _server;
    #endregion

    #region Constructors
    public ResourceCheckTest(string server, ResourceCheck check)
    {
      _id = check.ID;
      _server = server;
      _name = check.Name;
      _status = "test pending...";
      _step = ResourceTestStep.Pending;
    }
    #endregion

    public int ID { get { return _id; } }
    public string Name { get { return _name; } }
    public ResourceTestStep Step { get { return _step; } set { _step = value; } }
    public string Server { get { return _server; } }
    public string Value { get { return _value; } set { _value = value; } }
    public string Status { get { return _status; } set { _status = value; } }
  }
}
