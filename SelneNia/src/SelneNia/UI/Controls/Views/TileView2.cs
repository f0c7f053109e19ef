/*
 * Draws one object as a fixed 285 by 63 pixel tile with a header, three status bars, two activity
 * icons, a progress bar and a toolbar. Initialize takes a record, its own rollup and its peers'
 * combined rollup. It works out the bar ratios, colours and icons, then asks for a full repaint.
 * UpdateProgress and Spin are fed by running jobs and invalidate only the progress or spinner
 * rectangle. OnPaint picks what to redraw from the clip rectangle. Brushes, the border pen and the
 * tooltip map are static, built once by the static constructor, rebuilt by UpdateColors and shared
 * by every tile. Toolbar clicks submit jobs to the central job manager or raise refocus requests.
 */
namespace SelneNia.UI.Controls.Views
{
    using DevComponents.DotNetBar;
    using DevComponents.DotNetBar.Rendering;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using SelneNia.Core;
    using SelneNia.Core.Util;
    using SelneNiaCore;
    using SelneNiaCore.DAL;

    using SelneNia.Properties;

    /// <summary>
    /// All layout rectangles below are in client coordinates of this fixed-size control, so moving
    /// an element means changing its rectangle and any union or hit test built from it.
    /// </summary>
    public class TileView2 : UserControl, IBaseView
    {
        /// <summary>
        /// Header text; Initialize sets it to the record's scoped name, at most 30 characters plus
        /// an ellipsis.
        /// </summary>
        private string _title;
        // The character representing the data.
        private Image _icon; // The icon representing the type and status bg for this object.
        /// <summary>
        /// Replaced by GetDefragImage each time _defragIconFrame changes, and drawn into
        /// _rectDefragIcon.
        /// </summary>
        private Image _iconDefrag; // The animated icon representing defrag state.
        private Image _iconAnalyze; // The animated icon representing analyze state.
        /// <summary>
        /// -1 selects the disabled image; Spin keeps it within 1 to 15 while a job runs.
        /// </summary>
        private Int32 _defragIconFrame; // Indicates the frame cycle for the defrag icon.
        /// <summary>
        /// -1 selects the disabled image; Spin keeps it within 1 to 16 while a job runs.
        /// </summary>
        private Int32 _analyzeIconFrame; // Indicates the frame cycle for the analyze icon.
        /// <summary>
        /// Ratios set by Initialize against the peer rollup; DrawStatusBars multiplies each by 18
        /// pixels, so 1.0 fills a bar.
        /// </summary>
        private Double _relativePages;
        private Double _relativeFrag;
        private Double _relativeDensity;
        /// <summary>
        /// Percent complete. Both 0 and 100 count as idle: Spin does nothing then, and
        /// UpdateProgress resets the spinners on the next start.
        /// </summary>
        private int _progress;
        /// <summary>
        /// Last job type reported; Spin animates the analyze icon for the three analyze types and
        /// the defrag icon for every other type.
        /// </summary>
        private ActionType _action;
        /// <summary>
        /// Header fill chosen by Colorize from the fragmentation level.
        /// </summary>
        private Color _colorFrag;
        /// <summary>
        /// Tooltip now attached to the tile body; OnMouseMove compares it by reference so the
        /// tooltip is only reassigned when the hovered component changes.
        /// </summary>
        private SuperTooltipInfo _activeTip;
        // View colors.
        private static Brush _brushTitleFont;
        /// <summary>
        /// Set by UpdateColors and used for _penBorder, so changing it alone has no visible effect
        /// until UpdateColors runs.
        /// </summary>
        private static Color _colorBorder;
        private static readonly SolidBrush _brushTitle = new SolidBrush(Color.FromArgb(226, 238, 255));
        /// <summary>
        /// One background gradient per fragmentation state. OnPaint indexes it with FragLevel cast
        /// to int, so the order must match that enum's numeric values.
        /// </summary>
        static private LinearGradientBrush[] _brushMain = null;
        /// <summary>
        /// Built once in the static constructor for the lighter top and darker bottom halves of the
        /// progress fill.
        /// </summary>
        private static readonly LinearGradientBrush _brushProgressTop;
        private static readonly LinearGradientBrush _brushProgressBottom;
        // Bounding rectangles for each element within _viewRect.
        private static readonly Rectangle _rectHeaderGroup = new Rectangle(0, 9, 281, 50);
        /// <summary>
        /// The four lower groups sit side by side at y 26 with height 30 inside the header group:
        /// status, active icons, progress and actions.
        /// </summary>
        private static readonly Rectangle _rectStatusGroup = new Rectangle(2, 26, 35, 30);
        private static readonly Rectangle _rectActiveGroup = new Rectangle(40, 26, 47, 30);
        private static readonly Rectangle _rectProgressGroup = new Rectangle(90, 26, 101, 30);
        private static readonly Rectangle _rectActionsGroup = new Rectangle(194, 26, 84, 30);
        /// <summary>
        /// Three 8 by 18 slots, in the order size, fragmentation, density; HitTest maps them to
        /// PeerSize, PeerFrag and PeerDensity in the same order.
        /// </summary>
        private static readonly Rectangle[] _rectStatusBars = { new Rectangle(5, 35, 8, 18), new Rectangle(15, 35, 8, 18), new Rectangle(25, 35, 8, 18) };
        /// <summary>
        /// Also the rectangle InvalidateProgress invalidates, which is how OnPaint recognises a
        /// progress-only repaint.
        /// </summary>
        static private Rectangle _rectProgressBar = new Rectangle(93, 35, 95, 18);
        /// <summary>
        /// Top (height 7, y 35 to 42) and bottom (height 11, y 42 to 53) together cover the
        /// 18-pixel bar height.
        /// </summary>
        private static readonly Rectangle _rectProgressBarTop = new Rectangle(93, 35, 95, 7);
        private static readonly Rectangle _rectProgressBarBottom = new Rectangle(93, 42, 95, 11);
        private static readonly Font _bigFont = new Font("Microsoft Sans Serif", 9.75f, GraphicsUnit.Point);
        /// <summary>
        /// Spans both icons: analyze at x 42 to 62 and defrag at 64 to 84. InvalidateSpinners
        /// invalidates exactly this area.
        /// </summary>
        static private Rectangle _rectSpinners = new Rectangle(42, 34, 42, 20);
        /// <summary>
        /// Set in the static constructor to the union of the progress bar and spinner rectangles.
        /// </summary>
        static private Rectangle _rectProgressAndSpinner;
        private static Rectangle _rectAnalyzeIcon = new Rectangle(42, 34, 20, 20);
        private static Rectangle _rectDefragIcon = new Rectangle(64, 34, 20, 20);

