/*
 * A picture box showing an animated image (e.g. a progress strip); the animation runs while the box is shown
 * when AutoStart is set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelneNia.UI.Controls.Animate
{
    public class ImageAnimatedPicture : PictureBox
    {
        private bool autoStart;

        public Image AnimatingImage
        {
            get { return Image; }
            set { Image = value; }
        }

        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; Enabled = value; }
        }
    }
}
