/*
 * Base of the wizard dialogs' forms: the shared styles and font, centred on the parent.
 */
namespace SelneNia.UI.Screens.BaseForms
{
    using System.Windows.Forms;
    using Core.Util;

    public class SelneNiaOffice2007WizardForm : Form
    {
        public SelneNiaOffice2007WizardForm()
        {
            SetStyle(Windowing.DefaultFormStyle, true);
            UpdateStyles();
            AutoScaleMode = AutoScaleMode.Font;
            Font = Core.Res.CacheMSSerif;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
