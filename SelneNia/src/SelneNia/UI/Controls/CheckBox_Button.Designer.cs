namespace SelneNia.UI.Controls
{
    partial class CheckBox_Button
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.box = new System.Windows.Forms.CheckBox();
            this.textPanel = new DevComponents.DotNetBar.PanelEx();
            this.SuspendLayout();
            // 
            // box
            // 
            this.box.AutoSize = true;
            this.box.Dock = System.Windows.Forms.DockStyle.Left;
            this.box.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.box.Location = new System.Drawing.Point(0, 0);
            this.box.Name = "box";
            this.box.Size = new System.Drawing.Size(12, 21);
            this.box.TabIndex = 0;
            this.box.UseVisualStyleBackColor = true;
            this.box.CheckedChanged += new System.EventHandler(this.box_CheckedChanged);
            // 
            // textPanel
            // 
            this.textPanel.AutoSize = true;
            this.textPanel.CanvasColor = System.Drawing.Color.Transparent;
            this.textPanel.ColorScheme.ItemDesignTimeBorder = System.Drawing.Color.Black;
            this.textPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.textPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textPanel.Location = new System.Drawing.Point(12, 0);
            this.textPanel.Name = "textPanel";
            this.textPanel.Size = new System.Drawing.Size(366, 21);
            this.textPanel.Style.BackColor1.Alpha = ((byte)(0));
            this.textPanel.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.textPanel.Style.BackColor2.Alpha = ((byte)(0));
            this.textPanel.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.textPanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.textPanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.textPanel.Style.GradientAngle = 90;
            this.textPanel.Style.LineAlignment = System.Drawing.StringAlignment.Near;
            this.textPanel.TabIndex = 2;
            this.textPanel.Click += new System.EventHandler(this.textPanel_Click);
            // 
            // CheckBox_Button
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.textPanel);
            this.Controls.Add(this.box);
            this.Font = SelneNia.Core.Res.CacheMSSerif;
            this.Name = "CheckBox_Button";
            this.Size = new System.Drawing.Size(378, 21);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.CheckBox box;
        public DevComponents.DotNetBar.PanelEx textPanel;
    }
}
