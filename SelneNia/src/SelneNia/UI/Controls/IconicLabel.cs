/*
 * A label with a small image at its left edge and its caption beside it (the padding leaves room for the image).
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelneNia.UI.Controls
{
    public class IconicLabel : Label
    {
        public IconicLabel()
        {
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleLeft;
        }

        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
