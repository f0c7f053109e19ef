/*
 * Paints the header background to match the configured Office 2007 colour scheme, using images
 * held by the picBlue, picBlack and picSilver picture boxes. It rereads the scheme whenever an
 * options broadcast reports that the skin changed. It also passes the icon and caption through to
 * its Icon picture box and Caption label.
 */
using DevComponents.DotNetBar.Rendering;
using SelneNia.UI.Screens.BaseForms;
using System.Windows.Forms;
using SelneNia.Properties;
using System.Drawing;
using SelneNia.Core;
using Key = SelneNia.Core.Cfg.Key;

namespace SelneNia.UI.Controls
{
    /// <summary>
    /// Header control showing an icon and a caption on a background
    /// that follows the current Office 2007 color scheme.
    /// </summary>
    public partial class Office2007Header : SelneNiaOffice2007Control
    {
        #region Construct

        /// <summary>
        /// Constructs an instance af an Office2007Header
        /// </summary>
        public Office2007Header()
        {
            InitializeComponent();

            BackColorChange();
            // The background is set once before subscribing, so the header is correct before any
            // broadcast arrives.
            Evt.OptionStateChange_Broadcast += new Evt.OptionStateChange(Evt_OptionsChanged_Received);
            Disposed += delegate { Evt.OptionStateChange_Broadcast -= new Evt.OptionStateChange(Evt_OptionsChanged_Received); };
        }

        private void Evt_OptionsChanged_Received(object sender, Key option)
        {
            // Broadcasts for any other option are ignored, so the image is only swapped on a skin
            // change.
            if (option != Key.ViewCurrentSkin) return;
            BackColorChange();
        }

        /// <summary>
        /// Use the background images when the skinning changes.
        /// </summary>
        private void BackColorChange()
        {
            // Any scheme other than Blue, Black or Silver leaves the current background image in
            // place.
            switch ((eOffice2007ColorScheme)Cfg.GetE(typeof(eOffice2007ColorScheme), Key.ViewCurrentSkin))
            {
                case eOffice2007ColorScheme.Blue:
                    BackgroundImage = picBlue.Image; break;
                case eOffice2007ColorScheme.Black:
                    BackgroundImage = picBlack.Image; break;
                case eOffice2007ColorScheme.Silver:
                    BackgroundImage = picSilver.Image; break;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the wizard icon content.
        /// </summary>
        public Image IconImage
        {
            // The image is stored as the picture box's background with layout None, so it is drawn
            // unscaled from the top-left.
            get { return Icon.BackgroundImage; }
            set { Icon.BackgroundImage = value; }
        }

        /// <summary>
        /// Gets or sets the wizard caption content.
        /// </summary>
        public string CaptionText
        {
            get { return Caption.Text; }
            set { Caption.Text = value; }
        }

        #endregion
    }
}
