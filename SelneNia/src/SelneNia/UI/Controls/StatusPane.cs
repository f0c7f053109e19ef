/*
 * Shows a fixed-size bordered box with a centred caption above an animated strip that starts on
 * its own. Each time the box becomes visible it moves to the centre of its parent. Callers change
 * the message through StatusText, which reads and writes the caption label directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelneNia.UI.Controls.Animate;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace SelneNia.UI.Controls
{
    [DesignTimeVisible(true)]
    public class StatusPane : UserControl
    {
        private System.ComponentModel.IContainer components;
        private PanelControl panelControl1;
        private LabelControl CaptionLbl;
        private ImageAnimatedPicture imageAnimatedPicture1;

        public StatusPane()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every VisibleChanged, but only moves the pane when it becomes visible. The
        /// halves use integer division: a 400×300 parent and the 209×54 pane give Top 150−27=123
        /// and Left 200−104=96.
        /// </summary>
        private void VisiChange(object sender, EventArgs e)
        {
            if (Visible)
            {
                Top = Parent.Height/2 - Height/2;
                Left = Parent.Width / 2 - Width / 2;
            }
        }

        public string StatusText
        {
            get
            {
                return CaptionLbl.Text;
            }
            set
            {
                CaptionLbl.Text = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusPane));
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.CaptionLbl = new DevExpress.XtraEditors.LabelControl();
            this.imageAnimatedPicture1 = new SelneNia.UI.Controls.Animate.ImageAnimatedPicture();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageAnimatedPicture1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.panelControl1.Controls.Add(this.imageAnimatedPicture1);
            this.panelControl1.Controls.Add(this.CaptionLbl);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.panelControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(209, 54);
            this.panelControl1.TabIndex = 0;
            this.panelControl1.Text = "panelControl1";
            // 
            // CaptionLbl
            // 
            this.CaptionLbl.Appearance.Options.UseTextOptions = true;
            this.CaptionLbl.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.CaptionLbl.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.CaptionLbl.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.CaptionLbl.Location = new System.Drawing.Point(5, 6);
            this.CaptionLbl.Name = "CaptionLbl";
            this.CaptionLbl.Size = new System.Drawing.Size(199, 22);
            this.CaptionLbl.TabIndex = 0;
            // 
            // imageAnimatedPicture1
            // 
            this.imageAnimatedPicture1.AnimatingImage = ((System.Drawing.Image)(resources.GetObject("imageAnimatedPicture1.AnimatingImage")));
            this.imageAnimatedPicture1.AutoStart = true;
            this.imageAnimatedPicture1.Location = new System.Drawing.Point(6, 34);
            this.imageAnimatedPicture1.Name = "imageAnimatedPicture1";
            this.imageAnimatedPicture1.Size = new System.Drawing.Size(198, 16);
            this.imageAnimatedPicture1.TabIndex = 1;
            this.imageAnimatedPicture1.TabStop = false;
            // 
            // StatusPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl1);
            this.Name = "StatusPane";
            this.Size = new System.Drawing.Size(209, 54);
            this.VisibleChanged += new System.EventHandler(this.VisiChange);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imageAnimatedPicture1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
