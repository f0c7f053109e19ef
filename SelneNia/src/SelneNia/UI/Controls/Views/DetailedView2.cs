/*
 * Paints a fixed-size detail tile for a server, database, table or index record. The tile shows a
 * rounded panel, a severity background, a pie chart, and icon-and-text pairs for fragmentation,
 * page count, pages per fragment, page density, index count and per-status counts. Initialize
 * turns rollup data into display strings, then picks icons, the background and the chart, so
 * OnPaint only draws cached strings and images. The static rectangles are shared by all tiles and
 * used both for drawing and by HitTest. HitTest maps a point to the ViewComponent whose tooltip
 * the static constructor registers once.
 */
namespace SelneNia.UI.Controls.Views
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.Windows.Forms;
    using dotnetCHARTING.WinForms;
    using DevComponents.DotNetBar;
    using Gfx;
    using Res = Core.Res;
    using SelneNiaCore;
    using SelneNiaCore.DAL;
    
    public class DetailedView2 : TileView2
    {
        #region Statics

        /// <summary>
        /// One chart engine, sized 125 by 125, is shared by every tile; SetChartImage renders each
        /// tile's pie through it.
        /// </summary>
        private static readonly Chart _chartEngine;
        /// <summary>
        /// The panel sits below the header starting at y=65, the same offset OnPaint uses for the
        /// background image.
        /// </summary>
        private static readonly Rectangle _rectDetails = new Rectangle(0, 65, 281, 140);
        /// <summary>
        /// Icon rectangles form two columns: metrics at x=141 and status counts at x=220, with rows
        /// 26 pixels apart from y=73. OnPaint draws each label 21 pixels right of its icon and 2
        /// pixels lower, e.g. 141+21=162 and 73+2=75.
        /// </summary>
        private static Rectangle _rectNumIndexesPic;
        private static Rectangle _rectAvgFragPic;
        private static Rectangle _rectPageCountPic;
        private static Rectangle _rectPagesPerFragPic;
        private static Rectangle _rectAvgPageDensityPic;
        private static Rectangle _rectCountAcceptablePic;
        private static Rectangle _rectCountCautionPic;
        private static Rectangle _rectCountCriticalPic;
        private static Rectangle _rectCountUnknownPic;
        private static Rectangle _rectCountExcludedPic;
        private static readonly Image _imgFragPercent = Gfx_ViewDetails.FragNess;
        private static readonly Image _imgPageCount = Gfx_ViewDetails.Pages1;
        private static readonly Image _imgPageDensity = Gfx_ViewDetails._16_PageDensity;
        private static readonly Image _imgPagesPerFrag = Gfx_ViewDetails._16_PagePerFrag;
        private static readonly Image _imgIndexCount = Gfx_ViewDetails.NumIndexes;
        /// <summary>
        /// Parses the hex digits after the "U+" prefix into a code point and turns it into a
        /// one-character string, which is placed before the page count when only unknown-status
        /// items exist.
        /// </summary>
        private static readonly string _nearlyEqual = (char.ToString((char)int.Parse("U+2248".Substring(2), NumberStyles.HexNumber)));
        #endregion

        #region Fields
        /// <summary>
        /// Owned by this tile: SetChartImage disposes the previous chart before replacing it.
        /// </summary>
        private Image _imgChart;
        /// <summary>
        /// Taken from the severity image cache; the tile never disposes it.
        /// </summary>
        private Image _imgBackground;

        /// <summary>
        /// These stay null until SetIcons loads them, and OnPaint draws them only when
        /// _drawChildCounts is true, which SetIcons sets only after loading them.
        /// </summary>
        private Image _imgUnknown;
        private Image _imgExcluded;
        private Image _imgAcceptable;
        private Image _imgCaution;
        private Image _imgCritical;

        /// <summary>
        /// Both flags are set only by SetIcons and decide which optional rows OnPaint draws.
        /// </summary>
        private bool _drawIndexCount;
        private bool _drawChildCounts;

        private string _fragPercent;
        private string _pageCount;
        private string _pageDensity;
        private string _pagesPerFrag;
        private string _indexCount;

        private string _countUnknown;
        private string _countExcluded;
        private string _countAcceptable;
        private string _countCaution;
        private string _countCritical;

        private IContainer components;
        #endregion
        #region Cctor
        /// <summary>
        /// Builds the shared chart engine and rectangles and registers tooltips once per type
        /// rather than once per tile.
        /// </summary>
        static DetailedView2()
        {
            _chartEngine = Core.Chrt.GenerateChartEngine(125, 125);

            _rectAvgFragPic = new Rectangle(141, 73, 16, 16);
            _rectPageCountPic = new Rectangle(141, 99, 16, 16);
            _rectPagesPerFragPic = new Rectangle(141, 125, 16, 16);
            _rectAvgPageDensityPic = new Rectangle(141, 151, 16, 16);
            _rectNumIndexesPic = new Rectangle(141, 177, 16, 16);


            _rectCountExcludedPic = new Rectangle(220, 73, 16, 16);
            _rectCountUnknownPic = new Rectangle(220, 99, 16, 16);
            _rectCountAcceptablePic = new Rectangle(220, 125, 16, 16);
            _rectCountCautionPic = new Rectangle(220, 151, 16, 16);
            _rectCountCriticalPic = new Rectangle(220, 177, 16, 16);

            InitializeTooltips();
        }
        #endregion
        #region Ctor
        public DetailedView2()
        {
            InitializeComponent();

            _drawIndexCount = false;
            _drawChildCounts = false;

            // A chained assignment gives every display string "?" so a tile painted before
            // Initialize shows placeholders instead of null text.
            _fragPercent =
            _pageCount =
            _pageDensity =
            _pagesPerFrag =
            _indexCount =

            _countUnknown =
            _countExcluded =
            _countAcceptable =
            _countCaution =
            _countCritical = "?";
        }

        #endregion
        #region Methods
        #region Protected
        /// <summary>
        /// Only the 16x16 icon rectangles are tested, not the text beside them; any other point
        /// falls through to the base hit test. The rectangles do not overlap, so the order of
        /// checks does not change the result.
        /// </summary>
        protected override ViewComponent HitTest(Point pt)
        {
            if (_rectAvgFragPic.Contains(pt)) return ViewComponent.FragPercent;
            if (_rectPageCountPic.Contains(pt)) return ViewComponent.PageCount;
            if (_rectAvgPageDensityPic.Contains(pt)) return ViewComponent.PageDensity;
            if (_rectPagesPerFragPic.Contains(pt)) return ViewComponent.PagesPerFrag;
            if (_rectNumIndexesPic.Contains(pt)) return ViewComponent.NumIndexes;

            if (_rectCountAcceptablePic.Contains(pt)) return ViewComponent.CountAcceptable;
            if (_rectCountCautionPic.Contains(pt)) return ViewComponent.CountCaution;
            if (_rectCountCriticalPic.Contains(pt)) return ViewComponent.CountCritical;
            if (_rectCountExcludedPic.Contains(pt)) return ViewComponent.CountExcluded;
            if (_rectCountUnknownPic.Contains(pt)) return ViewComponent.CountUnknown;

            return base.HitTest(pt);
        }
        #endregion

        #region StaticPrivate
        private static void InitializeTooltips()
        {
            _toolTipMap.Add(
                ViewComponent.NumIndexes,
                new SuperTooltipInfo("", "Indexes", "The number of indexes for this object.", null, Gfx_ViewDetails.NumIndexes, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.CountUnknown,
                new SuperTooltipInfo("", "Unknown", "The number of items that are status 'Unknown' on this object.", null, Gfx_Shell._16Unknown, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.CountCritical,
                new SuperTooltipInfo("", "Critical", "The number of items that are status 'Critical' on this object.", null, Gfx_Shell._16Critical, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.FragPercent,
                new SuperTooltipInfo("", "Average Fragmentation", "The average Fragmentation for this object's children.", null, Gfx_MDIFragmentExplorer.FragNess_16, eTooltipColor.Default));
            _toolTipMap.Add(
                ViewComponent.CountCaution,
                new SuperTooltipInfo("", "Caution", "The number of items that are status 'Caution' on this object.", null, Gfx_Shell._16Caution, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.CountExcluded,
                new SuperTooltipInfo("", "Excluded", "The number of items that are status 'Excluded' on this object.", null, Gfx_Shell._16Filtered, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.CountAcceptable,
                new SuperTooltipInfo("", "Acceptable", "The number of items that are status 'Acceptable' on this object.", null, Gfx_Shell._16Acceptable, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.PageDensity,
                new SuperTooltipInfo("", "Page Density", "The percentage of data stored in the page compared to what the page could store.", null, Gfx_ViewDetails._16_PageDensity, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.PageCount,
                new SuperTooltipInfo("", "Pages Read", "The number of pages in this object.", null, Gfx_ViewDetails.Pages1, eTooltipColor.Default, false, true, new Size(0, 0)));
            _toolTipMap.Add(
                ViewComponent.PagesPerFrag,
                new SuperTooltipInfo("", "Pages per Fragments", "The average number of pages per fragment in this object.", null, Gfx_ViewDetails._16_PagePerFrag, eTooltipColor.Default, false, true, new Size(0, 0)));
        }
        #endregion
        #region Privates

        /// <summary>
        /// Draw order matters: the rounded panel first, then the background image over it at
        /// (0,65), then the chart at (8,74), then icons and labels. base.OnPaint runs last, so its
        /// drawing lands on top. Anti-aliasing smooths the panel's rounded corners.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            DrawRoundRectangle(e.Graphics, Color.FromArgb(226, 238, 255), Color.FromArgb(176, 211, 255), _rectDetails, true);
            if(_imgBackground != null)
                e.Graphics.DrawImage(_imgBackground, 0, 65);
            
            if(_imgChart != null)
                e.Graphics.DrawImage(_imgChart, 8, 74);

            e.Graphics.DrawImage(_imgFragPercent, _rectAvgFragPic);
            e.Graphics.DrawString(_fragPercent, _littleFont, SystemBrushes.ControlText, 162, 75);

            e.Graphics.DrawImage(_imgPageCount, _rectPageCountPic);
            e.Graphics.DrawString(_pageCount, _littleFont, SystemBrushes.ControlText, 162, 101);

            e.Graphics.DrawImage(_imgPagesPerFrag, _rectPagesPerFragPic);
            e.Graphics.DrawString(_pagesPerFrag, _littleFont, SystemBrushes.ControlText, 162, 127);

            e.Graphics.DrawImage(_imgPageDensity, _rectAvgPageDensityPic);
            e.Graphics.DrawString(_pageDensity, _littleFont, SystemBrushes.ControlText, 162, 153);

            // The index-count row is hidden for index records and for unpartitioned indexes (see
            // SetIcons).
            if(_drawIndexCount)
            {
                e.Graphics.DrawImage(_imgIndexCount, _rectNumIndexesPic);
                e.Graphics.DrawString(_indexCount, _littleFont, SystemBrushes.ControlText, 162, 179);
            }
            
            if(_drawChildCounts)
            {
                e.Graphics.DrawImage(_imgExcluded, _rectCountExcludedPic);
                e.Graphics.DrawString(_countExcluded, _littleFont, SystemBrushes.ControlText, 241, 75);

                e.Graphics.DrawImage(_imgUnknown, _rectCountUnknownPic);
                e.Graphics.DrawString(_countUnknown, _littleFont, SystemBrushes.ControlText, 241, 101);

                e.Graphics.DrawImage(_imgAcceptable, _rectCountAcceptablePic);
                e.Graphics.DrawString(_countAcceptable, _littleFont, SystemBrushes.ControlText, 241, 127);

                e.Graphics.DrawImage(_imgCaution, _rectCountCautionPic);
                e.Graphics.DrawString(_countCaution, _littleFont, SystemBrushes.ControlText, 241, 153);

                e.Graphics.DrawImage(_imgCritical, _rectCountCriticalPic);
                e.Graphics.DrawString(_countCritical, _littleFont, SystemBrushes.ControlText, 241, 179);
            }
            base.OnPaint(e);
        }
        #endregion

        #region Mimics

        /// <summary>
        /// base.Initialize runs before the helpers below, which read _sourceRecord and _sourceData.
        /// Other index levels leave _indexCount unchanged.
        /// </summary>
        public override void Initialize(LinkedSDTIRecord item, Core.RollupData itemData, Core.RollupData combinedPeerData)
        {
            base.Initialize(item, itemData, combinedPeerData);

            try
            {
                switch(item.ObjectType)
                {
                    case Sql.Level.Server:
                        _indexCount = SDTICache.GetIndexCountForServer(item.Id).ToString();
                        break;
                    case Sql.Level.Database:
                        _indexCount = SDTICache.GetIndexCountForDatabase(item.Id).ToString();
                        break;
                    case Sql.Level.Table:
                        _indexCount = SDTICache.GetIndexCountForTable(item.Id).ToString();
                        break;
                    case Sql.Level.Index :
                        _indexCount = "1";
                        break;
                }

                // When only unknown-status items exist, the metrics and the acceptable, caution
                // and critical counts show "?". The page count is shown approximately, e.g.
                // CountPages=500 gives the prefix character then "500". A negative filtered count
                // shows as "?".
                if ((itemData.CountUnknown > 0) && (itemData.CountAcceptable == 0) && (itemData.CountCaution == 0) && (itemData.CountCritical == 0))
                {
                    _fragPercent =
                        _pageCount =
                        _pagesPerFrag =
                        _pageDensity =
                        _countAcceptable =
                        _countCaution =
                        _countCritical = "?";

                    _pageCount = string.Format("{0} {1}", _nearlyEqual, itemData.CountPages);
                    _countExcluded = itemData.CountFiltered >= 0 ? itemData.CountFiltered.ToString() : "?";
                }
                else
                {
                    // "0.##" keeps up to two decimals, e.g. 12.345 becomes "12.35%", using the
                    // current culture's decimal separator.
                    _fragPercent = string.Format("{0:0.##}%", itemData.AvgFragPercent);

                    _pageCount = itemData.CountPages.ToString();

                    // Pages per fragment is 100 divided by the fragmentation percent, e.g. 25
                    // gives "4". Zero is special-cased to "N/A" so there is no division by zero.
                    if(itemData.AvgFragPercent == 0)
                        _pagesPerFrag = "N/A";
                    else
                    {
                        var pages = (100 / itemData.AvgFragPercent);
                        _pagesPerFrag = string.Format("{0:0.#}", pages);
                    }

                    // -1 marks density as unavailable and is shown as "N/A".
                    if(itemData.AvgPageDensity != -1)
                        _pageDensity = string.Format("{0:0.##}%", itemData.AvgPageDensity);
                    else
                        _pageDensity = "N/A";

                    _countAcceptable = itemData.CountAcceptable.ToString();
                    _countCaution = itemData.CountCaution.ToString();
                    _countCritical = itemData.CountCritical.ToString();
                    _countExcluded = itemData.CountFiltered.ToString();
                }

                // The unknown count is set from the data in both branches.
                _countUnknown = itemData.CountUnknown.ToString();
            }
            catch (Exception ex)
            {
                // Any failure while building strings is wrapped and rethrown, so the icon,
                // background and chart steps below are skipped.
                throw new Exception("Scatter failed.", ex);
            }

            // These run after the strings are set and select images from _sourceRecord and
            // _sourceData.
            SetIcons();
            SetStateBackgroundImage();
            SetChartImage();
        }

        /// <summary>
        /// Chooses a resource-name prefix by record level and loads status icons named
        /// prefix+status, adding "Filtered" when that level is filtered in configuration, e.g. a
        /// table with caution filtered loads "T_CautionFiltered". Servers, databases, tables and
        /// partitioned indexes show the count column. Only non-index records show the index-count
        /// row. An index without partitions hides both.
        /// </summary>
        public void SetIcons()
        {
            var indexOverride = true;
            string prefix;
            if(_sourceRecord.IsServer())
                prefix = "S_";
            else if(_sourceRecord.IsDatabase())
                prefix = "D_";
            else if(_sourceRecord.IsTable())
                prefix = "T_";
            else if(_sourceRecord.IsIndex() && SDTICache.GetPartitions(_sourceRecord.Id).Count > 0)
            {
                indexOverride = true;
                prefix = "I_";
            }
            else
            {
                indexOverride = false;
                prefix = "I_";
            }

            if(indexOverride)
            {
                _imgAcceptable = Core.Res.GetImage(typeof(Gfx_ViewDetails), string.Format("{0}Acceptable{1}", prefix, Core.Cfg.IsFiltered(FragLevel.Acceptable) ? "Filtered" : ""));
                _imgCaution = Core.Res.GetImage(typeof(Gfx_ViewDetails), string.Format("{0}Caution{1}", prefix, Core.Cfg.IsFiltered(FragLevel.Caution) ? "Filtered" : ""));
                _imgCritical = Core.Res.GetImage(typeof(Gfx_ViewDetails), string.Format("{0}Critical{1}", prefix, Core.Cfg.IsFiltered(FragLevel.Critical) ? "Filtered" : ""));
                _imgExcluded = Core.Res.GetImage(typeof(Gfx_ViewDetails), string.Format("{0}Excluded{1}", prefix, Core.Cfg.IsFiltered(FragLevel.Excluded) ? "Filtered" : ""));
                _imgUnknown = Core.Res.GetImage(typeof(Gfx_ViewDetails), string.Format("{0}Unknown{1}", prefix, Core.Cfg.IsFiltered(FragLevel.Unknown) ? "Filtered" : ""));

                _drawChildCounts = true;
                _drawIndexCount = !_sourceRecord.IsIndex();
            }
            else
            {
                _drawChildCounts = false;
                _drawIndexCount = false;
            }
        }

        /// <summary>
        /// Disposing the old chart first keeps repeated Initialize calls from piling up undisposed
        /// images.
        /// </summary>
        private void SetChartImage()
        {
            if (_imgChart != null)
                _imgChart.Dispose();

            _imgChart = Core.Chrt.BuildCustomPie(_chartEngine, _sourceRecord);
        }

        /// <summary>
        /// Maps the record to a level and looks up the cached image by level and fragmentation
        /// level. Lookup failures are swallowed, leaving the previous image or null, which OnPaint
        /// then skips.
        /// </summary>
        private void SetStateBackgroundImage()
        {
            try
            {
                Sql.Level level;
                if(_sourceRecord.IsServer())
                    level = Sql.Level.Server;
                else if(_sourceRecord.IsDatabase())
                    level = Sql.Level.Database;
                else if(_sourceRecord.IsTable())
                    level = Sql.Level.Table;
                else
                    level = Sql.Level.Index;

                _imgBackground = Core.Gfx.SeverityImagesCache.SeverityImageCache[level][_sourceData.FragLevel];
            }
            catch (Exception)
            { /*don't care*/ }
        }
        #endregion
        #endregion

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
                components.Dispose();
            if(disposing && (_imgChart != null))
            {
                _imgChart.Dispose();
                _imgChart = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Autoscaling is off and the size is fixed at 285 by 209, so the hard-coded pixel
        /// rectangles stay aligned with the drawing.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DetailedView2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "DetailedView2";
            this.Size = new System.Drawing.Size(285, 209);
            this.ResumeLayout(false);
        }
    }
}
