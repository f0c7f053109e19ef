namespace SelneNia.UI.Controls.ConnectionStringManager
{
    partial class ConnectionStringCredentials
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionStringCredentials));
            this.groupPanel2 = new DevComponents.DotNetBar.Controls.GroupPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.useSqlAuth = new System.Windows.Forms.RadioButton();
            this.iconicLabel3 = new IconicLabel();
            this.useNtAuth = new System.Windows.Forms.RadioButton();
            this.sqlUsername = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.iconicLabel4 = new IconicLabel();
            this.sqlPassword = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.groupPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupPanel2
            // 
            this.groupPanel2.CanvasColor = System.Drawing.SystemColors.Control;
            this.groupPanel2.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.groupPanel2.Controls.Add(this.tableLayoutPanel1);
            this.groupPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupPanel2.Font = new System.Drawing.Font("MS Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupPanel2.Location = new System.Drawing.Point(0, 0);
            this.groupPanel2.Name = "groupPanel2";
            this.groupPanel2.Size = new System.Drawing.Size(450, 147);
            this.groupPanel2.Style.BackColor = System.Drawing.Color.Transparent;
            this.groupPanel2.Style.BackColor2 = System.Drawing.Color.Transparent;
            this.groupPanel2.Style.BackColorGradientAngle = 90;
            this.groupPanel2.Style.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.groupPanel2.Style.BorderBottomWidth = 1;
            this.groupPanel2.Style.BorderColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.groupPanel2.Style.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.groupPanel2.Style.BorderLeftWidth = 1;
            this.groupPanel2.Style.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.groupPanel2.Style.BorderRightWidth = 1;
            this.groupPanel2.Style.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.groupPanel2.Style.BorderTopWidth = 1;
            this.groupPanel2.Style.CornerDiameter = 4;
            this.groupPanel2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
            this.groupPanel2.Style.TextColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.groupPanel2.Style.TextLineAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Near;
            this.groupPanel2.TabIndex = 0;
            this.groupPanel2.Text = "Authentication Detail";
            this.groupPanel2.TitleImage = SelneNia.Properties.Resources._16_lock;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 117F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.useSqlAuth, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.iconicLabel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.useNtAuth, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.sqlUsername, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.iconicLabel4, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.sqlPassword, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(444, 121);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // useSqlAuth
            // 
            this.useSqlAuth.AutoSize = true;
            this.useSqlAuth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.useSqlAuth.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.useSqlAuth.Font = SelneNia.Core.Res.CacheMSSerif;
            this.useSqlAuth.Image = Gfx_MDIFragmentExplorer.Server;
            this.useSqlAuth.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.useSqlAuth.Location = new System.Drawing.Point(120, 3);
            this.useSqlAuth.Name = "useSqlAuth";
            this.useSqlAuth.Size = new System.Drawing.Size(321, 19);
            this.useSqlAuth.TabIndex = 1;
            this.useSqlAuth.Text = "SQL Server";
            this.useSqlAuth.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.useSqlAuth.UseVisualStyleBackColor = false;
            this.useSqlAuth.CheckedChanged += new System.EventHandler(this.useSqlAuth_CheckedChanged);
            // 
            // iconicLabel3
            // 
            this.iconicLabel3.Caption = "Username";
            this.iconicLabel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.iconicLabel3.Font = SelneNia.Core.Res.CacheMSSerif;
            this.iconicLabel3.Image = SelneNia.Properties.Resources.users;
            this.iconicLabel3.Location = new System.Drawing.Point(3, 28);
            this.iconicLabel3.MinimumSize = new System.Drawing.Size(0, 23);
            this.iconicLabel3.Name = "iconicLabel3";
            this.iconicLabel3.Padding = new System.Windows.Forms.Padding(32, 0, 0, 0);
            this.iconicLabel3.Size = new System.Drawing.Size(111, 23);
            this.iconicLabel3.TabIndex = 2;
            // 
            // useNtAuth
            // 
            this.useNtAuth.AutoSize = true;
            this.useNtAuth.Checked = true;
            this.useNtAuth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.useNtAuth.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.useNtAuth.Font = SelneNia.Core.Res.CacheMSSerif;
            this.useNtAuth.Image = ((System.Drawing.Image)(resources.GetObject("useNtAuth.Image")));
            this.useNtAuth.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.useNtAuth.Location = new System.Drawing.Point(3, 3);
            this.useNtAuth.Name = "useNtAuth";
            this.useNtAuth.Size = new System.Drawing.Size(111, 19);
            this.useNtAuth.TabIndex = 0;
            this.useNtAuth.TabStop = true;
            this.useNtAuth.Text = " Windows NT";
            this.useNtAuth.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.useNtAuth.UseVisualStyleBackColor = false;
            this.useNtAuth.CheckedChanged += new System.EventHandler(this.useSqlAuth_CheckedChanged);
            // 
            // sqlUsername
            // 
            this.sqlUsername.Border.Class = "TextBoxBorder";
            this.sqlUsername.Enabled = false;
            this.sqlUsername.Font = SelneNia.Core.Res.CacheMSSerif;
            this.sqlUsername.Location = new System.Drawing.Point(120, 28);
            this.sqlUsername.MinimumSize = new System.Drawing.Size(0, 23);
            this.sqlUsername.Name = "sqlUsername";
            this.sqlUsername.Size = new System.Drawing.Size(308, 23);
            this.sqlUsername.TabIndex = 3;
            this.sqlUsername.WatermarkFont = SelneNia.Core.Res.CacheMSSerif;
            this.sqlUsername.WatermarkText = "Enter username";
            // 
            // iconicLabel4
            // 
            this.iconicLabel4.Caption = "Password";
            this.iconicLabel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.iconicLabel4.Font = SelneNia.Core.Res.CacheMSSerif;
            this.iconicLabel4.Image = SelneNia.Properties.Resources.key;
            this.iconicLabel4.Location = new System.Drawing.Point(3, 53);
            this.iconicLabel4.MinimumSize = new System.Drawing.Size(0, 23);
            this.iconicLabel4.Name = "iconicLabel4";
            this.iconicLabel4.Padding = new System.Windows.Forms.Padding(32, 0, 0, 0);
            this.iconicLabel4.Size = new System.Drawing.Size(111, 23);
            this.iconicLabel4.TabIndex = 4;
            // 
            // sqlPassword
            // 
            this.sqlPassword.Border.Class = "TextBoxBorder";
            this.sqlPassword.Enabled = false;
            this.sqlPassword.Font = SelneNia.Core.Res.CacheMSSerif;
            this.sqlPassword.Location = new System.Drawing.Point(120, 53);
            this.sqlPassword.MinimumSize = new System.Drawing.Size(0, 23);
            this.sqlPassword.Name = "sqlPassword";
            this.sqlPassword.PasswordChar = '·';
            this.sqlPassword.Size = new System.Drawing.Size(308, 23);
            this.sqlPassword.TabIndex = 5;
            this.sqlPassword.UseSystemPasswordChar = true;
            this.sqlPassword.WatermarkFont = SelneNia.Core.Res.CacheMSSerif;
            this.sqlPassword.WatermarkText = "Enter password";
            // 
            // ConnectionStringCredentials
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.groupPanel2);
            this.Name = "ConnectionStringCredentials";
            this.Size = new System.Drawing.Size(450, 147);
            this.groupPanel2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private DevComponents.DotNetBar.Controls.GroupPanel groupPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        protected DevComponents.DotNetBar.Controls.TextBoxX sqlPassword;
        private IconicLabel iconicLabel3;
        protected DevComponents.DotNetBar.Controls.TextBoxX sqlUsername;
        private IconicLabel iconicLabel4;
        protected System.Windows.Forms.RadioButton useSqlAuth;
        protected System.Windows.Forms.RadioButton useNtAuth;
    }
}
