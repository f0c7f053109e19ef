namespace SelneNia.UI.Screens
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DevComponents.DotNetBar;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using SelneNia.UI.Screens.BaseForms;
	using SelneNia.UI.Screens.MDIChildren;

	partial class Shell
	{
		private System.ComponentModel.IContainer components = null;

		private RibbonControl ribbon;
		private RibbonTabItem tabFragExplorer, tabPolicies, tabRecentActivity, tabReports, tabAlertHistory, tabToDo;
		private ButtonItem btnConnect, btnServiceStatus, buttonEmilConfiguration, helpDropDown, automateWizQuickOpen, automateWizMenu;
		private ButtonItem buttonHelpNotify, buttonHelpAnalyze, buttonHelpOptimize, buttonHelpSchedule;
		private ButtonItem btnPolicyCreate, btnPolicyEdit, btnPolicyDelete, btnEnablePolicy, btnDisablePolicy, btnPolicyRefresh, btnPolicyRun;
		private ComboBoxItem cbType, cbResult, cbAction;
		private ButtonItem btnRunReport, btnReportResetFilter, btnClearAll, btnClearSome, btnAutoFixAll;
		private ImageComboBoxEdit comboAlertHistoryType;
		private DateEdit dateAlertHistoryFrom, dateAlertHistoryTo;

		#region Windows Form Designer generated code
		/// <summary>
		/// The ribbon has one tab per MDI screen; selecting a tab opens (or refreshes) its screen.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ribbon = new RibbonControl();
			this.SuspendLayout();
			// 
			// Fragmentation Explorer: the console-wide commands
			// 
			this.btnConnect = Button("btnConnect", "Connect", Gfx_Shell._48_Connection, this.btnConnect_Click);
			this.btnServiceStatus = Button("btnServiceStatus", "Service: Unknown", Gfx_Shell._48Status, this.btnServiceStatus_Click);
			this.buttonEmilConfiguration = Button("buttonEmilConfiguration", "Email configuration", Gfx_Shell._32_mail_attachment, this.buttonEmilConfiguration_Click);
			this.automateWizQuickOpen = Button("automateWizQuickOpen", "Automate", Gfx_Shell._48_magic_wand, this.automateWizQuickOpen_Click);
			this.buttonHelpNotify = Button("buttonHelpNotify", "Configure Email Settings", null, this.buttonHelpNotify_Click);
			this.buttonHelpAnalyze = Button("buttonHelpAnalyze", "Analyze Fragmentation", null, this.buttonHelpAnalyze_Click);
			this.buttonHelpOptimize = Button("buttonHelpOptimize", "Optimize Performance", null, this.buttonHelpOptimize_Click);
			this.buttonHelpSchedule = Button("buttonHelpSchedule", "Create a Policy", null, this.buttonHelpSchedule_Click);
			this.helpDropDown = Button("helpDropDown", "Help", Gfx_Shell._48_Hand, this.helpDropDown_Click);
			this.helpDropDown.PopupShowing += new EventHandler(this.helpDropDown_PopupShowing);
			this.tabFragExplorer = Tab("Fragmentation Explorer", typeof(MDIFragmentationExplorer),
				Bar("Repository", btnConnect, btnServiceStatus),
				Bar("Automation", automateWizQuickOpen, buttonEmilConfiguration),
				Bar("Help", helpDropDown));
			// 
			// Policies
			// 
			this.btnPolicyCreate = Button("btnPolicyCreate", "Create", Gfx_Shell._48_ClockAdd, this.btnPolicyCreate_Click);
			this.btnPolicyEdit = Button("btnPolicyEdit", "Edit", Gfx_Shell._48_ClockEdit, this.btnPolicyEdit_Click);
			this.btnPolicyDelete = Button("btnPolicyDelete", "Delete", Gfx_Shell._48_ClockDelete, this.btnPolicyDelete_Click);
			this.btnEnablePolicy = Button("btnEnablePolicy", "Enable", Gfx_Shell.GreenFlag, this.btnEnablePolicy_Click);
			this.btnDisablePolicy = Button("btnDisablePolicy", "Disable", Gfx_Shell.redCandyNo, this.btnDisablePolicy_Click);
			this.btnPolicyRefresh = Button("btnPolicyRefresh", "Refresh", Gfx_Shell.refresh, this.btnPolicyRefresh_Click);
			this.btnPolicyRun = Button("btnPolicyRun", "Run", Gfx_Shell._48_Clock, this.btnPolicyRun_Click);
			this.tabPolicies = Tab("Policies", typeof(MDIPolicy),
				Bar("Policy", btnPolicyCreate, btnPolicyEdit, btnPolicyDelete),
				Bar("State", btnEnablePolicy, btnDisablePolicy, btnPolicyRefresh, btnPolicyRun));
			// 
			// Recent Activity
			// 
			this.cbType = Combo("cbType", this.cbType_Click);
			this.cbResult = Combo("cbResult", this.cbResult_Click);
			this.cbAction = Combo("cbAction", this.cbAction_Click);
			this.automateWizMenu = Button("automateWizMenu", "Create Policy", Gfx_Shell._48_magic_wand, this.automateWizMenu_Click);
			this.tabRecentActivity = Tab("Recent Activity", typeof(MDIRecentActivity),
				Bar("Type", cbType), Bar("Result", cbResult), Bar("Action", cbAction),
				Bar("Automation", automateWizMenu), GridBar());
			// 
			// Reports
			// 
			this.btnRunReport = Button("btnRunReport", "Run Report", Gfx_Shell._48_Monitor, this.btnRunReport_Click);
			this.btnReportResetFilter = Button("btnReportResetFilter", "Reset Filter", Gfx_Shell._48_eraser, this.btnReportResetFilter_Click);
			this.tabReports = Tab("Reports", typeof(MDIReports), Bar("Report", btnRunReport, btnReportResetFilter), GridBar());
			// 
			// Alert History: the filter editors float over their bar
			// 
			this.comboAlertHistoryType = new ImageComboBoxEdit();
			this.comboAlertHistoryType.Properties.Items.AddRange(new ImageComboBoxItem[] {
				new ImageComboBoxItem("All", -1, -1), new ImageComboBoxItem("Info", 0, -1),
				new ImageComboBoxItem("Caution", 1, -1), new ImageComboBoxItem("Error", 2, -1) });
			this.comboAlertHistoryType.SelectedIndexChanged += new EventHandler(this.comboAlertHistoryType_SelectedIndexChanged);
			this.dateAlertHistoryFrom = new DateEdit();
			this.dateAlertHistoryFrom.EditValueChanged += new EventHandler(this.dateAlertHistoryFrom_EditValueChanged);
			this.dateAlertHistoryTo = new DateEdit();
			this.dateAlertHistoryTo.EditValueChanged += new EventHandler(this.dateAlertHistoryTo_EditValueChanged);
			RibbonBar alertFilter = Bar("Filter");
			alertFilter.Width = 260;
			FilterRow(alertFilter, 4, "Type", comboAlertHistoryType);
			FilterRow(alertFilter, 30, "From", dateAlertHistoryFrom);
			FilterRow(alertFilter, 56, "To", dateAlertHistoryTo);
			this.btnClearAll = Button("btnClearAll", "Clear All", Gfx_Shell._48_eraser, this.btnClearAll_Click);
			this.btnClearSome = Button("btnClearSome", "Clear Selected", Gfx_Shell._48_eraser, this.btnClearSome_Click);
			this.tabAlertHistory = Tab("Alert History", typeof(MDIAlertHistory), alertFilter, Bar("Clear", btnClearAll, btnClearSome), GridBar());
			// 
			// To Do
			// 
			this.btnAutoFixAll = Button("btnAutoFixAll", "Auto Fix All", Gfx_Shell._48_ToDo, this.btnAutoFixAll_Click);
			this.tabToDo = Tab("To Do", typeof(MDIToDo), Bar("To Do", btnAutoFixAll), GridBar());
			// 
			// ribbon
			// 
			this.ribbon.Name = "ribbon";
			this.ribbon.Height = 130;
			this.ribbon.Items.AddRange(new BaseItem[] { tabFragExplorer, tabPolicies, tabRecentActivity, tabReports, tabAlertHistory, tabToDo });
			// 
			// Shell
			// 
			this.ClientSize = new Size(1024, 720);
			this.Controls.Add(this.ribbon);
			this.IsMdiContainer = true;
			this.Name = "Shell";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "SelneNia";
			this.Activated += new EventHandler(this.Shell_Activated);
			this.Load += new EventHandler(this.Shell_Load);
			this.Shown += new EventHandler(this.Shell_Shown);
			this.FormClosing += new FormClosingEventHandler(this.Shell_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private static ButtonItem Button(string name, string text, Image image, EventHandler click)
		{
			ButtonItem b = new ButtonItem(name, text);
			b.Image = image;
			b.Click += click;
			return b;
		}

		private static ComboBoxItem Combo(string name, EventHandler click)
		{
			ComboBoxItem c = new ComboBoxItem(name);
			c.ComboWidth = 150;
			c.Click += click;
			return c;
		}

		private static RibbonBar Bar(string text, params BaseItem[] items)
		{
			RibbonBar bar = new RibbonBar();
			bar.Text = text;
			bar.Dock = DockStyle.Left;
			bar.Items.AddRange(items);
			int width = 10;
			foreach (BaseItem item in items) width += item is ComboBoxItem ? 160 : Math.Max(70, item.Text.Length * 7 + 24);
			bar.Width = width;
			return bar;
		}

		private static void FilterRow(RibbonBar bar, int top, string caption, Control editor)
		{
			Label label = new Label();
			label.Text = caption;
			label.BackColor = Color.Transparent;
			label.SetBounds(6, top + 3, 40, 18);
			editor.SetBounds(50, top, 200, 22);
			bar.Controls.Add(label);
			bar.Controls.Add(editor);
		}

		/// <summary>Makes a tab whose panel holds the bars (first bar leftmost); Tag is the MDI screen it opens.</summary>
		private RibbonTabItem Tab(string text, Type screen, params RibbonBar[] bars)
		{
			RibbonPanel panel = new RibbonPanel();
			for (int i = bars.Length - 1; i >= 0; i--) panel.Controls.Add(bars[i]);
			RibbonTabItem tab = new RibbonTabItem();
			tab.Text = text;
			tab.Tag = screen;
			tab.Panel = panel;
			tab.Click += new EventHandler(this.tab_Click);
			this.ribbon.Controls.Add(panel);
			return tab;
		}

		/// <summary>Export and print of the active screen's grid.</summary>
		private RibbonBar GridBar()
		{
			ButtonItem export = Button(null, "Export", Gfx_Shell.export48, null);
			export.AutoExpandOnClick = true;
			foreach (ExportFormat f in Enum.GetValues(typeof(ExportFormat)))
			{
				ExportFormat format = f;
				export.SubItems.Add(Button(null, f.ToString().ToUpper(), null, delegate { ExportActive(format); }));
			}
			return Bar("Grid", export, Button(null, "Print", Gfx_Shell._48_Printer, delegate { PrintActive(); }));
		}
	}
}