        // MouseHovering / Tool tips related stuff.
        protected static SuperTooltip _tipper = null;
        /// <summary>
        /// Filled once by InitializeTooltips. Every value HitTest can return other than None must
        /// be a key here, because OnMouseMove indexes the map directly.
        /// </summary>
        protected static Dictionary<ViewComponent, SuperTooltipInfo> _toolTipMap = null;
        /// <summary>
        /// Indicates which (if any) properia control the mouse is hovering over.
        /// </summary>
        protected enum ViewComponent
        {
            None, FragPercent, PageCount, PageDensity, PagesPerFrag, NumIndexes,
            CountAcceptable, CountCaution, CountCritical, CountUnknown, CountExcluded,
            NavigateToParent, NavigateToChild, Analyze, Defrag, Analyzing, Defragging,
            PeerFrag, PeerDensity, PeerSize
        }

        protected static Font _littleFont = new Font("Microsoft Sans Serif", 6.75f, GraphicsUnit.Point);
        /// <summary>
        /// Corner radius for DrawRoundRectangle; each corner arc uses twice this as its diameter.
        /// </summary>
        protected static float _arcRadius = 3.0f;
        protected static Pen _penBorder;
        protected static Color _colorCommonBackground;

        /// <summary>
        /// Set together by Initialize and null before it runs; OnPaint tests the record but indexes
        /// through the data, relying on the two being set as a pair.
        /// </summary>
        protected LinkedSDTIRecord _sourceRecord;
        protected RollupData _sourceData;

        /// <summary>
        /// Runs before the first tile is built, so the tooltip map and brushes exist when the
        /// instance constructor reads them.
        /// </summary>
        static TileView2()
        {
            // Union of (93,35,95,18) and (42,34,42,20) is (42,34,146,20), covering x 42 to 188 and
            // y 34 to 54.
            _rectProgressAndSpinner = Rectangle.Union(_rectProgressBar, _rectSpinners);

            _colorCommonBackground = Color.FromArgb(194, 217, 247);
            // Each gradient rectangle is one pixel larger all round than the area it fills, so the
            // fill lies wholly inside the gradient's own bounds.
            Rectangle rect = _rectProgressBarTop;
            rect.Inflate(1, 1);
            _brushProgressTop = new LinearGradientBrush(rect, Color.FromArgb(205, 255, 205), Color.FromArgb(156, 237, 172), LinearGradientMode.Vertical);
            rect = _rectProgressBarBottom;
            rect.Inflate(1, 1);
            _brushProgressBottom = new LinearGradientBrush(rect, Color.FromArgb(0, 210, 40), Color.FromArgb(28, 225, 51), LinearGradientMode.Vertical);

            // Must run before UpdateColors and before any instance constructor, which looks up the
            // four toolbar tips in _toolTipMap.
            InitializeTooltips();
            // Applies the skin saved in configuration at start-up.
            UpdateColors((eOffice2007ColorScheme)Cfg.GetE(typeof(eOffice2007ColorScheme), Cfg.Key.ViewCurrentSkin));
        }

        /// <summary>
        /// Rebuilds the static title brush, border pen and background gradients. All tiles share
        /// them, so a call restyles every tile on its next paint.
        /// </summary>
        public static void UpdateColors(eOffice2007ColorScheme scheme)
        {
            // The previous brush is disposed before it is replaced; on the first call from the
            // static constructor it is still null.
            if (_brushTitleFont != null)
            {
                _brushTitleFont.Dispose();
            }
            switch (scheme)
            {
                case eOffice2007ColorScheme.Blue:
                    _colorBorder = Color.FromArgb(101, 147, 207);
                    _colorCommonBackground = Color.FromArgb(194, 217, 247);
                    _brushTitleFont = new SolidBrush(Color.FromArgb(8, 55, 114));
                    break;
                case eOffice2007ColorScheme.Black:
                    _colorBorder = Color.FromArgb(101, 147, 207);
                    _colorCommonBackground = Color.FromArgb(194, 217, 247);
                    _brushTitleFont = new SolidBrush(Color.FromArgb(8, 55, 114));
                    break;
                case eOffice2007ColorScheme.Silver:
                    _colorBorder = Color.FromArgb(101, 147, 207);
                    _colorCommonBackground = Color.FromArgb(194, 217, 247);
                    _brushTitleFont = new SolidBrush(Color.FromArgb(8, 55, 114));
                    break;
                // Any other scheme keeps the border and background colours from the previous call
                // or the static initialiser.
                default:
                    _brushTitleFont = new SolidBrush(Color.FromArgb(8, 55, 114));
                    break;
            }

            // Null only on the first call; afterwards the old gradients are disposed before the
            // array is replaced.
            if (_brushMain != null)
            {
                foreach(LinearGradientBrush brush in _brushMain)
                {
                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                }
            }
            _brushMain = new LinearGradientBrush[5];
            // All five gradients share the header rectangle and end in the common background
            // colour, so each fades into the same colour at the bottom of the tile.
            _brushMain[0] = new LinearGradientBrush(_rectHeaderGroup, Color.LightBlue, _colorCommonBackground, LinearGradientMode.Vertical);
            _brushMain[1] = new LinearGradientBrush(_rectHeaderGroup, Color.LightCoral, _colorCommonBackground, LinearGradientMode.Vertical);
            _brushMain[2] = new LinearGradientBrush(_rectHeaderGroup, Color.Khaki, _colorCommonBackground, LinearGradientMode.Vertical);
            _brushMain[3] = new LinearGradientBrush(_rectHeaderGroup, Color.LightGreen, _colorCommonBackground, LinearGradientMode.Vertical);
            _brushMain[4] = new LinearGradientBrush(_rectHeaderGroup, Color.DimGray, _colorCommonBackground, LinearGradientMode.Vertical);

            if (_penBorder != null)
            {
                _penBorder.Dispose();
            }
            // The same pen outlines every rounded group, label, status bar and progress bar.
            _penBorder = new Pen(_colorBorder, 1.0f);
        }
        
        /// <summary>
        /// Sets a neutral state for an uninitialised tile. Initialize must run before the
        /// record-dependent members are usable: SourceRecord, Level and the job buttons.
        /// </summary>
        public TileView2()
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer lets OnPaint draw
            // everything into a buffer, without a separate background erase.
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.EnableNotifyMessage |
                     ControlStyles.OptimizedDoubleBuffer, true);
            
            InitializeComponent();

            // Move the toolbar over so not to be obscured by the progress bar and spinners.
            _toolBar.Location = new Point(195, 34);
            
            // Default header text until Initialize replaces it.
            _title = "SERVER";
            _icon = null;
            _relativePages = 0.0D;
            _relativeFrag = 0.0D;
            _relativeDensity = 0.0D;
            _progress = 0;
            _colorFrag = Color.LightCoral;
            _icon = null;
            // Frames are set to -1 before the next two lines so the images loaded are the disabled
            // ones.
            _defragIconFrame = -1;
            _analyzeIconFrame = -1;
            _iconDefrag = GetDefragImage();
            _iconAnalyze = GetAnalyzeImage();
            _activeTip = null;

