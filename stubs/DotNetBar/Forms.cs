// Stand-in for the DevComponents DotNetBar forms: Office2007Form and Office2007RibbonForm (plain
// Forms) and Balloon (a small borderless notification form with gradient, caption image and tip).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A window of the 2007 look; here a plain Form.</summary>
    public class Office2007Form : Form
    {
        public bool CaptionAntiAlias { get; set; }
    }

    /// <summary>The main window that carries a ribbon; here a plain Form.</summary>
    public class Office2007RibbonForm : Form
    {
        public bool CaptionAntiAlias { get; set; }
    }

    /// <summary>A notification balloon: a borderless form painted with a gradient, a caption image,
    /// a close box and a tip pointing out of the TipPosition side.</summary>
    public class Balloon : Form
    {
        private const int TipSize = 10;
        private Color _backColor2 = Color.Empty;
        private Image _captionImage;

        public Balloon()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            AutoClose = true;
            TipPosition = eTipPosition.Top;
            TipOffset = 32;
            BackColorGradientAngle = 90;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        /// <summary>When true the balloon closes as soon as it loses activation.</summary>
        public bool AutoClose { get; set; }
        public bool AntiAlias { get; set; }
        public int BackColorGradientAngle { get; set; }
        public eBackgroundImagePosition BackgroundImagePosition { get; set; }
        public int TipOffset { get; set; }
        public eTipPosition TipPosition { get; set; }

        public Color BackColor2
        {
            get { return _backColor2; }
            set { _backColor2 = value; Invalidate(); }
        }

        public Image CaptionImage
        {
            get { return _captionImage; }
            set { _captionImage = value; Invalidate(); }
        }

        private Rectangle Body
        {
            get
            {
                var r = new Rectangle(0, 0, Width - 1, Height - 1);
                switch (TipPosition)
                {
                    case eTipPosition.Top: r.Y += TipSize; r.Height -= TipSize; break;
                    case eTipPosition.Bottom: r.Height -= TipSize; break;
                    case eTipPosition.Left: r.X += TipSize; r.Width -= TipSize; break;
                    default: r.Width -= TipSize; break;
                }
                return r;
            }
        }

        private Rectangle CloseBox
        {
            get { Rectangle b = Body; return new Rectangle(b.Right - 16, b.Top + 4, 12, 12); }
        }

        /// <summary>
        /// Text is never painted here, while DotNetBar's Balloon shows its Text in the body.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (AntiAlias) g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(SystemColors.Control);
            Rectangle b = Body;
            if (b.Width <= 0 || b.Height <= 0) return;
            using (GraphicsPath path = Markup.RoundRect(b, 10))
            {
                int offset = Math.Max(8, Math.Min(TipOffset, (TipPosition == eTipPosition.Top || TipPosition == eTipPosition.Bottom ? b.Width : b.Height) - 8));
                Point[] tip;
                switch (TipPosition)
                {
                    case eTipPosition.Top: tip = new[] { new Point(offset - 6, b.Top), new Point(offset, 0), new Point(offset + 6, b.Top) }; break;
                    case eTipPosition.Bottom: tip = new[] { new Point(offset - 6, b.Bottom), new Point(offset, Height - 1), new Point(offset + 6, b.Bottom) }; break;
                    case eTipPosition.Left: tip = new[] { new Point(b.Left, offset - 6), new Point(0, offset), new Point(b.Left, offset + 6) }; break;
                    default: tip = new[] { new Point(b.Right, offset - 6), new Point(Width - 1, offset), new Point(b.Right, offset + 6) }; break;
                }
                path.AddPolygon(tip);
                path.FillMode = FillMode.Winding;
                Color c2 = _backColor2.IsEmpty ? BackColor : _backColor2;
                using (var brush = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), BackColor, c2, BackColorGradientAngle))
                    g.FillPath(brush, path);
                using (var pen = new Pen(ColorScheme.Default.GetColor(eColorSchemePart.PanelBorder)))
                    g.DrawPath(pen, path);
            }
            if (_captionImage != null)
                g.DrawImage(_captionImage, b.Left + 4, b.Top + 4, _captionImage.Width, _captionImage.Height);
            if (BackgroundImage != null)
            {
                Image img = BackgroundImage;
                Point at = BackgroundImagePosition == eBackgroundImagePosition.TopRight ? new Point(b.Right - img.Width - 20, b.Top + 2) : new Point(b.Left + 2, b.Top + 2);
                g.DrawImage(img, at.X, at.Y, img.Width, img.Height);
            }
            Rectangle cb = CloseBox;
            using (var pen = new Pen(ForeColor, 1.5f))
            {
                g.DrawLine(pen, cb.Left + 2, cb.Top + 2, cb.Right - 2, cb.Bottom - 2);
                g.DrawLine(pen, cb.Right - 2, cb.Top + 2, cb.Left + 2, cb.Bottom - 2);
            }
            base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (CloseBox.Contains(e.Location)) Close();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (AutoClose && Visible) Close();
        }
    }
}
