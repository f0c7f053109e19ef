namespace SelneNia.UI.Controls
{
    partial class Office2007Header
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Office2007Header));
            this.Icon = new System.Windows.Forms.PictureBox();
            this.Caption = new System.Windows.Forms.Label();
            this.picBlue = new System.Windows.Forms.PictureBox();
            this.picSilver = new System.Windows.Forms.PictureBox();
            this.picBlack = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.Icon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBlue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSilver)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBlack)).BeginInit();
            this.SuspendLayout();
            // 
            // Icon
            // 
            this.Icon.BackColor = System.Drawing.Color.Transparent;
            this.Icon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Icon.Dock = System.Windows.Forms.DockStyle.Left;
            this.Icon.Location = new System.Drawing.Point(5, 5);
            this.Icon.Name = "Icon";
            this.Icon.Size = new System.Drawing.Size(48, 271);
            this.Icon.TabIndex = 0;
            this.Icon.TabStop = false;
            // 
            // Caption
            // 
            this.Caption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Caption.Font = new System.Drawing.Font("MS Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Caption.Location = new System.Drawing.Point(53, 5);
            this.Caption.Name = "Caption";
            this.Caption.Padding = new System.Windows.Forms.Padding(0, 0, 0, 7);
            this.Caption.Size = new System.Drawing.Size(751, 271);
            this.Caption.TabIndex = 0;
            this.Caption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picBlue
            // 
            this.picBlue.Image = ((System.Drawing.Image)(resources.GetObject("picBlue.Image")));
            this.picBlue.Location = new System.Drawing.Point(438, 60);
            this.picBlue.Name = "picBlue";
            this.picBlue.Size = new System.Drawing.Size(370, 64);
            this.picBlue.TabIndex = 2;
            this.picBlue.TabStop = false;
            this.picBlue.Visible = false;
            // 
            // picSilver
            // 
            this.picSilver.Image = ((System.Drawing.Image)(resources.GetObject("picSilver.Image")));
            this.picSilver.Location = new System.Drawing.Point(189, 62);
            this.picSilver.Name = "picSilver";
            this.picSilver.Size = new System.Drawing.Size(320, 64);
            this.picSilver.TabIndex = 3;
            this.picSilver.TabStop = false;
            this.picSilver.Visible = false;
            // 
            // picBlack
            // 
            this.picBlack.Image = ((System.Drawing.Image)(resources.GetObject("picBlack.Image")));
            this.picBlack.Location = new System.Drawing.Point(280, 57);
            this.picBlack.Name = "picBlack";
            this.picBlack.Size = new System.Drawing.Size(370, 64);
            this.picBlack.TabIndex = 4;
            this.picBlack.TabStop = false;
            this.picBlack.Visible = false;
            // 
            // Office2007Header
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.picBlack);
            this.Controls.Add(this.picSilver);
            this.Controls.Add(this.picBlue);
            this.Controls.Add(this.Caption);
            this.Controls.Add(this.Icon);
            this.Name = "Office2007Header";
            this.Padding = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.Size = new System.Drawing.Size(809, 281);
            ((System.ComponentModel.ISupportInitialize)(this.Icon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBlue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSilver)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBlack)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox Icon;
        private System.Windows.Forms.Label Caption;
        private System.Windows.Forms.PictureBox picBlue;
        private System.Windows.Forms.PictureBox picSilver;
        private System.Windows.Forms.PictureBox picBlack;
    }
}
