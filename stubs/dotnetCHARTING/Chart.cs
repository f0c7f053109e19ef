// Stand-in for the dotnetCHARTING WinForms chart engine (dotnetCHARTING.WinForms.Chart): draws the
// pie of its series' elements with GDI+, into a fresh bitmap per GetChartBitmap call or onto itself.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;

namespace dotnetCHARTING.WinForms
{
    /// <summary>
    /// Draws a pie in three layers: the control background, then the chart area inset by the
    /// margins with its fill and outline, then a square pie centred in the padded area. Slices come
    /// from the positive YValues of all series in order, clockwise from the top. Each is sized by
    /// its share of the total and coloured by its series' palette entry at the DefaultElement
    /// transparency. Zero or negative values are skipped, and nothing is drawn when the total is
    /// not positive. Values are labelled on slices wider than 20 degrees whose element has
    /// ShowValue, and ShadingEffect adds a white highlight. OnPaint draws onto the control and
    /// GetChartBitmap into a new bitmap. LegendBox, Type, ChartAreaSpacing and Application leave
    /// the drawing unchanged.
    /// </summary>
    public enum ChartType { Pie }
    public enum ShadingEffectMode { One, Two }

    /// <summary>Fill colours of an area.</summary>
    public class Background
    {
        public Color Color { get; set; }
        public Color SecondaryColor { get; set; }
    }

    /// <summary>An outline.</summary>
    public class Line
    {
        public Line() { Color = Color.Black; Width = 1; }
        public Color Color { get; set; }
        public int Width { get; set; }
    }

    public class Shadow
    {
        public Color Color { get; set; }
    }

    public class LegendBox
    {
        public LegendBox() { Visible = true; }
        public bool Visible { get; set; }
    }

    /// <summary>The plot area around the pie.</summary>
    public class ChartArea
    {
        public ChartArea()
        {
            Background = new Background { Color = Color.White };
            Line = new Line();
            Shadow = new Shadow();
            InteriorLine = new Line();
            LegendBox = new LegendBox();
            Padding = 5;
        }

        public Background Background { get; private set; }
        public Line Line { get; private set; }
        public Shadow Shadow { get; private set; }
        public Line InteriorLine { get; private set; }
        public LegendBox LegendBox { get; private set; }
        public int Padding { get; set; }
    }

    /// <summary>Settings every element starts from.</summary>
    public class DefaultElement
    {
        /// <summary>0 (opaque) to 100 (invisible).</summary>
        public int Transparency { get; set; }
    }

    /// <summary>One value of a series.</summary>
    public class Element
    {
        public Element(string name, double yValue) { Name = name; YValue = yValue; }
        public string Name { get; set; }
        public double YValue { get; set; }
        public bool ShowValue { get; set; }
    }

    public class ElementCollection : Collection<Element> { }

    /// <summary>A named list of elements; each series gets the next Palette colour.</summary>
    public class Series
    {
        public Series(string name) { Name = name; Elements = new ElementCollection(); }
        public string Name { get; set; }
        public ElementCollection Elements { get; private set; }
        public Element this[int index] { get { return Elements[index]; } }
    }

    public class SeriesCollection : Collection<Series> { }

    /// <summary>A pie chart engine.</summary>
    public class Chart : Control
    {
        private static readonly Color[] DefaultPalette =
        {
            Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod
        };

        public Chart()
        {
            Palette = DefaultPalette;
            Background = new Background { Color = Color.White };
            LegendBox = new LegendBox();
            ChartArea = new ChartArea();
            DefaultElement = new DefaultElement();
            SeriesCollection = new SeriesCollection();
            MarginTop = MarginBottom = MarginLeft = MarginRight = 5;
            Size = new Size(300, 300);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>The licence string of the original engine; unused.</summary>
        public string Application { get; set; }
        public Color[] Palette { get; set; }
        public ChartType Type { get; set; }
        public Background Background { get; private set; }
        public LegendBox LegendBox { get; private set; }
        public ChartArea ChartArea { get; private set; }
        public DefaultElement DefaultElement { get; private set; }
        public SeriesCollection SeriesCollection { get; private set; }
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int ChartAreaSpacing { get; set; }
        public ShadingEffectMode ShadingEffectMode { get; set; }
        public bool ShadingEffect { get; set; }

        /// <summary>Draws the chart, Width by Height, into a new bitmap the caller owns.</summary>
        public Image GetChartBitmap()
        {
            var bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp)) Draw(g, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, ClientRectangle);
            base.OnPaint(e);
        }

