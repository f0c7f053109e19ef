/*
 * Base notification balloon that sets a 192 by 80 client size and the shared cached font; derived
 * balloons add their own controls on top.
 */
namespace SelneNia.UI.Notifications.Balloon
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Core;
    using DevComponents.DotNetBar;

    public class SelneNiaOffice2007Notify : Balloon
    {
        /// <summary>
        /// Never assigned, so the null check in Dispose always skips it.
        /// </summary>
        private readonly Container components = null;

        #region Ctor
        public SelneNiaOffice2007Notify()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// After base disposal it also suppresses finalization of this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);

            GC.SuppressFinalize(this);
        }
        #endregion
        #region Private

        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new Size(192, 80);
            Font = Core.Res.CacheMSSerif;
            Location = new Point(0, 0);
            Name = "SelneNiaOffice2007Notify";
            ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
