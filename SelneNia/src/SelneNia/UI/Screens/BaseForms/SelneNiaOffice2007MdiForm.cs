/*
 * Base for MDI child windows that opens maximized. The base form's constructor runs first, so the
 * shared styles and font are already applied before this constructor sets the size. It offers an
 * InitializeForRepository hook and an empty, overridable RefreshView.
 */
namespace SelneNia.UI.Screens.BaseForms
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevComponents.DotNetBar;

    public class SelneNiaOffice2007MdiForm : SelneNiaOffice2007Form
    {
        /// <summary>
        /// Set only by InitializeForRepository, so derived forms can tell whether repository setup
        /// has run.
        /// </summary>
        protected bool _initialized = false;
        private System.ComponentModel.IContainer components;

        public SelneNiaOffice2007MdiForm()
        {
            InitializeComponent();
        }

        #region initialize

        /// <summary>
        /// Overrides must call this base method, otherwise _initialized stays false.
        /// </summary>
        public virtual void InitializeForRepository()
        {
            _initialized = true;
        }
        #endregion

        /// <summary>
        /// Does nothing here; derived windows override it to reload their contents.
        /// </summary>
        public virtual void RefreshView()
        { }

        #region private

        #region Protected
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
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
            ClientSize = new System.Drawing.Size(294, 269);
            Name = "SelneNiaOffice2007MdiForm";
            WindowState = FormWindowState.Maximized;
            ResumeLayout(false);

        }

       #endregion
        #endregion
    }
}