        private static void Fill(Graphics g, Rectangle r, Color c1, Color c2)
        {
            if (r.Width <= 0 || r.Height <= 0 || (c1.A == 0 && c2.A == 0)) return;
            if (c2.IsEmpty || c2 == c1) { using (var b = new SolidBrush(c1)) g.FillRectangle(b, r); return; }
            using (var b = new LinearGradientBrush(r, c1, c2, 90f)) g.FillRectangle(b, r);
        }

        private void Draw(Graphics g, Rectangle bounds)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(BackColor.A == 0 ? Color.Transparent : BackColor);
            Fill(g, bounds, Background.Color, Background.SecondaryColor);

            var area = Rectangle.FromLTRB(bounds.Left + MarginLeft, bounds.Top + MarginTop, bounds.Right - MarginRight, bounds.Bottom - MarginBottom);
            Fill(g, area, ChartArea.Background.Color, ChartArea.Background.SecondaryColor);
            if (ChartArea.Line.Width > 0 && ChartArea.Line.Color.A > 0)
                using (var p = new Pen(ChartArea.Line.Color, ChartArea.Line.Width))
                    g.DrawRectangle(p, area.X, area.Y, area.Width - 1, area.Height - 1);

            area.Inflate(-Math.Max(0, ChartArea.Padding), -Math.Max(0, ChartArea.Padding));
            int side = Math.Min(area.Width, area.Height) - 1;
            if (side <= 2) return;
            var pie = new Rectangle(area.X + (area.Width - side) / 2, area.Y + (area.Height - side) / 2, side, side);

            double total = 0;
            foreach (Series s in SeriesCollection)
                foreach (Element el in s.Elements) if (el.YValue > 0) total += el.YValue;
            if (total <= 0) return;

            int alpha = 255 * (100 - Math.Max(0, Math.Min(100, DefaultElement.Transparency))) / 100;
            Color[] palette = Palette != null && Palette.Length > 0 ? Palette : DefaultPalette;
            float start = -90f;
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6f, side / 16f)))
            {
                for (int i = 0; i < SeriesCollection.Count; i++)
                {
                    foreach (Element el in SeriesCollection[i].Elements)
                    {
                        if (el.YValue <= 0) continue;
                        float sweep = (float)(360.0 * el.YValue / total);
                        Color c = Color.FromArgb(alpha, palette[i % palette.Length]);
                        using (var b = new SolidBrush(c))
                        {
                            if (sweep >= 359.99f) g.FillEllipse(b, pie);
                            else g.FillPie(b, pie, start, sweep);
                        }
                        if (ChartArea.InteriorLine.Width > 0 && sweep < 359.99f)
                            using (var p = new Pen(ChartArea.InteriorLine.Color, ChartArea.InteriorLine.Width)) g.DrawPie(p, pie, start, sweep);
                        if (el.ShowValue && sweep > 20f)
                        {
                            double mid = (start + sweep / 2) * Math.PI / 180;
                            float rx = pie.Width * 0.3f, cx = pie.X + pie.Width / 2f, cy = pie.Y + pie.Height / 2f;
                            string text = el.YValue.ToString(CultureInfo.CurrentCulture);
                            SizeF ts = g.MeasureString(text, font);
                            g.DrawString(text, font, Brushes.Black, cx + rx * (float)Math.Cos(mid) - ts.Width / 2, cy + rx * (float)Math.Sin(mid) - ts.Height / 2);
                        }
                        start += sweep;
                    }
                }
            }

            if (ShadingEffect)
            {
                // A soft highlight towards the upper left gives the pie some depth.
                using (var path = new GraphicsPath())
                {
                    path.AddEllipse(pie);
                    using (var b = new PathGradientBrush(path))
                    {
                        b.CenterPoint = new PointF(pie.X + pie.Width * 0.35f, pie.Y + pie.Height * 0.3f);
                        b.CenterColor = Color.FromArgb(ShadingEffectMode == ShadingEffectMode.Two ? 110 : 70, Color.White);
                        b.SurroundColors = new[] { Color.FromArgb(0, Color.White) };
                        g.FillEllipse(b, pie);
                    }
                }
            }
        }
    }
}
