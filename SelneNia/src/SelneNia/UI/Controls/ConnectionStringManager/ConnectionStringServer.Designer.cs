namespace SelneNia.UI.Controls.ConnectionStringManager
{
    partial class ConnectionStringServer
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
            System.GC.SuppressFinalize(this);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serverTitle = new DevComponents.DotNetBar.Controls.GroupPanel();
            this.cmbServer = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            this.lblGettingServers = new System.Windows.Forms.Label();
            this.serverTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // serverTitle
            // 
            this.serverTitle.CanvasColor = System.Drawing.SystemColors.Control;
            this.serverTitle.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.serverTitle.Controls.Add(this.cmbServer);
            this.serverTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.serverTitle.Font = new System.Drawing.Font("MS Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serverTitle.Location = new System.Drawing.Point(0, 0);
            this.serverTitle.Name = "serverTitle";
            this.serverTitle.Padding = new System.Windows.Forms.Padding(3);
            this.serverTitle.Size = new System.Drawing.Size(463, 53);
            this.serverTitle.Style.BackColor = System.Drawing.Color.Transparent;
            this.serverTitle.Style.BackColor2 = System.Drawing.Color.Transparent;
            this.serverTitle.Style.BackColorGradientAngle = 90;
            this.serverTitle.Style.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.serverTitle.Style.BorderBottomWidth = 1;
            this.serverTitle.Style.BorderColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.serverTitle.Style.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.serverTitle.Style.BorderLeftWidth = 1;
            this.serverTitle.Style.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.serverTitle.Style.BorderRightWidth = 1;
            this.serverTitle.Style.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.serverTitle.Style.BorderTopWidth = 1;
            this.serverTitle.Style.CornerDiameter = 4;
            this.serverTitle.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
            this.serverTitle.Style.TextColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.serverTitle.Style.TextLineAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Near;
            this.serverTitle.TabIndex = 0;
            this.serverTitle.Text = "SQL Server Request Name Here";
            this.serverTitle.TitleImage = Gfx_MDIFragmentExplorer.Server;
            // 
            // cmbServer
            // 
            this.cmbServer.AllowDrop = true;
            this.cmbServer.DisplayMember = "Text";
            this.cmbServer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.cmbServer.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbServer.FormattingEnabled = true;
            this.cmbServer.Location = new System.Drawing.Point(3, -2);
            this.cmbServer.Name = "cmbServer";
            this.cmbServer.Size = new System.Drawing.Size(451, 26);
            this.cmbServer.Sorted = true;
            this.cmbServer.TabIndex = 1;
            this.cmbServer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbServer_KeyDown);
            this.cmbServer.DropDown += new System.EventHandler(this.cmbServer_DropDown);
            // 
            // lblGettingServers
            // 
            this.lblGettingServers.AutoSize = true;
            this.lblGettingServers.BackColor = System.Drawing.Color.Transparent;
            this.lblGettingServers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGettingServers.ForeColor = System.Drawing.Color.DimGray;
            this.lblGettingServers.Location = new System.Drawing.Point(4, 57);
            this.lblGettingServers.Name = "lblGettingServers";
            this.lblGettingServers.Size = new System.Drawing.Size(101, 13);
            this.lblGettingServers.TabIndex = 1;
            this.lblGettingServers.Text = "Retrieving servers...";
            this.lblGettingServers.Visible = false;
            // 
            // ConnectionStringServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.lblGettingServers);
            this.Controls.Add(this.serverTitle);
            this.Name = "ConnectionStringServer";
            this.Size = new System.Drawing.Size(463, 101);
            this.serverTitle.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private DevComponents.DotNetBar.Controls.GroupPanel serverTitle;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbServer;
        private System.Windows.Forms.Label lblGettingServers;
    }
}
