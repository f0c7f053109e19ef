/*
 * A plain page host: shows the selected page of its WizardPagesCollection and hides the others.
 */
using System.Windows.Forms;

namespace SelneNia.UI.Wizards.Base
{
    /// <summary>
    /// Fills its parent, so the visible page takes the whole wizard area.
    /// </summary>
    public class WizardPage : Panel
    {
        public WizardPage()
        {
            Dock = DockStyle.Fill;
        }
    }

    public class Wizard : Control
    {
        private readonly WizardPagesCollection _pages;
        /// <summary>
        /// -1 means no page has been selected yet.
        /// </summary>
        private int _selectedIndex = -1;

        public Wizard()
        {
            _pages = new WizardPagesCollection(this);
        }

        public WizardPagesCollection Pages
        {
            get { return _pages; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            // Every page is visible only if its index equals value. No range check is made, so -1
            // or a too-large index hides every page. Pages added after this setter runs keep their
            // own visibility until it runs again.
            set
            {
                _selectedIndex = value;
                for (int i = 0; i < _pages.Count; i++)
                    _pages[i].Visible = i == value;
            }
        }
    }
}
