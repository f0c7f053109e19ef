/*
 * Base dialog form that applies the shared Windowing.DefaultFormStyle control styles. It opens
 * centred on its parent, without minimize or maximize boxes, outside the taskbar, and scales with
 * its 9-point font.
 */
namespace SelneNia.UI.Screens.BaseForms
{
    using System;
	using System.ComponentModel;
	using System.Drawing;
    using dotnetCHARTING.WinForms;
	using System.Windows.Forms;
    using DevComponents.DotNetBar;
    using Core.Util;

    public class SelneNiaOffice2007MessageForm : Office2007Form
    {
        private System.ComponentModel.IContainer components;

        public SelneNiaOffice2007MessageForm()
        {
            // Styles are set and applied with UpdateStyles before InitializeComponent, so the
            // designer layout runs with them already in effect.
            SetStyle(Windowing.DefaultFormStyle, true);
            UpdateStyles();

              InitializeComponent();
        }

        #region private Methods

        #region Protected
        /// <summary>
        /// After base disposal it also suppresses finalization of this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);

            GC.SuppressFinalize(this);
        }
        #endregion
        #region Private
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(294, 267);
            Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SelneNiaOffice2007MessageForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
