/*
 * Handles the main window's ribbon commands and passes them to whichever MDI child is active:
 * recent-activity type, result and action filters; policy create, edit, delete, enable, disable
 * and refresh; report filters; alert-history type and date filters; and to-do auto-fix. Each
 * handler checks the active child's type first and does nothing when a different view is in front.
 * The type filter list is rebuilt from the repository and reselects the last chosen entry by its
 * text, which cbType_Click keeps in _selectedTypeFilter. A start-service balloon is created on
 * demand, held in one shared field, and discarded whenever the window is activated or the start
 * link is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceProcess;

using DevComponents.DotNetBar;

using BBS.TracerX;
using SelneNia.UI.Icons;
using SelneNia.UI.Notifications.Balloon;
using SelneNia.UI.Screens.ModalDlgs;
using SelneNiaCore;
using SelneNiaCore.Configurations;
using SelneNiaCore.DAL;
using SelneNia.UI.States;
using SelneNia.UI.Screens.BaseForms;
using SelneNia.UI.Screens.MDIChildren;
using SelneNia.UI.Controls;
using ExtensionMethods;

namespace SelneNia.UI.Screens
{
	public partial class Shell : SelneNiaOffice2007RibbonForm
	{
		private readonly Logger logX = Logger.GetLogger("SelneNia.UI.Screens.Shell");
		private readonly Dictionary<Type, SelneNiaOffice2007MdiForm> children = new Dictionary<Type, SelneNiaOffice2007MdiForm>();
		private string _selectedTypeFilter = "";
		private bool toolsBuilt;
		private StartManagementService startServiceBalloon;

		public Shell()
		{
			InitializeComponent();
		}

		private void Shell_Load(object sender, EventArgs e)
		{
			Text = "SelneNia - " + CoreGlobals.RepositoryInstance;
			LoadResultFilterList();
			LoadActionFilterList();
			comboAlertHistoryType.SelectedIndex = 0;
			CheckServiceStatus();
		}

		private void Shell_Shown(object sender, EventArgs e)
		{
			ShowScreen(tabFragExplorer);
		}

		private void Shell_FormClosing(object sender, FormClosingEventArgs e)
		{
			Core.Evt.ApplicationExiting = true;
			Core.Evt.BackThreadQuit_Notify();
		}

		private void tab_Click(object sender, EventArgs e)
		{
			ShowScreen((RibbonTabItem)sender);
		}

		/// <summary>
		/// Opens the tab's screen the first time (InitializeForRepository) and refreshes it on later visits.
		/// </summary>
		private void ShowScreen(RibbonTabItem tab)
		{
			Type type = (Type)tab.Tag;
			SelneNiaOffice2007MdiForm child;
			ribbon.SelectedRibbonTabItem = tab;
			if (children.TryGetValue(type, out child) && !child.IsDisposed)
			{
				child.Activate();
				child.RefreshView();
			}
			else
			{
				// A screen that fails to open (for example on a repository error) is reported; the window stays.
				try
				{
					using (new WaitCursorScope())
					{
						child = (SelneNiaOffice2007MdiForm)Activator.CreateInstance(type);
						children[type] = child;
						child.MdiParent = this;
						child.WindowState = FormWindowState.Maximized;
						// Shown first, so the screen has its size when it lays out its data.
						child.Show();
						child.InitializeForRepository();
					}
				}
				catch (Exception ex)
				{
					Exception inner = ex.InnerException ?? ex;
					logX.Error(string.Format("Opening {0} failed: {1}\n{2}", type.Name, inner.Message, inner.StackTrace));
					MessageBox.Show(this, string.Format("The {0} screen could not be opened: {1}", tab.Text, inner.Message), "SelneNia", MessageBoxButtons.OK, MessageBoxIcon.Error);
					if (child != null) child.Dispose();
					children.Remove(type);
					return;
				}
			}
			if (child is MDIRecentActivity)
				LoadTypeFilterList();
		}

		/// <summary>True when the fragmentation explorer is the screen in front.</summary>
		public bool IsFragExplorerActiveView()
		{
			return ActiveMdiChild is MDIFragmentationExplorer;
		}

		private void ShowTabHelp()
		{
			RibbonTabItem tab = ribbon.SelectedRibbonTabItem;
			if (tab == tabPolicies)
				HelpTopics.ShowHelpTopic("Create a Policy.htm");
			else if (tab == tabAlertHistory)
				HelpTopics.ShowHelpTopic("Configure Email Settings.htm");
			else if (tab == tabFragExplorer)
				HelpTopics.ShowHelpTopic("Analyze Fragmentation.htm");
			else
				HelpTopics.ShowHelpTopic("Optimize Performance.htm");
		}

		/// <summary>Fills the help drop-down with the help topics and the repository connection.</summary>
		private void BuildToolsMenu()
		{
			helpDropDown.SubItems.Clear();
			helpDropDown.SubItems.AddRange(new BaseItem[] { buttonHelpAnalyze, buttonHelpOptimize, buttonHelpSchedule, buttonHelpNotify });
			ButtonItem connectHelp = new ButtonItem("buttonHelpConnect", "Connect to Repository");
			connectHelp.BeginGroup = true;
			connectHelp.Click += delegate { HelpTopics.ShowHelpTopic("Connect to Repository.htm"); };
			helpDropDown.SubItems.Add(connectHelp);
		}

		/// <summary>
		/// Shows the management service's state on its button; where it cannot be read (no service control manager,
		/// as under Mono, or no repository) the state is Unknown and the reason is logged.
		/// </summary>
		private void CheckServiceStatus()
		{
			string status;
			try
			{
				status = Core.Remoting.Status().ToString();
			}
			catch (Exception ex)
			{
				status = "Unknown";
				logX.Warn(string.Format("Service status unavailable: {0}: {1}", ex.GetType().Name, ex.Message));
			}
			btnServiceStatus.Text = "Service: " + status;
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			using (Connect dlg = new Connect())
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
			}
			Text = "SelneNia - " + CoreGlobals.RepositoryInstance;
			foreach (SelneNiaOffice2007MdiForm child in children.Values)
				if (!child.IsDisposed) child.InitializeForRepository();
			if (ActiveMdiChild is MDIRecentActivity)
				LoadTypeFilterList();
			CheckServiceStatus();
		}

		private void cbResult_Click(object sender, EventArgs e)
		{
			// The screen maps the list index (0 All, 1 Success, 2 Failure) to its filter.
			if (ActiveMdiChild is MDIRecentActivity)
				((MDIRecentActivity)ActiveMdiChild).ResultFilterChanged(cbResult.ComboBoxEx.SelectedIndex);
		}

		private void cbAction_Click(object sender, EventArgs e)
		{
			if (ActiveMdiChild is MDIRecentActivity)
				((MDIRecentActivity)ActiveMdiChild).ActionFilterChanged(cbAction.ComboBoxEx.SelectedIndex);
		}

		private void ExportActive(ExportFormat format)
		{
			IExport target = ActiveMdiChild as IExport;
			if (target != null) target.Export(format);
		}

		private void PrintActive()
		{
			IPrint target = ActiveMdiChild as IPrint;
			if (target != null) target.Print();
		}

		private void btnClearAll_Click(object sender, EventArgs e)
		{
			IClearAll target = ActiveMdiChild as IClearAll;
			if (target != null) target.ClearAll();
		}

		private void btnClearSome_Click(object sender, EventArgs e)
		{
			IClearSome target = ActiveMdiChild as IClearSome;
			if (target != null) target.ClearSome();
		}

		private void cbType_Click(object sender, EventArgs e)
		{
			// Remembers the chosen text so LoadTypeFilterList can select the same entry again
			// after it reloads the list.
			_selectedTypeFilter = cbType.ControlText;

			// Codes passed to TypeFilterChanged: -1 shows all types, 0 shows manual runs only, and
			// 1 shows policy runs.
			int filterType = -1; // select all


			if (cbType.ControlText == "All")
			{
				filterType = -1; // select all
			}
			else if (cbType.ControlText == "Manual")
			{
				filterType = 0;
			}
			else if (cbType.ControlText != "All" || cbType.ControlText != "Manual")
			{
				filterType = 1; // select policies

				// Every entry after the two fixed strings is a Policy object, including the "All
				// Policies" entry, so the cast succeeds for them and its idPolicy becomes the
				// policy filter.
				Policy DisplayInfo = (Policy)cbType.SelectedItem;

				int _selectedIdPolicy = DisplayInfo.idPolicy;

				// The policy id is sent before the type code, so the child already holds the
				// policy when the type filter changes.
				if (this.ActiveMdiChild is MDIRecentActivity)
				{
					((MDIRecentActivity)this.ActiveMdiChild).PolicyFilterChanged(_selectedIdPolicy);
				}
			}

			if (this.ActiveMdiChild is MDIRecentActivity)
			{
				((MDIRecentActivity)this.ActiveMdiChild).TypeFilterChanged(filterType);
			}
		}

		/// <summary>
		/// Index 0 is "All", so a fresh list starts with no result filter.
		/// </summary>
		private void LoadResultFilterList()
		{
			cbResult.Items.Clear();
			cbResult.Items.Add("All");
			cbResult.Items.Add("Success");
			cbResult.Items.Add("Failure");
			this.cbResult.ComboBoxEx.SelectedIndex = 0;
		}

		/// <summary>
		/// Index 0 is "All"; the remaining texts are the action names shown to the user.
		/// </summary>
		private void LoadActionFilterList()
		{
			cbAction.Items.Clear();
			cbAction.Items.Add("All");
			cbAction.Items.Add("Analyze Fast");
			cbAction.Items.Add("Analyze Thorough Sampled");
			cbAction.Items.Add("Analyze Thorough");
			cbAction.Items.Add("Reorganize");
			cbAction.Items.Add("Rebuild");
			cbAction.Items.Add("Rebuild Online");
			this.cbAction.ComboBoxEx.SelectedIndex = 0;
		}

		private void LoadTypeFilterList()
		{
			cbType.Items.Clear();
			cbType.Items.Add("All");
			cbType.Items.Add("Manual");

			// A synthetic entry that sits above the real policies and is shown under its Name; its
			// id is kept exactly as written.
			Policy PolicyAll = new Policy();

			PolicyAll.idPolicy = -2000000001;
			PolicyAll.Name = "All Policies";

			cbType.Items.Add(PolicyAll);

			try
			{
				// If this call throws, the three fixed entries remain in the list, the selection
				// is left unchanged, and the error is shown and logged.
				List<Policy> plc = CentralDal.GetAllPolicies(CoreGlobals.RepositoryConnectionString);

				foreach (Policy p in plc)
				{
					cbType.Items.Add(p);
					cbType.DisplayMember = "Name";
				}

				// An empty remembered filter means nothing has been chosen yet, so "All" is
				// selected.
				if (this._selectedTypeFilter == "")
				{
					this.cbType.ComboBoxEx.SelectedIndex = 0;
				}
				else
				{
					// Looks up the remembered text; -1 (for example, a policy that has since been
					// deleted) falls back to "All".
					int index = this.cbType.ComboBoxEx.FindString(this._selectedTypeFilter);

					if (index == -1)
					{
						this.cbType.ComboBoxEx.SelectedIndex = 0;
					}
					else
					{
						this.cbType.ComboBoxEx.SelectedIndex = index;
					}

				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Unable to retrieve policies from the repository: " + e.Message, "Installed Policies Missing", MessageBoxButtons.OK, MessageBoxIcon.Information);
				string msg = string.Format("SelneNia.UI.Controls.TriStateTreeList.InitPolicyTreeList: {0}\n{1}\n{2}",
					e.Message,
					e.StackTrace,
					e.Source);
				logX.Error(msg);
			}
		}

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // components holds the designer-created components; it is null when the form has none.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
         GC.SuppressFinalize(this);
      }

		private void btnPolicyCreate_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				SelneNia.UI.Wizards.WizardPolicyDialog frmWizard = new SelneNia.UI.Wizards.WizardPolicyDialog(new Policy(), false);
				frmWizard.ShowDialog();

				if (!frmWizard.IsCanceled)
				{
					((MDIPolicy)this.ActiveMdiChild).RefreshView();

				}
			}
		}

		private void btnPolicyEdit_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				// A null result means the view has no policy to edit.
				Policy p = ((MDIPolicy)this.ActiveMdiChild).GetActivePolicy();

				if (p != null)
				{
					{
                  // true opens the wizard in edit mode on the existing policy; create passes a new
                  // Policy and false.
                  SelneNia.UI.Wizards.WizardPolicyDialog frmWizard = new SelneNia.UI.Wizards.WizardPolicyDialog(p, true);
						frmWizard.ShowDialog();
					}

					((MDIPolicy)this.ActiveMdiChild).IsEditLastOperation = true;
					((MDIPolicy)this.ActiveMdiChild).RefreshView();
					((MDIPolicy)this.ActiveMdiChild).IsEditLastOperation = false;
				}
				else
				{
					MessageBox.Show("There are no policies defined to edit.", "Edit Policy", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		private void btnPolicyDelete_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				// An id of 0 means the view has no policy selected, and each policy command treats
				// it the same way.
				int policyId = ((MDIPolicy)this.ActiveMdiChild).idPolicy;

				if (policyId == 0)
				{
					MessageBox.Show("There are no policies defined to delete.", "Delete Policy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				// The record is read before deletion so its name and description are still
				// available for the prompt, the log and the notification.
				PolicyRecord p = CentralDal.GetPolicy(policyId, CoreGlobals.RepositoryConnectionString);
				// Button2 makes "No" the default, so pressing Enter does not delete.
				DialogResult r = MessageBox.Show(string.Format("Are you sure you want to delete '{0}'?", p.Name), "Delete Selected Policy", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

				if (r == DialogResult.Yes)
				{
					
					// Removes the policy with its targets first, then its resource-check and alert
					// links, all keyed by the same id.
					PolicyDal.DeletePolicyAndTargets(policyId, CoreGlobals.RepositoryConnectionString);
					PolicyToResourceCheckDal.DeleteByPolicyId(policyId, CoreGlobals.RepositoryConnectionString);
					PolicyToAlertDal.DeleteByPolicyId(policyId, CoreGlobals.RepositoryConnectionString);
					

					// Tell the service to re-read the deleted policy
					Core.Remoting.PolicyChanged(policyId);

					this.logX.Info(string.Format("Policy Deleted Name:'{0}' Description:'{1}'", p.Name, p.Description));

					// Listeners receive the record read before deletion, because the row no longer
					// exists.
					Core.Evt.PolicyStateChange_Notify(this, p);
					

					((MDIPolicy)this.ActiveMdiChild).RefreshView();


				}
			}
		}

		private void btnEnablePolicy_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				int policyId = ((MDIPolicy)this.ActiveMdiChild).idPolicy;

				if (policyId == 0)
				{
					MessageBox.Show("There are no policies defined to enable.", "Enable Policy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				((MDIPolicy)this.ActiveMdiChild).EnableDisablePolicy(true);
			}
		}

		private void btnDisablePolicy_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				int policyId = ((MDIPolicy)this.ActiveMdiChild).idPolicy;

				if (policyId == 0)
				{
					MessageBox.Show("There are no policies defined to disable.", "Disable Policy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				((MDIPolicy)this.ActiveMdiChild).EnableDisablePolicy(false);
			}
		}

		private void btnPolicyRefresh_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				((MDIPolicy)this.ActiveMdiChild).RefreshView();
			}
		}

		private void btnPolicyRun_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIPolicy)
			{
				int policyId = ((MDIPolicy)this.ActiveMdiChild).idPolicy;

				if (policyId == 0)
				{
					MessageBox.Show("There are no policies defined to run.", "Run Policy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				PolicyRecord p = CentralDal.GetPolicy(policyId, CoreGlobals.RepositoryConnectionString);
				// Same confirmation as delete, with "No" as the default.
				DialogResult r = MessageBox.Show(string.Format("Are you sure you want to run '{0}'?", p.Name), "Run Selected Policy", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

				if (r == DialogResult.Yes)
				{
					System.Windows.Forms.MessageBox.Show("Not implemented.", "Run Policy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					((MDIPolicy)this.ActiveMdiChild).RefreshView();
				}
			}
		}

		private void helpDropDown_Click(object sender, EventArgs e)
		{
			this.ShowTabHelp();
		}

		private void btnReportResetFilter_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIReports)
			{
				((MDIReports)this.ActiveMdiChild).InitFilters();
			}
		}

		private void btnRunReport_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIReports)
			{
				((MDIReports)this.ActiveMdiChild).RunReport();
			}
		}

		private void automateWizQuickOpen_Click(object sender, EventArgs e)
		{
			SelneNia.UI.Wizards.WizardPolicyDialog frmWizard = new SelneNia.UI.Wizards.WizardPolicyDialog(new Policy(), false);
			frmWizard.ShowDialog();
		}

		private void automateWizMenu_Click(object sender, EventArgs e)
		{
			SelneNia.UI.Wizards.WizardPolicyDialog frmWizard = new SelneNia.UI.Wizards.WizardPolicyDialog(new Policy(), false);
			frmWizard.ShowDialog();
		}

		private void helpDropDown_PopupShowing(object sender, EventArgs e)
		{
			// The tools menu is built on the first popup only; later popups reuse it.
			if (!toolsBuilt)
			{
				this.BuildToolsMenu();
			}

			toolsBuilt = true;
		}

		private void btnServiceStatus_Click(object sender, EventArgs e)
		{
			// The balloon is created lazily and reused until CloseStartServiceBalloon discards it
			// and sets the field to null.
			if (startServiceBalloon == null)
			{
				startServiceBalloon = new StartManagementService(sender);
			}

			if (!startServiceBalloon.Visible)
			{
				// Subtracting the balloon's size puts its bottom-right corner at the mouse
				// pointer.
				startServiceBalloon.Location = new Point(Control.MousePosition.X - startServiceBalloon.Size.Width,
					Control.MousePosition.Y - startServiceBalloon.Size.Height);
				startServiceBalloon.AutoClose = false;
				startServiceBalloon.linkStartService.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkStartService_LinkClicked);
				startServiceBalloon.Show();
			}
		}

		private void linkStartService_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
            // The balloon is closed first, so it is gone even if starting the service throws.
            CloseStartServiceBalloon();

				Core.Remoting.Start();

				// Refreshes the status display after the start request; any failure is logged
				// only.
				CheckServiceStatus();
			}
			catch (Exception ex)
			{
				logX.Error(string.Format("Start Service Failed: {0}\n{1}\n{2}",
				ex.Message, ex.StackTrace, ex.Source));
			}
		}

		private void buttonEmilConfiguration_Click(object sender, EventArgs e)
		{
			EmailConfiguration emailConfiguration = new EmailConfiguration();
			emailConfiguration.ShowDialog(this);
		}

		private void Shell_Activated(object sender, EventArgs e)
		{
         // Activating the window dismisses an open start-service balloon.
         CloseStartServiceBalloon();
		}

      private void CloseStartServiceBalloon()
      {
         if (this.startServiceBalloon != null)
         {
            // The field is cleared before Close, so any call that arrives during the close finds
            // null and does nothing.
            StartManagementService ssmsBalloon = this.startServiceBalloon;
            this.startServiceBalloon = null;

            if (ssmsBalloon.Visible)
            {
               ssmsBalloon.Close();
            }

            // Disposes the balloon only if closing it did not already dispose it.
            if (!ssmsBalloon.IsDisposed)
            {
                ssmsBalloon.Dispose();
            }
         }
      }
		#region Alert History

		private void comboAlertHistoryType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A null or non-integer EditValue, such as an empty selection, is ignored.
			if ((this.ActiveMdiChild is MDIAlertHistory) && comboAlertHistoryType.EditValue is int)
			{
				((MDIAlertHistory)this.ActiveMdiChild).FilterTypeChanged((int)comboAlertHistoryType.EditValue);
			}
		}

		

		private void dateAlertHistoryFrom_EditValueChanged(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIAlertHistory)
			{
				// DateTime.MinValue means the editor is cleared, so null removes the lower bound.
				if (DateTime.MinValue == dateAlertHistoryFrom.DateTime)
				{
					((MDIAlertHistory)this.ActiveMdiChild).FilterDateFromChanged(null);
				}
				else
				{
					DateTime start_filter = dateAlertHistoryFrom.DateTime;
					// Cuts the value back to local midnight of its day, then converts to UTC; for
					// example, 14:30 local becomes 00:00 local of the same day.
					start_filter = start_filter.Subtract(start_filter.TimeOfDay).ToUniversalTime();

					((MDIAlertHistory)this.ActiveMdiChild).FilterDateFromChanged(start_filter);
				}
			}
		}

		private void dateAlertHistoryTo_EditValueChanged(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIAlertHistory)
			{
				// A cleared editor passes null, which removes the upper bound.
				if (DateTime.MinValue == dateAlertHistoryTo.DateTime)
				{
					((MDIAlertHistory)this.ActiveMdiChild).FilterDateToChanged(null);
				}
				else
				{
					DateTime end_filter = dateAlertHistoryTo.DateTime;
					// Adds the time remaining until the day's last tick, then converts to UTC; for
					// example, 14:30 local becomes 23:59:59.9999999 local of the same day, so the
					// whole local day is included.
					end_filter = end_filter.Add(DateTime.MaxValue.TimeOfDay - end_filter.TimeOfDay).ToUniversalTime();

					((MDIAlertHistory)this.ActiveMdiChild).FilterDateToChanged(end_filter);
				}
			}
		}

		#endregion

		private void btnAutoFixAll_Click(object sender, EventArgs e)
		{
			if (this.ActiveMdiChild is MDIToDo)
			{
				((MDIToDo)this.ActiveMdiChild).AutoFixAll();
			}
		}

		private void buttonHelpNotify_Click(object sender, EventArgs e)
		{
			// The string is the help file topic name that HelpTopics opens.
			HelpTopics.ShowHelpTopic("Configure Email Settings.htm");
		}

		private void buttonHelpAnalyze_Click(object sender, EventArgs e)
		{
			HelpTopics.ShowHelpTopic("Analyze Fragmentation.htm");
		}

		private void buttonHelpOptimize_Click(object sender, EventArgs e)
		{
			HelpTopics.ShowHelpTopic("Optimize Performance.htm");
		}

		private void buttonHelpSchedule_Click(object sender, EventArgs e)
		{
			HelpTopics.ShowHelpTopic("Create a Policy.htm");
		}
	}
}
