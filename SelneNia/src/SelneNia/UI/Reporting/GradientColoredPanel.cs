/*
 * A panel that paints its whole surface with a two-color linear gradient before its normal
 * painting runs. The start color, end color and direction are plain properties read on every
 * paint. The colors default to sky blue and blue, and the direction defaults to the enum's zero
 * value, Horizontal. The gradient spans the Width by Height rectangle from the origin, so with
 * Horizontal the start color sits at the left edge and the end color at the right.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SelneNia.UI.Reporting
{
    public class GradientColoredPanel : Panel
    {
        private Pen p = new Pen(Color.Black);

        // Initialize the two colors
        private Color _GradientStartColor = Color.SkyBlue;
        private Color _GradientEndColor = Color.Blue;


        // Initialize the fill mode
        private LinearGradientMode _GradientFillMode;

        public GradientColoredPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adding itself to the given container lets the container dispose the panel along with its
        /// other components.
        /// </summary>
        public GradientColoredPanel(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }


        /// <summary>
        /// Changing a color or the fill mode does not invalidate the panel; the new value shows on
        /// the next repaint.
        /// </summary>
        public Color GradientStartColor
        {
            get { return _GradientStartColor; }
            set { _GradientStartColor = value; }
        }

        public Color GradientEndColor
        {
            get { return _GradientEndColor; }
            set { _GradientEndColor = value; }
        }

        public LinearGradientMode GradientFillMode
        {
            get
            {
                return _GradientFillMode;
            }
            set
            {
                _GradientFillMode = value;
            }
        }

        // Paint the gradient background
        protected override void OnPaint(PaintEventArgs e)
        {

            //This function is called every time the control is refreshed.
            //Get the graphics method
            Graphics g = e.Graphics;

            // Get the rectangle to work with
            Rectangle rc = new Rectangle(0, 0, Width, Height);

            if (rc.Width > 0 && rc.Height > 0)
            {
                // Create the brush
                using (LinearGradientBrush br = new LinearGradientBrush(rc, GradientStartColor, GradientEndColor, GradientFillMode))
                {
                    // Fill up the brush
                    g.FillRectangle(br, rc);
                }
            }
            // The gradient is drawn first and base.OnPaint then raises the Paint event, so
            // handlers attached to Paint draw over the gradient.
            base.OnPaint(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the components container created in
            // InitializeComponent.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
