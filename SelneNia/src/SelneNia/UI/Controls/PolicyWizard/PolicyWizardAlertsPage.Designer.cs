namespace SelneNia.UI.Controls.PolicyWizard
{
    partial class PolicyWizardAlertsPage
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
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.superTooltip1 = new DevComponents.DotNetBar.SuperTooltip();
            this.pnlAlertsDiv = new DevComponents.DotNetBar.PanelEx();
            this.grpEmailOptions = new System.Windows.Forms.GroupBox();
            this.linkEmailDefaultConfig = new System.Windows.Forms.LinkLabel();
            this.btnTo = new System.Windows.Forms.Button();
            this.txtAlertEmailAddresses = new System.Windows.Forms.TextBox();
            this.chkSendEmailAlerts = new System.Windows.Forms.CheckBox();
            this.chkEmailDefaultRecipient = new System.Windows.Forms.CheckBox();
            this.gridAlerts = new DevExpress.XtraGrid.GridControl();
            this.gridAlertsView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colAlert = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.txtValue = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.colEmail = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colEventLog = new DevExpress.XtraGrid.Columns.GridColumn();
            this.grpEmailOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAlerts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAlertsView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtValue)).BeginInit();
            this.SuspendLayout();
            // 
            // superTooltip1
            // 
            this.superTooltip1.LicenseKey = "YOUR-LICENSE-KEY";
            // 
            // pnlAlertsDiv
            // 
            this.pnlAlertsDiv.CanvasColor = System.Drawing.SystemColors.Control;
            this.pnlAlertsDiv.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnlAlertsDiv.Location = new System.Drawing.Point(4, 3);
            this.pnlAlertsDiv.Name = "pnlAlertsDiv";
            this.pnlAlertsDiv.Size = new System.Drawing.Size(694, 24);
            this.pnlAlertsDiv.Style.BackColor1.Color = System.Drawing.SystemColors.ButtonFace;
            this.pnlAlertsDiv.Style.BackColor2.Color = System.Drawing.SystemColors.ButtonFace;
            this.pnlAlertsDiv.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.pnlAlertsDiv.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.pnlAlertsDiv.Style.ForeColor.Color = System.Drawing.Color.Black;
            this.pnlAlertsDiv.Style.GradientAngle = 90;
            this.pnlAlertsDiv.TabIndex = 134;
            this.pnlAlertsDiv.Text = "Configure Alerting Rules";
            // 
            // grpEmailOptions
            // 
            this.grpEmailOptions.Controls.Add(this.linkEmailDefaultConfig);
            this.grpEmailOptions.Controls.Add(this.btnTo);
            this.grpEmailOptions.Controls.Add(this.txtAlertEmailAddresses);
            this.grpEmailOptions.Controls.Add(this.chkSendEmailAlerts);
            this.grpEmailOptions.Controls.Add(this.chkEmailDefaultRecipient);
            this.grpEmailOptions.Location = new System.Drawing.Point(4, 329);
            this.grpEmailOptions.Name = "grpEmailOptions";
            this.grpEmailOptions.Size = new System.Drawing.Size(694, 68);
            this.grpEmailOptions.TabIndex = 52;
            this.grpEmailOptions.TabStop = false;
            this.grpEmailOptions.Text = "Email Options";
            // 
            // linkEmailDefaultConfig
            // 
            this.linkEmailDefaultConfig.AutoSize = true;
            this.linkEmailDefaultConfig.Location = new System.Drawing.Point(253, 20);
            this.linkEmailDefaultConfig.Name = "linkEmailDefaultConfig";
            this.linkEmailDefaultConfig.Size = new System.Drawing.Size(52, 13);
            this.linkEmailDefaultConfig.TabIndex = 4;
            this.linkEmailDefaultConfig.TabStop = true;
            this.linkEmailDefaultConfig.Text = "Configure";
            this.linkEmailDefaultConfig.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkEmailDefaultConfig_LinkClicked);
            // 
            // btnTo
            // 
            this.btnTo.Location = new System.Drawing.Point(644, 38);
            this.btnTo.Name = "btnTo";
            this.btnTo.Size = new System.Drawing.Size(38, 23);
            this.btnTo.TabIndex = 3;
            this.btnTo.Text = "To...";
            this.btnTo.UseVisualStyleBackColor = true;
            this.btnTo.Click += new System.EventHandler(this.btnTo_Click);
            // 
            // txtAlertEmailAddresses
            // 
            this.txtAlertEmailAddresses.Location = new System.Drawing.Point(187, 40);
            this.txtAlertEmailAddresses.Name = "txtAlertEmailAddresses";
            this.txtAlertEmailAddresses.Size = new System.Drawing.Size(451, 20);
            this.txtAlertEmailAddresses.TabIndex = 2;
            this.txtAlertEmailAddresses.TextChanged += new System.EventHandler(this.txtAlertEmailAddresses_TextChanged);
            // 
            // chkSendEmailAlerts
            // 
            this.chkSendEmailAlerts.AutoSize = true;
            this.chkSendEmailAlerts.Location = new System.Drawing.Point(6, 42);
            this.chkSendEmailAlerts.Name = "chkSendEmailAlerts";
            this.chkSendEmailAlerts.Size = new System.Drawing.Size(183, 17);
            this.chkSendEmailAlerts.TabIndex = 1;
            this.chkSendEmailAlerts.Text = "Send email alerts to the following:";
            this.chkSendEmailAlerts.UseVisualStyleBackColor = true;
            this.chkSendEmailAlerts.CheckedChanged += new System.EventHandler(this.chkSendEmailAlerts_CheckedChanged);
            // 
            // chkEmailDefaultRecipient
            // 
            this.chkEmailDefaultRecipient.AutoSize = true;
            this.chkEmailDefaultRecipient.Location = new System.Drawing.Point(6, 19);
            this.chkEmailDefaultRecipient.Name = "chkEmailDefaultRecipient";
            this.chkEmailDefaultRecipient.Size = new System.Drawing.Size(241, 17);
            this.chkEmailDefaultRecipient.TabIndex = 0;
            this.chkEmailDefaultRecipient.Text = "Send email alerts to the default email recipient";
            this.chkEmailDefaultRecipient.UseVisualStyleBackColor = true;
            this.chkEmailDefaultRecipient.CheckedChanged += new System.EventHandler(this.chkEmailDefaultRecipient_CheckedChanged);
            // 
            // gridAlerts
            // 
            this.gridAlerts.EmbeddedNavigator.Name = "";
            this.gridAlerts.Location = new System.Drawing.Point(4, 33);
            this.gridAlerts.MainView = this.gridAlertsView;
            this.gridAlerts.Name = "gridAlerts";
            this.gridAlerts.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.txtValue});
            this.gridAlerts.ShowOnlyPredefinedDetails = true;
            this.gridAlerts.Size = new System.Drawing.Size(693, 290);
            this.gridAlerts.TabIndex = 136;
            this.gridAlerts.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridAlertsView});
            // 
            // gridAlertsView
            // 
            this.gridAlertsView.Appearance.ColumnFilterButton.Options.UseFont = true;
            this.gridAlertsView.Appearance.Empty.BackColor = System.Drawing.Color.WhiteSmoke;
            this.gridAlertsView.Appearance.Empty.BackColor2 = System.Drawing.Color.White;
            this.gridAlertsView.Appearance.Empty.Options.UseBackColor = true;
            this.gridAlertsView.Appearance.EvenRow.BackColor = System.Drawing.Color.White;
            this.gridAlertsView.Appearance.EvenRow.Options.UseBackColor = true;
            this.gridAlertsView.Appearance.FocusedRow.BackColor = System.Drawing.Color.SteelBlue;
            this.gridAlertsView.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridAlertsView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.Gainsboro;
            this.gridAlertsView.Appearance.HeaderPanel.BackColor2 = System.Drawing.Color.WhiteSmoke;
            this.gridAlertsView.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.gridAlertsView.Appearance.HeaderPanel.Options.UseBackColor = true;
            this.gridAlertsView.Appearance.HeaderPanel.Options.UseFont = true;
            this.gridAlertsView.Appearance.OddRow.BackColor = System.Drawing.Color.WhiteSmoke;
            this.gridAlertsView.Appearance.OddRow.Options.UseBackColor = true;
            this.gridAlertsView.Appearance.Row.Options.UseFont = true;
            this.gridAlertsView.Appearance.SelectedRow.BackColor = System.Drawing.Color.LightSteelBlue;
            this.gridAlertsView.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridAlertsView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colAlert,
            this.colValue,
            this.colEmail,
            this.colEventLog});
            this.gridAlertsView.GridControl = this.gridAlerts;
            this.gridAlertsView.Name = "gridAlertsView";
            this.gridAlertsView.OptionsDetail.ShowDetailTabs = false;
            this.gridAlertsView.OptionsDetail.SmartDetailExpandButtonMode = DevExpress.XtraGrid.Views.Grid.DetailExpandButtonMode.AlwaysEnabled;
            this.gridAlertsView.OptionsPrint.EnableAppearanceEvenRow = true;
            this.gridAlertsView.OptionsPrint.EnableAppearanceOddRow = true;
            this.gridAlertsView.OptionsPrint.PrintDetails = true;
            this.gridAlertsView.OptionsPrint.PrintFooter = false;
            this.gridAlertsView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridAlertsView.OptionsSelection.MultiSelect = true;
            this.gridAlertsView.OptionsView.EnableAppearanceEvenRow = true;
            this.gridAlertsView.OptionsView.EnableAppearanceOddRow = true;
            this.gridAlertsView.OptionsView.ShowGroupPanel = false;
            this.gridAlertsView.PaintStyleName = "UltraFlat";
            this.gridAlertsView.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridAlertsView_ShowingEditor);
            // 
            // colAlert
            // 
            this.colAlert.Caption = "Alert";
            this.colAlert.FieldName = "Name";
            this.colAlert.Name = "colAlert";
            this.colAlert.OptionsColumn.AllowEdit = false;
            this.colAlert.OptionsColumn.AllowSize = false;
            this.colAlert.OptionsColumn.FixedWidth = true;
            this.colAlert.OptionsColumn.ReadOnly = true;
            this.colAlert.ToolTip = "Name of the Alert";
            this.colAlert.Visible = true;
            this.colAlert.VisibleIndex = 0;
            this.colAlert.Width = 355;
            // 
            // colValue
            // 
            this.colValue.Caption = "Value";
            this.colValue.ColumnEdit = this.txtValue;
            this.colValue.FieldName = "Value";
            this.colValue.Name = "colValue";
            this.colValue.Visible = true;
            this.colValue.VisibleIndex = 1;
            this.colValue.Width = 166;
            // 
            // txtValue
            // 
            this.txtValue.AutoHeight = false;
            this.txtValue.Name = "txtValue";
            // 
            // colEmail
            // 
            this.colEmail.Caption = "Email";
            this.colEmail.FieldName = "Email";
            this.colEmail.Name = "colEmail";
            this.colEmail.Visible = true;
            this.colEmail.VisibleIndex = 2;
            this.colEmail.Width = 82;
            // 
            // colEventLog
            // 
            this.colEventLog.Caption = "Event Log";
            this.colEventLog.FieldName = "EventLog";
            this.colEventLog.Name = "colEventLog";
            this.colEventLog.Visible = true;
            this.colEventLog.VisibleIndex = 3;
            // 
            // PolicyWizardAlertsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.gridAlerts);
            this.Controls.Add(this.grpEmailOptions);
            this.Controls.Add(this.pnlAlertsDiv);
            this.Name = "PolicyWizardAlertsPage";
            this.PageExit += new System.EventHandler(this.PolicyWizardAlertsPage_PageExit);
            this.PageValidating += new System.EventHandler<Melretro.SQLsafe.Application.ManagementConsole.PageValidatingEventArgs>(this.PolicyWizardAlertsPage_PageValidating);
            this.Load += new System.EventHandler(this.PolicyWizardAlertsPage_Load);
            this.PageEnter += new System.EventHandler(this.PolicyWizardAlertsPage_PageEnter);
            this.grpEmailOptions.ResumeLayout(false);
            this.grpEmailOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAlerts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAlertsView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtValue)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private DevComponents.DotNetBar.SuperTooltip superTooltip1;
        private DevComponents.DotNetBar.PanelEx pnlAlertsDiv;
        private System.Windows.Forms.GroupBox grpEmailOptions;
        private System.Windows.Forms.CheckBox chkEmailDefaultRecipient;
        private System.Windows.Forms.Button btnTo;
        private System.Windows.Forms.TextBox txtAlertEmailAddresses;
        private System.Windows.Forms.CheckBox chkSendEmailAlerts;
        private System.Windows.Forms.LinkLabel linkEmailDefaultConfig;
        private DevExpress.XtraGrid.GridControl gridAlerts;
        private DevExpress.XtraGrid.Views.Grid.GridView gridAlertsView;
        private DevExpress.XtraGrid.Columns.GridColumn colAlert;
        private DevExpress.XtraGrid.Columns.GridColumn colValue;
        private DevExpress.XtraGrid.Columns.GridColumn colEmail;
        private DevExpress.XtraGrid.Columns.GridColumn colEventLog;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit txtValue;

    }
}
