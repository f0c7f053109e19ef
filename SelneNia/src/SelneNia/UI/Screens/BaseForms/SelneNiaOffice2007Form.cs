/*
 * Holds the common base for ordinary windows, which applies the shared control styles and cached
 * font and opens centred on its parent. It also declares an internal context-bound class whose
 * only member is an empty constructor.
 */
namespace SelneNia.UI.Screens.BaseForms
{
    using System.Windows.Forms;
    using Core.Util;
    using DevComponents.DotNetBar;

    internal class SelneNiaContextBoundComponent :
            System.ContextBoundObject
    {
        public SelneNiaContextBoundComponent()
        { }
    }

    public class SelneNiaOffice2007Form : Office2007Form
    {
        private System.ComponentModel.IContainer components;

        public SelneNiaOffice2007Form()
        {
            // Styles are applied before InitializeComponent, as in the message form, so layout
            // runs with them in effect.
            SetStyle(Windowing.DefaultFormStyle, true);
            UpdateStyles();

            InitializeComponent();
        }

        #region Private

        #region Protected
        /// <summary>
        /// After base disposal it also suppresses finalization of this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);

            System.GC.SuppressFinalize(this);
        }
        #endregion
        #region Private
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(294, 267);
            Font = Core.Res.CacheMSSerif;
            Name = "SelneNiaOffice2007Form";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
