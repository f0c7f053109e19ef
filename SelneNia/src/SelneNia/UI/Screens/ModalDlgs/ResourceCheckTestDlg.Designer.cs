namespace SelneNia.UI.Screens.ModalDlgs
{
  partial class ResourceCheckTestDlg
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
      System.GC.SuppressFinalize(this);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnOK = new DevComponents.DotNetBar.ButtonX();
      this.btnCancel = new DevComponents.DotNetBar.ButtonX();
      this.gridChecks = new DevExpress.XtraGrid.GridControl();
      this.gridChecksView = new DevExpress.XtraGrid.Views.Grid.GridView();
      this.colStep = new DevExpress.XtraGrid.Columns.GridColumn();
      this.comboStep = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
      this.colServer = new DevExpress.XtraGrid.Columns.GridColumn();
      this.colName = new DevExpress.XtraGrid.Columns.GridColumn();
      this.colValue = new DevExpress.XtraGrid.Columns.GridColumn();
      this.memoMultiLine = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
      this.colStatus = new DevExpress.XtraGrid.Columns.GridColumn();
      this.workerThread = new System.ComponentModel.BackgroundWorker();
      this.statusInProgress = new SelneNia.UI.Controls.StatusPane();
      this.linkHelp = new System.Windows.Forms.LinkLabel();
      ((System.ComponentModel.ISupportInitialize)(this.gridChecks)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridChecksView)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.comboStep)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.memoMultiLine)).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.btnOK.AntiAlias = true;
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(589, 401);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 3;
      this.btnOK.Text = "&OK";
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.btnCancel.AntiAlias = true;
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(670, 401);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 8;
      this.btnCancel.Text = "&Cancel";
      // 
      // gridChecks
      // 
      // 
      // gridChecks.EmbeddedNavigator
      // 
      this.gridChecks.EmbeddedNavigator.Name = "";
      this.gridChecks.Location = new System.Drawing.Point(12, 12);
      this.gridChecks.MainView = this.gridChecksView;
      this.gridChecks.Name = "gridChecks";
      this.gridChecks.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.comboStep,
            this.memoMultiLine});
      this.gridChecks.ShowOnlyPredefinedDetails = true;
      this.gridChecks.Size = new System.Drawing.Size(733, 383);
      this.gridChecks.TabIndex = 135;
      this.gridChecks.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridChecksView});
      // 
      // gridChecksView
      // 
      this.gridChecksView.Appearance.ColumnFilterButton.Options.UseFont = true;
      this.gridChecksView.Appearance.Empty.BackColor = System.Drawing.Color.WhiteSmoke;
      this.gridChecksView.Appearance.Empty.BackColor2 = System.Drawing.Color.White;
      this.gridChecksView.Appearance.Empty.Options.UseBackColor = true;
      this.gridChecksView.Appearance.EvenRow.BackColor = System.Drawing.Color.White;
      this.gridChecksView.Appearance.EvenRow.Options.UseBackColor = true;
      this.gridChecksView.Appearance.FocusedRow.BackColor = System.Drawing.Color.SteelBlue;
      this.gridChecksView.Appearance.FocusedRow.Options.UseBackColor = true;
      this.gridChecksView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.Gainsboro;
      this.gridChecksView.Appearance.HeaderPanel.BackColor2 = System.Drawing.Color.WhiteSmoke;
      this.gridChecksView.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
      this.gridChecksView.Appearance.HeaderPanel.Options.UseBackColor = true;
      this.gridChecksView.Appearance.HeaderPanel.Options.UseFont = true;
      this.gridChecksView.Appearance.OddRow.BackColor = System.Drawing.Color.WhiteSmoke;
      this.gridChecksView.Appearance.OddRow.Options.UseBackColor = true;
      this.gridChecksView.Appearance.Row.Options.UseFont = true;
      this.gridChecksView.Appearance.Row.Options.UseTextOptions = true;
      this.gridChecksView.Appearance.SelectedRow.BackColor = System.Drawing.Color.LightSteelBlue;
      this.gridChecksView.Appearance.SelectedRow.Options.UseBackColor = true;
      this.gridChecksView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colStep,
            this.colServer,
            this.colName,
            this.colValue,
            this.colStatus});
      this.gridChecksView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
      this.gridChecksView.GridControl = this.gridChecks;
      this.gridChecksView.Name = "gridChecksView";
      this.gridChecksView.OptionsDetail.ShowDetailTabs = false;
      this.gridChecksView.OptionsDetail.SmartDetailExpandButtonMode = DevExpress.XtraGrid.Views.Grid.DetailExpandButtonMode.CheckAllDetails;
      this.gridChecksView.OptionsPrint.EnableAppearanceEvenRow = true;
      this.gridChecksView.OptionsPrint.EnableAppearanceOddRow = true;
      this.gridChecksView.OptionsPrint.PrintDetails = true;
      this.gridChecksView.OptionsPrint.PrintFooter = false;
      this.gridChecksView.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.gridChecksView.OptionsSelection.MultiSelect = true;
      this.gridChecksView.OptionsView.EnableAppearanceEvenRow = true;
      this.gridChecksView.OptionsView.EnableAppearanceOddRow = true;
      this.gridChecksView.OptionsView.RowAutoHeight = true;
      this.gridChecksView.OptionsView.ShowGroupPanel = false;
      this.gridChecksView.PaintStyleName = "UltraFlat";
      this.gridChecksView.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.colServer, DevExpress.Data.ColumnSortOrder.Ascending)});
      // 
      // colStep
      // 
      this.colStep.Caption = "Step";
      this.colStep.ColumnEdit = this.comboStep;
      this.colStep.FieldName = "Step";
      this.colStep.Name = "colStep";
      this.colStep.OptionsColumn.AllowEdit = false;
      this.colStep.OptionsColumn.FixedWidth = true;
      this.colStep.OptionsColumn.ShowCaption = false;
      this.colStep.Visible = true;
      this.colStep.VisibleIndex = 0;
      this.colStep.Width = 31;
      // 
      // comboStep
      // 
      this.comboStep.AutoHeight = false;
      this.comboStep.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.comboStep.Name = "comboStep";
      // 
      // colServer
      // 
      this.colServer.Caption = "Server";
      this.colServer.FieldName = "Server";
      this.colServer.Name = "colServer";
      this.colServer.OptionsColumn.AllowEdit = false;
      this.colServer.Visible = true;
      this.colServer.VisibleIndex = 1;
      this.colServer.Width = 134;
      // 
      // colName
      // 
      this.colName.Caption = "Name";
      this.colName.FieldName = "Name";
      this.colName.Name = "colName";
      this.colName.OptionsColumn.AllowEdit = false;
      this.colName.ToolTip = "Name of the Resource Check";
      this.colName.Visible = true;
      this.colName.VisibleIndex = 2;
      this.colName.Width = 260;
      // 
      // colValue
      // 
      this.colValue.AppearanceCell.Options.UseTextOptions = true;
      this.colValue.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.colValue.Caption = "Value";
      this.colValue.ColumnEdit = this.memoMultiLine;
      this.colValue.FieldName = "Value";
      this.colValue.Name = "colValue";
      this.colValue.OptionsColumn.AllowEdit = false;
      this.colValue.Visible = true;
      this.colValue.VisibleIndex = 3;
      this.colValue.Width = 153;
      // 
      // memoMultiLine
      // 
      this.memoMultiLine.Name = "memoMultiLine";
      this.memoMultiLine.ReadOnly = true;
      // 
      // colStatus
      // 
      this.colStatus.AppearanceCell.Options.UseTextOptions = true;
      this.colStatus.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.colStatus.Caption = "Status";
      this.colStatus.ColumnEdit = this.memoMultiLine;
      this.colStatus.FieldName = "Status";
      this.colStatus.Name = "colStatus";
      this.colStatus.Visible = true;
      this.colStatus.VisibleIndex = 4;
      this.colStatus.Width = 175;
      // 
      // workerThread
      // 
      this.workerThread.WorkerReportsProgress = true;
      this.workerThread.WorkerSupportsCancellation = true;
      this.workerThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerThread_DoWork);
      this.workerThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.workerThread_RunWorkerCompleted);
      this.workerThread.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.workerThread_ProgressChanged);
      // 
      // statusInProgress
      // 
      this.statusInProgress.CausesValidation = false;
      this.statusInProgress.Location = new System.Drawing.Point(239, 198);
      this.statusInProgress.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
      this.statusInProgress.Name = "statusInProgress";
      this.statusInProgress.Size = new System.Drawing.Size(285, 72);
      this.statusInProgress.StatusText = "Verify In Progress... Please Wait.";
      this.statusInProgress.TabIndex = 136;
      this.statusInProgress.Visible = false;
      // 
      // linkHelp
      // 
      this.linkHelp.AutoSize = true;
      this.linkHelp.Location = new System.Drawing.Point(12, 409);
      this.linkHelp.Name = "linkHelp";
      this.linkHelp.Size = new System.Drawing.Size(33, 15);
      this.linkHelp.TabIndex = 137;
      this.linkHelp.TabStop = true;
      this.linkHelp.Text = "Help";
      this.linkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);
      // 
      // ResourceCheckTestDlg
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.BackColor = System.Drawing.Color.White;
      this.BackgroundImage = Gfx_Headers.header_BackgroundImage11;
      this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.CancelButton = this.btnCancel;
      this.CausesValidation = false;
      this.ClientSize = new System.Drawing.Size(757, 436);
      this.Controls.Add(this.linkHelp);
      this.Controls.Add(this.statusInProgress);
      this.Controls.Add(this.gridChecks);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ResourceCheckTestDlg";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Verify Resource Check Support";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ResourceCheckTestDlg_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.gridChecks)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridChecksView)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.comboStep)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.memoMultiLine)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    protected DevComponents.DotNetBar.ButtonX btnOK;
    protected DevComponents.DotNetBar.ButtonX btnCancel;
    private DevExpress.XtraGrid.GridControl gridChecks;
    private DevExpress.XtraGrid.Views.Grid.GridView gridChecksView;
    private DevExpress.XtraGrid.Columns.GridColumn colName;
    private DevExpress.XtraGrid.Columns.GridColumn colValue;
    private DevExpress.XtraGrid.Columns.GridColumn colStatus;
    private System.ComponentModel.BackgroundWorker workerThread;
    private DevExpress.XtraGrid.Columns.GridColumn colServer;
    private DevExpress.XtraGrid.Columns.GridColumn colStep;
    private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox comboStep;
    private UI.Controls.StatusPane statusInProgress;
    private System.Windows.Forms.LinkLabel linkHelp;
    private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit memoMultiLine;

  }
}