            // Attaches the shared tooltips to the four toolbar items; Dispose removes these
            // associations again.
            _tipper.SetSuperTooltip(navInvestigateMyChildren, _toolTipMap[ViewComponent.NavigateToChild]);
            _tipper.SetSuperTooltip(navInvestigateMyParent, _toolTipMap[ViewComponent.NavigateToParent]);
            _tipper.SetSuperTooltip(toolAnalyze, _toolTipMap[ViewComponent.Analyze]);
            _tipper.SetSuperTooltip(toolDefrag, _toolTipMap[ViewComponent.Defrag]);
        }

        /// <summary>
        /// Maps the frame counter to a resource image: -1 gives the disabled image, any other value
        /// the numbered frame.
        /// </summary>
        private Image GetDefragImage()
        {
            if (_defragIconFrame == -1)
            {
                return Res.GetImage(typeof(Gfx_AnimDefrag), "DisabledDefrag");
            }
            return Res.GetImage(typeof(Gfx_AnimDefrag), String.Format("Frame_{0}", _defragIconFrame));
        }
        private Image GetAnalyzeImage()
        {
            if (_analyzeIconFrame == -1)
            {
                return Res.GetImage(typeof(Gfx_AnimAnalyze), "DefragInfoGet_Disabled");
            }
            return Res.GetImage(typeof(Gfx_AnimAnalyze), String.Format("DefragInfoGet_F{0}", _analyzeIconFrame));
        }

        /// <summary>
        /// Records job progress and the job type, then repaints only the progress bar and, when a
        /// new job starts, the spinners.
        /// </summary>
        public void UpdateProgress(int progressCount, ActionType action)
        {
            // Measured before _progress is overwritten. For example, going from 100 to 5 counts as
            // a fresh start, while going from 40 to 60 does not.
            bool wasIdle = (_progress == 0 || _progress == 100);
            _progress = progressCount;
            _action = action;

            // Reset the spinners if we are just beginning the process.
            if (wasIdle)
            {
                // Resetting to -1 means the next Spin call starts the animation at frame 1.
                _defragIconFrame = -1;
                _analyzeIconFrame = -1;
                InvalidateSpinners(false);
            }

            InvalidateProgress(false);
        }

        /// <summary>
        /// Moves the relevant activity icon on by one frame. It may be called from any thread and
        /// does nothing while the tile is idle.
        /// </summary>
        public void Spin()
        {
            // The idle check comes before marshalling, so idle calls never block on the UI thread.
            if (_progress == 0 || _progress == 100)
            {
                return;
            }

            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has re-entered Spin.
                Invoke(new Evt.GenericInvoke(Spin));
                return;
            }
        
            // Hidden tiles keep their current frame and are not repainted.
            if (_progress > 0 && Visible)
            {
                if (_action == ActionType.AnalyzeFast || 
                    _action == ActionType.AnalyzeThorough || 
                    _action == ActionType.AnalyzeThoroughSampled)
                {
                    // From -1 this gives (0 % 16) + 1 = 1; the result always stays between 1 and
                    // 16.
                    _analyzeIconFrame = Math.Max(_analyzeIconFrame, 0) % 16 + 1;
                    _iconAnalyze = GetAnalyzeImage();
                }
                else
                {
                    // From -1 this gives (0 % 15) + 1 = 1; the result always stays between 1 and
                    // 15.
                    _defragIconFrame = Math.Max(_defragIconFrame, 0) % 15 + 1;
                    _iconDefrag = GetDefragImage();
                }
                InvalidateSpinners(false);
            }
        }

        /// <summary>
        /// With forceUpdate the region is painted at once through Update. Every caller in this
        /// class passes false, leaving the repaint to the normal paint cycle.
        /// </summary>
        private void InvalidateSpinners(bool forceUpdate)
        {
            this.Invalidate(_rectSpinners);
            if (forceUpdate)
            {
                this.Update();
            }
        }

        private void InvalidateProgress(bool forceUpdate)
        {
            this.Invalidate(_rectProgressBar);
            if (forceUpdate)
            {
                this.Update();
            }
        }

        /// <summary>
        /// Chooses what to redraw from the clip rectangle. Spinner-only and progress-only
        /// invalidations redraw just those elements over the current state background. Any other
        /// clip redraws the whole tile.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Once again, priority is given to partial invalidations over full ones as we are
            // either updating the spinning icons or the progress bar while a job is progressing.
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Keep track of which brush we are using.
            LinearGradientBrush brush;

            // Determine the background colour we should be using.
            if (_sourceRecord != null)
            {
                // The header gradient index comes straight from the level's numeric value; an
                // unset record falls back to index 0.
                brush = _brushMain[(int)_sourceData.FragLevel];
            }
            else
            {
                // Fall back to the server hue.
                brush = _brushMain[0];
            }

            // Contains requires the whole clip to lie inside. If both areas are invalidated in the
            // same cycle, the clip grows to their union and the third branch paints both.
            if (_rectProgressBar.Contains(e.ClipRectangle))
            {
                DrawProgressBar(e.Graphics, brush);
            }
            else if (_rectSpinners.Contains(e.ClipRectangle))
            {
                DrawActionIcons(e.Graphics, brush);
            }
            else if (_rectProgressAndSpinner.Contains(e.ClipRectangle))
            {
                DrawProgressBar(e.Graphics, brush);
                DrawActionIcons(e.Graphics, brush);
            }
            else
            {
                // This is an invalidation of the entire view.
                DrawRoundRectangle(e.Graphics, _colorFrag, _colorCommonBackground, _rectHeaderGroup, true);
                // The title label is 16 pixels tall and centred on y 9, with the state icon drawn
                // to its left.
                DrawGroupedText(e.Graphics, _bigFont, _brushTitleFont, _brushTitle, _title, 16, _icon, 4, 9, 3);

                // Empty colours skip the fill, so each group gets only a rounded border.
                DrawRoundRectangle(e.Graphics, Color.Empty, Color.Empty, _rectStatusGroup, false);
                DrawGroupedText(e.Graphics, _littleFont, SystemBrushes.ControlText, brush, "Status", 11, null, 4, 26, 3);
                DrawStatusBars(e.Graphics, brush);

                DrawRoundRectangle(e.Graphics, Color.Empty, Color.Empty, _rectActiveGroup, false);
                DrawGroupedText(e.Graphics, _littleFont, SystemBrushes.ControlText, brush, "Active", 11, null, 41, 26, 3);
                DrawActionIcons(e.Graphics, brush);

                DrawRoundRectangle(e.Graphics, Color.Empty, Color.Empty, _rectProgressGroup, false);
                DrawGroupedText(e.Graphics, _littleFont, SystemBrushes.ControlText, brush, "Progress", 11, null, 92, 26, 3);
                DrawProgressBar(e.Graphics, brush);

                DrawRoundRectangle(e.Graphics, Color.Empty, Color.Empty, _rectActionsGroup, false);
                DrawGroupedText(e.Graphics, _littleFont, SystemBrushes.ControlText, brush, "Action", 11, null, 196, 26, 3);
            }

            // Raises the Paint event after the tile's own drawing.
            base.OnPaint(e);
        }

        /// <summary>
        /// Clears the spinner area with the state background before drawing the current frames, so
        /// the previous frame does not show through.
        /// </summary>
        private void DrawActionIcons(Graphics g, Brush b)
        {
            Rectangle r = _rectSpinners;
            r.Inflate(1, 1);
            g.FillRectangle(b, r);

            if (_iconAnalyze != null)
            {
                g.DrawImage(_iconAnalyze, _rectAnalyzeIcon);
            }
            if (_iconDefrag != null)
            {
                g.DrawImage(_iconDefrag, _rectDefragIcon);
            }
        }

        /// <summary>Draws the progress bar.</summary>
        /// <param name="g">The Graphics object to draw this element on.</param>
        private void DrawProgressBar(Graphics g, Brush b)
        {
            // Fill first, then the outline, so the border stays visible over the fill.
            FillProgressBar(g, b);
            g.DrawRectangle(_penBorder, _rectProgressBar);
        }

        /// <summary>Fills the progress bar.</summary>
        /// <param name="g">The Graphics object to draw this element on.</param>
        /// <param name="brushBackground">The background brush to use if the progress is less than 100.</param>
        private void FillProgressBar(Graphics g, Brush brushBackground)
        {
            // Prepare these other two rectangles, top and bottom for the progress bar gradient.
            Rectangle top = _rectProgressBarTop;
            // Rectangle is a struct, so these copies can be resized without changing the shared
            // static rectangles.
            Rectangle bottom = _rectProgressBarBottom;
            Rectangle background = _rectProgressBar;

            // Scale the width of the other two rectangles based on the % complete.
            top.Width = Convert.ToInt32((top.Width * _progress) / 100.0D);
            // With _progress at 50, 95 * 50 / 100 = 47.5, and Convert.ToInt32 rounds half to even,
            // giving 48 for both top and bottom.
            bottom.Width = Convert.ToInt32((bottom.Width * _progress) / 100.0D);

            // Use whatever remains of the width for the background.
            background.Width = background.Width - top.Width;
            // The background covers what remains to the right: in the 50% example it starts at x
            // 141 with width 47.
            background.X += top.Width;

            // Zero-width parts are skipped: at 0% only the background is filled, and at 100% only
            // the two gradient halves.
            if(ValidRect(top))
                g.FillRectangle(_brushProgressTop, top);
            if(ValidRect(bottom))
                g.FillRectangle(_brushProgressBottom, bottom);
            if(ValidRect(background))
                g.FillRectangle(brushBackground, background);
        }

        /// <summary>
        /// Keeps zero or negative sizes away from the fill and path calls.
        /// </summary>
        private static bool ValidRect(RectangleF r)
        {
            return r.Width > 0 && r.Height > 0;
        }

        /// <summary>Draws the status bars.</summary>
        /// <param name="g">The Graphics object to draw this element on.</param>
        /// <param name="brushBackground">The background brush to use when drawing.</param>
        private void DrawStatusBars(Graphics g, Brush brushBackground)
        {
            // Copies of the static slots, resized below to draw each bar from the bottom up.
            Rectangle rectBar1 = _rectStatusBars[0];
            Rectangle rectBar2 = _rectStatusBars[1];
            Rectangle rectBar3 = _rectStatusBars[2];

            // Outlines all three slots and fills them with the state background, then draws each
            // value bar over the fill.
            using (GraphicsPath c = new GraphicsPath())
            {
                c.AddRectangles(_rectStatusBars);

                g.FillRectangles(brushBackground, _rectStatusBars);
                g.DrawPath(_penBorder, c);

                // A ratio of 0.5 gives 9 pixels; the bar moves down by 18 - 9 = 9 to y 44, so it
                // rises from the slot's bottom edge.
                int y1 = Convert.ToInt32(18 * _relativePages);
                rectBar1.Offset(0, rectBar1.Height - y1);
                rectBar1.Height = y1;
                g.FillRectangle(Brushes.Blue, rectBar1);

                int y2 = Convert.ToInt32(18 * _relativeFrag);
                rectBar2.Offset(0, rectBar2.Height - y2);
                rectBar2.Height = y2;
                g.FillRectangle(Brushes.Blue, rectBar2);

                int y3 = Convert.ToInt32(18 * _relativeDensity);
                rectBar3.Offset(0, rectBar3.Height - y3);
                rectBar3.Height = y3;
                g.FillRectangle(Brushes.Blue, rectBar3);
            }
        }

        /// <summary>
        /// Draws text on a background. If image is not null, it is drawn to the near left of chosen text.
        /// </summary>
        private static void DrawGroupedText(Graphics g, Font f, Brush fontBrush, Brush backgroundBrush, 
            String text, int stringHeight, Image img, int x, int y, int radius)
        {
            // Draws a rounded label box sized to the measured text, plus room for an optional
            // icon.
            if (g != null)
            {

                SizeF size = g.MeasureString(text, f);
                Size sz = size.ToSize();
                // 18 pixels leave room for the 16-pixel image and a 2-pixel gap.
                int xImageOffset = (img == null ? 0 : 18);

                // The box is vertically centred on y. The title (y 9, height 16) gives top 1 and
                // height 17; a group label (y 26, height 11) gives top 21, because 11 / 2 is 5 in
                // integer division.
                Rectangle rect = new Rectangle(x, y - (stringHeight / 2), sz.Width + 2 + xImageOffset, stringHeight + 1);
                if (!ValidRect(rect))
                    return;

                using (GraphicsPath c = new GraphicsPath())
                {
                    // Adds the corners clockwise from top right, each a quarter arc of diameter
                    // radius * 2, then closes the outline.
                    c.AddArc(rect.Right - radius * 2, rect.Top, radius * 2, radius * 2, 270, 90);
                    c.AddArc(rect.Right - radius * 2, rect.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);
                    c.AddArc(rect.Left, rect.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);
                    c.AddArc(rect.Left, rect.Top, radius * 2, radius * 2, 180, 90);
                    c.CloseFigure();

                    if (backgroundBrush != null)
                    {
                        g.FillPath(backgroundBrush, c);
                    }

                    g.DrawPath(_penBorder, c);

                    // Only the 16-pixel title text is nudged down by one pixel.
                    g.DrawString(text, f, fontBrush, x + 1 + xImageOffset, y - (stringHeight / 2) + (stringHeight == 16 ? 1 : 0));
                    if (img != null)
                    {
                        g.DrawImage(img, x + 1, rect.Top + 1, 16, 16);
                    }
                }
            }
        }

        // Drawing functions.
        protected static void DrawRoundRectangle(Graphics graphics, Color fillColor1, Color fillColor2, RectangleF bounds, bool drawShadow)
        {
            // Draws a rounded rectangle with an optional drop shadow and fill. The border is
            // always drawn, using the shared pen.
            if (graphics != null && ValidRect(bounds))
            {
                // Create a graphics path with four rounded corners.
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddArc(bounds.Right - (_arcRadius * 2.0f), bounds.Top, _arcRadius * 2.0f, _arcRadius * 2.0f, 270, 90);
                    path.AddArc(bounds.Right - (_arcRadius * 2.0f), bounds.Bottom - (_arcRadius * 2.0f), _arcRadius * 2.0f, _arcRadius * 2.0f, 0, 90);
                    path.AddArc(bounds.Left, bounds.Bottom - (_arcRadius * 2.0f), _arcRadius * 2.0f, _arcRadius * 2.0f, 90, 90);
                    path.AddArc(bounds.Left, bounds.Top, _arcRadius * 2.0f, _arcRadius * 2.0f, 180, 90);
                    path.CloseFigure();

                    // Optionally fill a drop shadow.
                    if (drawShadow)
                    {
                        // Create an offset graphics path with four rounded corners.
                        using (GraphicsPath path2 = new GraphicsPath())
                        {
                            // The shadow is offset 3 pixels right and down and is filled before
                            // the main shape, so only its offset edge stays visible.
                            RectangleF rect2 = bounds;
                            rect2.Offset(3.0f, 3.0f);
                            path2.AddArc(rect2.Right - (_arcRadius * 2.0f), rect2.Top, _arcRadius * 2.0f, _arcRadius * 2.0f, 270, 90);
                            path2.AddArc(rect2.Right - (_arcRadius * 2.0f), rect2.Bottom - (_arcRadius * 2.0f), _arcRadius * 2.0f, _arcRadius * 2.0f, 0, 90);
                            path2.AddArc(rect2.Left, rect2.Bottom - (_arcRadius * 2.0f), _arcRadius * 2.0f, _arcRadius * 2.0f, 90, 90);
                            path2.AddArc(rect2.Left, rect2.Top, _arcRadius * 2.0f, _arcRadius * 2.0f, 180, 90);
                            path2.CloseFigure();
                            graphics.FillPath(Brushes.DimGray, path2);
                        }
                    }
                    
                    // Optionally fill a solid or gradient background.
                    if(fillColor1 != Color.Empty)
                    {
                        // fillColor1 Empty means no fill at all. A single colour gives a solid
                        // fill, and two colours give a vertical gradient over bounds.
                        if (fillColor2 == Color.Empty)
                        {
                            using (SolidBrush s = new SolidBrush(fillColor1))
                            {
                                graphics.FillPath(s, path);
                            }
                        }
                        else
                        {
                            using (LinearGradientBrush b = new LinearGradientBrush(bounds, fillColor1, fillColor2, LinearGradientMode.Vertical))
                            {
                                graphics.FillPath(b, path);
                            }
                        }
                    }
                    
                    graphics.DrawPath(_penBorder, path);
                }
            }
        }

        /// <summary>
        /// Shared by the three analyze sub-items; the sender picks the analysis type.
        /// </summary>
        private void analyze_Click(object sender, EventArgs e)
        {
            ActionType type;
            if (sender == btnFast)
            {
                type = SelneNiaCore.DAL.ActionType.AnalyzeFast;
            }
            else if (sender == btnThoroughSampled)
            {
                type = SelneNiaCore.DAL.ActionType.AnalyzeThoroughSampled;
            }
            else
            {
                // Reached by btnThoroughDetailed, and by any other sender.
                type = SelneNiaCore.DAL.ActionType.AnalyzeThorough;
            }
            SelneNiaCore.CoreGlobals.CentralJobManager.SubmitJob(type, SourceRecord);
        }

        /// <summary>
        /// Asks for the focus to move to this record's children; OnDoubleClick also calls it, with
        /// null arguments.
        /// </summary>
        private void toolDrillIntoAllChildren_Click(object sender, EventArgs e)
        {
            Evt.ObjectRefocusRequest_Notify(new Evt.ObjectFocusRequestDetail(SourceRecord, Evt.ObjectFocusHint.Child));
        }

        /// <summary>
        /// Shared by the three defrag sub-items; the sender picks the defrag type.
        /// </summary>
        private void toolAnalyzeAndDefrag_Click(object sender, EventArgs e)
        {
            ActionType type;
            if (sender == btnReorganize)
            {
                type = SelneNiaCore.DAL.ActionType.Reorganize;
            }
            else if (sender == btnRebuildOnline)
            {
                type = SelneNiaCore.DAL.ActionType.RebuildOnline;
            }
            else
            {
                // Reached by btnRebuildOffline, and by any other sender.
                type = SelneNiaCore.DAL.ActionType.Rebuild;
            }
            SelneNiaCore.CoreGlobals.CentralJobManager.SubmitJob(type, SourceRecord);
        }

        private void toolDrillIntoParent_Click(object sender, EventArgs e)
        {
            // Unlike the child request, no record is passed, only the Parent hint.
            Evt.ObjectRefocusRequest_Notify(new Evt.ObjectFocusRequestDetail(null, Evt.ObjectFocusHint.Parent));
        }

        /// <summary>
        /// Builds the shared tooltip component and the map from view components to tips, once for
        /// all tiles.
        /// </summary>
        private static void InitializeTooltips()
        {
            _toolTipMap = new Dictionary<ViewComponent, SuperTooltipInfo>();
            _tipper = new SuperTooltip();
            _tipper.PositionBelowControl = false;
            SuperTooltipInfo sInfo = new SuperTooltipInfo("", 
                "Analyzing", "Indicates when SQL defrag manager is analyzing objects.", 
                Gfx_AnimAnalyze.DefragInfoGet_F1, null, eTooltipColor.Default, false, true, new Size());
            // The keys added here must cover every non-None value HitTest returns, plus the four
            // toolbar keys the constructor reads.
            _toolTipMap.Add(ViewComponent.Analyzing, sInfo);

            sInfo = new SuperTooltipInfo("",
                "Defragmenting", "Indicates when SQL defrag manager is actively defragmenting objects.",
                Gfx_Shell._48_streak, null, eTooltipColor.Default, false, true, new Size());
            _toolTipMap.Add(ViewComponent.Defragging, sInfo);

            sInfo = new SuperTooltipInfo("",
                "Relative Size", "This indicates the relative size of this object (number of pages) in comparison to its peers at the same level.",
                null, Gfx_ViewDetails.Pages1, eTooltipColor.Default, false, true, new Size());
            _toolTipMap.Add(ViewComponent.PeerSize, sInfo);

            sInfo = new SuperTooltipInfo("", 
                "Relative Page Density", "This indicates the relative page density of this object in comparison to its peers at the same level.\r\n\r\nThis value is only available if you perform a Thorough Analysis.", 
                null, Gfx_ViewDetails._16_PageDensity, eTooltipColor.Default);
            _toolTipMap.Add(ViewComponent.PeerDensity, sInfo);

            sInfo = new SuperTooltipInfo("", 
                "Relative Fragmentation", "This indicates the relative fragmentation of this object in comparison to its peers at the same level.",
                null, Gfx_ViewDetails.FragNess, eTooltipColor.Default, false, true, new Size());
            _toolTipMap.Add(ViewComponent.PeerFrag, sInfo);

            // The four toolbar tips are attached to buttons by the constructor rather than chosen
            // through HitTest.
            _toolTipMap.Add(ViewComponent.NavigateToChild,
                new SuperTooltipInfo("View Children", "View Children", "Click to investigate the children of this object in more detail.",
                Gfx_MDIFragmentExplorer._48_DrillIn, null, eTooltipColor.Default, false, true, new Size()));
            _toolTipMap.Add(ViewComponent.NavigateToParent,
                new SuperTooltipInfo("", "View Parent", "Click to investigate the parent of this object in more detail.",
                Gfx_MDIFragmentExplorer._48_DrillUp, null, eTooltipColor.Default, false, true, new Size()));
            _toolTipMap.Add(ViewComponent.Analyze,
                new SuperTooltipInfo("", "Analyze", "Analyze this object and its children.",
                Gfx_AnimAnalyze.DefragInfoGet_F1, null, eTooltipColor.Default, false, true, new Size()));
            _toolTipMap.Add(ViewComponent.Defrag,
                new SuperTooltipInfo("", "Defragment", "Defragment this object and its children.", 
                Gfx_Shell._48_streak, null, eTooltipColor.Default, false, true, new Size()));
        }

        /// <summary>
        /// Tests the given point for intersection against the status bars and the action icons.
        /// </summary>
        /// <param name="pt">The point to test.</param>
        /// <returns>The ViewComponent the mouse is hovering over or None.</returns>
        protected virtual ViewComponent HitTest(Point pt)
        {
            // The five rectangles do not overlap, so at most one test can match. An override that
            // returns other components must also add them to _toolTipMap.
            if (_rectStatusBars[0].Contains(pt))
            {
                return ViewComponent.PeerSize;
            }
            if (_rectStatusBars[1].Contains(pt))
            {
                return ViewComponent.PeerFrag;
            }
            if (_rectStatusBars[2].Contains(pt))
            {
                return ViewComponent.PeerDensity;
            }
            if (_rectAnalyzeIcon.Contains(pt))
            {
                return ViewComponent.Analyzing;
            }
            if (_rectDefragIcon.Contains(pt))
            {
                return ViewComponent.Defragging;
            }
            return ViewComponent.None;
        }

        /// <summary>
        /// Asks Windows, through TrackMouseEvent with TME_HOVER, to post a hover message to this
        /// control's window once the mouse rests.
        /// </summary>
        private void StartTracking()
        {
            Core.Util.MouseHover.TRACKMOUSEEVENT tme = new Core.Util.MouseHover.TRACKMOUSEEVENT();
                    tme.dwFlags = Core.Util.MouseHover.TME_HOVER;
            // TrackMouseEvent requires cbSize to hold the structure size.
            tme.cbSize = Marshal.SizeOf(tme);
            tme.hwndTrack = this.Handle;
            Core.Util.MouseHover.TrackMouseEvent(ref tme);
        }
        
        /// <summary>
        /// Initializes the view for the given object and summary data.
        /// </summary>
        /// <param name="item">The object to represent.</param>
        /// <param name="itemData">Object specific summary data.</param>
        /// <param name="combinedPeerData">group data to use in point of reference.</param>
        public virtual void Initialize(LinkedSDTIRecord item, RollupData itemData, RollupData combinedPeerData)
        {
            // Layout is suspended while the toolbar items change state; the matching ResumeLayout
            // comes just before the final Invalidate.
            SuspendLayout();

            // Both must be assigned first, because SetStateBackgroundImage and OnPaint read them.
            _sourceRecord = item;
            _sourceData = itemData;

            // SQL 2000 does not support checksum or use the new paramaters, therefore it is neccessary
            // to disable these analyze types if we are dealing with SQL 2000.
            if (item.ServerVersion == ServerVersionType.SQL2005 ||
                item.ServerVersion == ServerVersionType.SQL2008 ||
                item.ServerVersion == ServerVersionType.SQL2012)
            {
                // Sampled thorough analysis is enabled only for the three listed server versions;
                // any other version disables it.
                btnThoroughSampled.Enabled = true;
            }
            else
            {
                btnThoroughSampled.Enabled = false;
            }

            if (item.ServerVersion == ServerVersionType.SQL2005 ||
                item.ServerVersion == ServerVersionType.SQL2008 ||
                item.ServerVersion == ServerVersionType.SQL2012)
            {
                if ((item.EngineEdition == EngineEdition.Enterprise) &&
                    !item.IsPartition())
                {
                    // Online rebuild also needs one of those versions, the Enterprise
                    // edition (which Developer editions report), and a record that is not a partition.
                    btnRebuildOnline.Enabled = true;
                }
                else
                {
                    btnRebuildOnline.Enabled = false;
                }
            }
            else
            {
                btnRebuildOnline.Enabled = false;
            }

            // The clustered prefix is added before truncation, so it counts towards the 30
            // characters.
            _title = item.ScopedName;

            // Display a [C] next to a clustered index.
            if(item.IsIndex() && item.IsClustered)
            {
                _title = "[C] " + _title;
            }

            // A 40-character name keeps its first 30 characters plus "...", 33 in all.
            if (_title.Length > 30)
            {
                _title = String.Format("{0}...", _title.Substring(0, 30));
            }

            // Relative page counts.
            long totalPages = combinedPeerData.CountPages;            
            // Peer totals are the reference for all three bars.
            double totalFrag = combinedPeerData.AvgFragPercent;
            double totalDensity = combinedPeerData.AvgPageDensity;

            long itemPages = itemData.CountPages;

            double relativePageCount;
            // With no peer pages, 0.001 is used; 18 * 0.001 rounds to a zero-height size bar.
            if (totalPages > 0)
            {
                relativePageCount = (double)itemPages / (double)totalPages;
            }
            else
            {
                relativePageCount = 0.001d;
            }

            _relativePages = relativePageCount;
            if (totalFrag > 0)
            {
                // For example, 200 of 1000 pages gives 0.2; with the item at 30% fragmentation
                // against a peer average of 20%, the ratio is 0.2 * 30 / 20 = 0.3.
                _relativeFrag = relativePageCount * itemData.AvgFragPercent / totalFrag;
            }
            else
            {
                _relativeFrag = 0.0D;
            }

            if (totalDensity > 0)
            {
                // Density follows the same pattern, weighting the item's share of pages by its
                // density against the peer average.
                _relativeDensity = relativePageCount * itemData.AvgPageDensity / totalDensity;
            }
            else
            {
                _relativeDensity = 0.0d;
            }
            
            // A reused tile drops any earlier job state: disabled icons and zero progress.
            _defragIconFrame = -1;
            _analyzeIconFrame = -1;
            _iconAnalyze = GetAnalyzeImage();
            _iconDefrag = GetDefragImage();
            _progress = 0;
            // Must follow the assignments above, since it reads _sourceRecord and _sourceData.
            SetStateBackgroundImage();
            Colorize(itemData.FragLevel);
            
            ResumeLayout();
            // A full invalidation falls through to OnPaint's whole-tile branch.
            Invalidate();
        }

        /// <summary>
        /// Header fill per level; these are the same colours as the _brushMain gradients, so header
        /// and body match.
        /// </summary>
        private void Colorize(FragLevel level)
        {
            switch (level)
            {
                case FragLevel.Acceptable:
                    _colorFrag = Color.LightGreen;
                    break;
                case FragLevel.Caution:
                    _colorFrag = Color.Khaki;
                    break;
                case FragLevel.Critical:
                    _colorFrag = Color.LightCoral;
                    break;
                case FragLevel.Unknown:
                    _colorFrag = Color.DimGray;
                    break;
                default:
                    _colorFrag = Color.LightBlue;
                    break;
            }
        }

        /// <summary>
        /// Checked in the order server, database, table; every other record type gets the index
        /// letter.
        /// </summary>
        private void SetStateBackgroundImage()
        {
            if (_sourceRecord.IsServer())
            {
                _icon = Gfx.IntelligentOverlay("S", _sourceData.FragLevel);
            }
            else if (_sourceRecord.IsDatabase())
            {
                _icon = Gfx.IntelligentOverlay("D", _sourceData.FragLevel);
            }
            else if (_sourceRecord.IsTable())
            {
                _icon = Gfx.IntelligentOverlay("T", _sourceData.FragLevel);
            }
            else
            {
                _icon = Gfx.IntelligentOverlay("I", _sourceData.FragLevel);
            }
        }

        public LinkedSDTIRecord SourceRecord { get { return _sourceRecord; } }
        
        public RollupData SourceData { get { return _sourceData; } }
        
        /// <summary>
        /// Reads _sourceData, so it needs Initialize to have run first.
        /// </summary>
        public FragLevel Level { get { return _sourceData.FragLevel; } }

        /// <summary>
        /// Shows the tooltip for the hovered status bar or activity icon and drops it when the
        /// mouse leaves them.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            ViewComponent sectionOver = HitTest(new Point(e.X, e.Y));
            if (sectionOver != ViewComponent.None)
            {
                if (_activeTip != _toolTipMap[sectionOver])
                {
                    // The mouse is hovering over a new area, update the current tip.
                    _activeTip = _toolTipMap[sectionOver];

                    // Attaches the tip to the whole control, then starts hover tracking so Windows
                    // reports when the mouse rests.
                    _tipper.SetSuperTooltip(this, _toolTipMap[sectionOver]);
                    
                    StartTracking();
                }
            }
            else if (_activeTip != null)
            {
                // Moving off every component hides the tip and detaches it, so plain parts of the
                // tile show no tooltip.
                _activeTip = null;
                _tipper.HideTooltip();
                _tipper.SetSuperTooltip(this, null);
            }
            
            base.OnMouseMove(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // Double-clicking drills into children only when the child button is enabled.
            if (EnableChildLink)
            {
                toolDrillIntoAllChildren_Click(null, null);
            }
        }

        /// <summary>Indicates if the Child Link should be enabled.</summary>
        public bool EnableChildLink
        {
            // Backed by the toolbar button's Enabled state, which also gates OnDoubleClick.
            get { return navInvestigateMyChildren.Enabled; }
            set { navInvestigateMyChildren.Enabled = value; }
        }
        /// <summary>Indicates if the Parent Link should be enabled.</summary>
        public bool EnableParentLink
        {
            get { return navInvestigateMyParent.Enabled; }
            set { navInvestigateMyParent.Enabled = value; }
        }

        /// <summary>
        /// Besides the usual component disposal, removes this tile's toolbar items from the static
        /// _tipper, which outlives any single tile.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && navInvestigateMyParent != null && _tipper != null)
            {
                _tipper.SetSuperTooltip(navInvestigateMyParent, null);
            }
            if (disposing && navInvestigateMyChildren != null && _tipper != null)
            {
                _tipper.SetSuperTooltip(navInvestigateMyChildren, null);
            }
            if (disposing && toolAnalyze != null && _tipper != null)
            {
                _tipper.SetSuperTooltip(toolAnalyze, null);
            }
            if (disposing && toolDefrag != null && _tipper != null)
            {
                _tipper.SetSuperTooltip(toolDefrag, null);
            }
            if (disposing && _tipper != null)
            {
                _tipper.SetSuperTooltip(this, null);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style components; only the four top-level toolbar items get tooltips.
        /// </summary>
        private IContainer components;
        private Bar _toolBar;
        private ButtonItem navInvestigateMyChildren;
        private ButtonItem navInvestigateMyParent;
        private ButtonItem toolAnalyze;
        private ButtonItem btnFast;
        private ButtonItem btnThoroughSampled;
        private ButtonItem toolDefrag;
        private ButtonItem btnReorganize;
        private ButtonItem btnRebuildOffline;
        private ButtonItem btnThoroughDetailed;
        private ButtonItem btnRebuildOnline;

        /// <summary>
        /// Builds the toolbar: child and parent navigation buttons, plus analyze and defrag
        /// drop-downs whose sub-items share one click handler each. The toolbar's location set here
        /// is replaced by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TileView2));
            this._toolBar = new Bar();
            this.navInvestigateMyChildren = new ButtonItem();
            this.navInvestigateMyParent = new ButtonItem();
            this.toolAnalyze = new ButtonItem();
            this.btnFast = new ButtonItem();
            this.btnThoroughSampled = new ButtonItem();
            this.btnThoroughDetailed = new ButtonItem();
            this.toolDefrag = new ButtonItem();
            this.btnReorganize = new ButtonItem();
            this.btnRebuildOffline = new ButtonItem();
            this.btnRebuildOnline = new ButtonItem();
            ((ISupportInitialize)(this._toolBar)).BeginInit();
            this.SuspendLayout();
            // _toolBar
            this._toolBar.BackColor = Color.Transparent;
            this._toolBar.FadeEffect = true;
            this._toolBar.Items.AddRange(new BaseItem[] {
            this.navInvestigateMyChildren,
            this.navInvestigateMyParent,
            this.toolAnalyze,
            this.toolDefrag});
            this._toolBar.Location = new Point(0, 25);
            this._toolBar.Name = "_toolBar";
            this._toolBar.RoundCorners = false;
            this._toolBar.Size = new Size(85, 23);
            this._toolBar.Style = eDotNetBarStyle.Office2007;
            this._toolBar.TabIndex = 4;
            this._toolBar.TabStop = false;
            // 
            // navInvestigateMyChildren
            // 
            this.navInvestigateMyChildren.BeginGroup = true;
            this.navInvestigateMyChildren.Image = ((Image)(resources.GetObject("navInvestigateMyChildren.Image")));
            this.navInvestigateMyChildren.ImageFixedSize = new Size(11, 16);
            this.navInvestigateMyChildren.ImagePaddingHorizontal = 4;
            this.navInvestigateMyChildren.ImagePaddingVertical = 4;
            this.navInvestigateMyChildren.Name = "navInvestigateMyChildren";
            this.navInvestigateMyChildren.SubItemsExpandWidth = 9;
            this.navInvestigateMyChildren.Click += new EventHandler(this.toolDrillIntoAllChildren_Click);
            // 
            // navInvestigateMyParent
            // 
            this.navInvestigateMyParent.Image = ((Image)(resources.GetObject("navInvestigateMyParent.Image")));
            this.navInvestigateMyParent.ImageFixedSize = new Size(11, 16);
            this.navInvestigateMyParent.ImagePaddingHorizontal = 4;
            this.navInvestigateMyParent.ImagePaddingVertical = 4;
            this.navInvestigateMyParent.Name = "navInvestigateMyParent";
            this.navInvestigateMyParent.SubItemsExpandWidth = 9;
            this.navInvestigateMyParent.Click += new EventHandler(this.toolDrillIntoParent_Click);
            // 
            // toolAnalyze
            // 
            this.toolAnalyze.AutoExpandOnClick = true;
            this.toolAnalyze.ButtonStyle = eButtonStyle.ImageAndText;
            this.toolAnalyze.Image = Gfx_MDIFragmentExplorer.analyze;
            this.toolAnalyze.ImageFixedSize = new Size(16, 16);
            this.toolAnalyze.ImagePaddingHorizontal = 4;
            this.toolAnalyze.ImagePaddingVertical = 0;
            this.toolAnalyze.Name = "toolAnalyze";
            this.toolAnalyze.SubItems.AddRange(new BaseItem[] {
            this.btnFast,
            this.btnThoroughSampled,
            this.btnThoroughDetailed});
            this.toolAnalyze.Text = "<expand/>";
            // 
            // btnFast
            // 
            this.btnFast.Image = Gfx_MDIFragmentExplorer.analyze;
            this.btnFast.ImagePaddingHorizontal = 8;
            this.btnFast.Name = "btnFast";
            this.btnFast.Text = "Fast";
            this.btnFast.Click += new EventHandler(this.analyze_Click);
            // 
            // btnThoroughSampled
            // 
            this.btnThoroughSampled.Image = Gfx_MDIFragmentExplorer.analyze_with_lock;
            this.btnThoroughSampled.ImagePaddingHorizontal = 8;
            this.btnThoroughSampled.Name = "btnThoroughSampled";
            this.btnThoroughSampled.Text = "Thorough - Sampled (2005 and later)";
            this.btnThoroughSampled.Click += new EventHandler(this.analyze_Click);
            // 
            // btnThoroughDetailed
            // 
            this.btnThoroughDetailed.Image = global::SelneNia.Properties.Resources.analyze_with_lock;
            this.btnThoroughDetailed.ImagePaddingHorizontal = 8;
            this.btnThoroughDetailed.Name = "btnThoroughDetailed";
            this.btnThoroughDetailed.Text = "Thorough - Detailed";
            this.btnThoroughDetailed.Click += new EventHandler(this.analyze_Click);
            // 
            // toolDefrag
            // 
            this.toolDefrag.AutoExpandOnClick = true;
            this.toolDefrag.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.toolDefrag.Image = ((Image)(resources.GetObject("toolDefrag.Image")));
            this.toolDefrag.ImageFixedSize = new Size(16, 16);
            this.toolDefrag.ImagePaddingHorizontal = 4;
            this.toolDefrag.ImagePaddingVertical = 0;
            this.toolDefrag.Name = "toolDefrag";
            this.toolDefrag.SubItems.AddRange(new BaseItem[] {
            this.btnReorganize,
            this.btnRebuildOffline,
            this.btnRebuildOnline});
            this.toolDefrag.Text = "<expand/>";
            // 
            // btnReorganize
            // 
            this.btnReorganize.Image = ((Image)(resources.GetObject("btnReorganize.Image")));
            this.btnReorganize.ImagePaddingHorizontal = 8;
            this.btnReorganize.Name = "btnReorganize";
            this.btnReorganize.Text = "Reorganize";
            this.btnReorganize.Click += new EventHandler(this.toolAnalyzeAndDefrag_Click);
            // 
            // btnRebuildOffline
            // 
            this.btnRebuildOffline.Image = global::SelneNia.Properties.Resources.defrag_with_lock;
            this.btnRebuildOffline.ImagePaddingHorizontal = 8;
            this.btnRebuildOffline.Name = "btnRebuildOffline";
            this.btnRebuildOffline.Text = "Rebuild";
            this.btnRebuildOffline.Click += new EventHandler(this.toolAnalyzeAndDefrag_Click);
            // 
            // btnRebuildOnline
            // 
            this.btnRebuildOnline.Image = global::SelneNia.Properties.Resources.defrag_with_lock;
            this.btnRebuildOnline.ImagePaddingHorizontal = 8;
            this.btnRebuildOnline.Name = "btnRebuildOnline";
            this.btnRebuildOnline.Text = "Rebuild (Online)";
            this.btnRebuildOnline.Click += new EventHandler(this.toolAnalyzeAndDefrag_Click);
            // 
            // TileView2
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this._toolBar);
            this.Name = "TileView2";
            this.Size = new Size(285, 63);
            ((ISupportInitialize)(this._toolBar)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the control's own Name.
        /// </summary>
        string IBaseView.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
