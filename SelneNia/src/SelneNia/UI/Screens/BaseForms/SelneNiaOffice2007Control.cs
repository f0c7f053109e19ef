/*
 * Base of the console's user controls: the shared control styles and the cached font.
 */
namespace SelneNia.UI.Screens.BaseForms
{
    using System.Windows.Forms;
    using Core.Util;

    public class SelneNiaOffice2007Control : UserControl
    {
        public SelneNiaOffice2007Control()
        {
            SetStyle(Windowing.DefaultFormStyle, true);
            UpdateStyles();
            Font = Core.Res.CacheMSSerif;
        }
    }
}
