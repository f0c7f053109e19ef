using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Melretro.SQLsafe.Application.ManagementConsole;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal partial class PolicyWizardSummaryPage
    {
        private IContainer components;
        private CheckBox chkEnabled;
        private TextBox txtDescription;
        private Label lblDescription;
        private TextBox txtName;
        private Label lblName;
        private GroupBox grpSeverity;
        private PictureBox picCritical;
        private PictureBox picCaution;
        private RadioButton rbCriticalType;
        private RadioButton rbCautionType;
        private PanelEx pnlSummaryDiv;
        private Panel pnlSummary;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PolicyWizardSummaryPage));
            this.chkEnabled = new CheckBox();
            this.txtDescription = new TextBox();
            this.lblDescription = new Label();
            this.txtName = new TextBox();
            this.lblName = new Label();
            this.grpSeverity = new GroupBox();
            this.picCritical = new PictureBox();
            this.picCaution = new PictureBox();
            this.rbCriticalType = new RadioButton();
            this.rbCautionType = new RadioButton();
            this.pnlSummaryDiv = new PanelEx();
            this.pnlSummary = new Panel();
            this.grpSeverity.SuspendLayout();
            ((ISupportInitialize)(this.picCritical)).BeginInit();
            ((ISupportInitialize)(this.picCaution)).BeginInit();
            this.pnlSummary.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkEnabled
            // 
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Checked = true;
            this.chkEnabled.CheckState = CheckState.Checked;
            this.chkEnabled.Location = new Point(70, 183);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new Size(90, 17);
            this.chkEnabled.TabIndex = 0;
            this.chkEnabled.Text = "Enable Policy";
            this.chkEnabled.UseVisualStyleBackColor = true;
            this.chkEnabled.CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new Point(70, 29);
            this.txtDescription.MaxLength = 1024;
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ScrollBars = ScrollBars.Vertical;
            this.txtDescription.Size = new Size(620, 148);
            this.txtDescription.TabIndex = 5;
            this.txtDescription.Text = "Run an analysis and reorganize my big indexes on sqlhost.example server on a daily basis";
            this.txtDescription.KeyPress += new KeyPressEventHandler(this.txtDescription_KeyPress);
            this.txtDescription.TextChanged += new EventHandler(this.txtDescription_TextChanged);
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new Point(4, 32);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(63, 13);
            this.lblDescription.TabIndex = 6;
            this.lblDescription.Text = "Description:";
            this.lblDescription.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtName
            // 
            this.txtName.Location = new Point(70, 3);
            this.txtName.MaxLength = 256;
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(620, 20);
            this.txtName.TabIndex = 3;
            this.txtName.Text = "Big Indexes";
            this.txtName.TextChanged += new EventHandler(this.txtName_TextChanged);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new Point(4, 6);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(38, 13);
            this.lblName.TabIndex = 4;
            this.lblName.Text = "Name:";
            this.lblName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // grpSeverity
            // 
            this.grpSeverity.Controls.Add(this.picCritical);
            this.grpSeverity.Controls.Add(this.picCaution);
            this.grpSeverity.Controls.Add(this.rbCriticalType);
            this.grpSeverity.Controls.Add(this.rbCautionType);
            this.grpSeverity.Location = new Point(70, 206);
            this.grpSeverity.Name = "grpSeverity";
            this.grpSeverity.Size = new Size(202, 43);
            this.grpSeverity.TabIndex = 127;
            this.grpSeverity.TabStop = false;
            this.grpSeverity.Text = "Severity Level Ranking";
            // 
            // picCritical
            // 
            this.picCritical.Image = Gfx_ViewDetails.I_Critical;
            this.picCritical.Location = new Point(100, 21);
            this.picCritical.Name = "picCritical";
            this.picCritical.Size = new Size(16, 16);
            this.picCritical.TabIndex = 11;
            this.picCritical.TabStop = false;
            // 
            // picCaution
            // 
            this.picCaution.Image = Gfx_ViewDetails.I_Caution;
            this.picCaution.Location = new Point(7, 21);
            this.picCaution.Name = "picCaution";
            this.picCaution.Size = new Size(16, 16);
            this.picCaution.TabIndex = 10;
            this.picCaution.TabStop = false;
            // 
            // rbCriticalType
            // 
            this.rbCriticalType.AutoSize = true;
            this.rbCriticalType.Location = new Point(121, 21);
            this.rbCriticalType.Name = "rbCriticalType";
            this.rbCriticalType.Size = new Size(56, 17);
            this.rbCriticalType.TabIndex = 21;
            this.rbCriticalType.Text = "Critical";
            this.rbCriticalType.UseVisualStyleBackColor = true;
            this.rbCriticalType.CheckedChanged += new EventHandler(this.SeverityLevel_CheckedChanged);
            // 
            // rbCautionType
            // 
            this.rbCautionType.AutoSize = true;
            this.rbCautionType.Checked = true;
            this.rbCautionType.Location = new Point(27, 21);
            this.rbCautionType.Name = "rbCautionType";
            this.rbCautionType.Size = new Size(61, 17);
            this.rbCautionType.TabIndex = 20;
            this.rbCautionType.TabStop = true;
            this.rbCautionType.Text = "Caution";
            this.rbCautionType.UseVisualStyleBackColor = true;
            this.rbCautionType.CheckedChanged += new EventHandler(this.SeverityLevel_CheckedChanged);
            // 
            // pnlSummaryDiv
            // 
            this.pnlSummaryDiv.CanvasColor = SystemColors.Control;
            this.pnlSummaryDiv.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.pnlSummaryDiv.Location = new Point(3, 3);
            this.pnlSummaryDiv.Name = "pnlSummaryDiv";
            this.pnlSummaryDiv.Size = new Size(694, 24);
            this.pnlSummaryDiv.Style.BackColor1.Color = SystemColors.ButtonFace;
            this.pnlSummaryDiv.Style.BackColor2.Color = SystemColors.ButtonFace;
            this.pnlSummaryDiv.Style.Border = eBorderType.SingleLine;
            this.pnlSummaryDiv.Style.BorderColor.ColorSchemePart = eColorSchemePart.PanelBorder;
            this.pnlSummaryDiv.Style.ForeColor.Color = Color.Black;
            this.pnlSummaryDiv.Style.GradientAngle = 90;
            this.pnlSummaryDiv.TabIndex = 128;
            this.pnlSummaryDiv.Text = " General Properties";
            // 
            // pnlSummary
            // 
            this.pnlSummary.Controls.Add(this.txtName);
            this.pnlSummary.Controls.Add(this.chkEnabled);
            this.pnlSummary.Controls.Add(this.grpSeverity);
            this.pnlSummary.Controls.Add(this.lblName);
            this.pnlSummary.Controls.Add(this.txtDescription);
            this.pnlSummary.Controls.Add(this.lblDescription);
            this.pnlSummary.Location = new Point(4, 33);
            this.pnlSummary.Name = "pnlSummary";
            this.pnlSummary.Size = new Size(693, 298);
            this.pnlSummary.TabIndex = 129;
            // 
            // PolicyWizardSummaryPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlSummary);
            this.Controls.Add(this.pnlSummaryDiv);
            this.Name = "PolicyWizardSummaryPage";
            this.Subtitle = resources.GetString("$this.Subtitle");
            this.Title = "Summary";
            this.PageValidating += new EventHandler<PageValidatingEventArgs>(this.PolicyWizardSummaryPage_PageValidating);
            this.Load += new EventHandler(this.PolicyWizardSummaryPage_Load);
            this.grpSeverity.ResumeLayout(false);
            this.grpSeverity.PerformLayout();
            ((ISupportInitialize)(this.picCritical)).EndInit();
            ((ISupportInitialize)(this.picCaution)).EndInit();
            this.pnlSummary.ResumeLayout(false);
            this.pnlSummary.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
