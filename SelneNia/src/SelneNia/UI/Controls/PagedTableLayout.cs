/*
 * Shows a list of index records as a grid of tile or detail views, one scroll-bar step per page,
 * and keeps those views animated and updated with job progress. The caller assigns Data, PeerData,
 * ParentLevel and ScrollBar, then calls DataBind. DataBind sorts the list in the configured order,
 * works out the page count and fills page 0 through Populate. Resizing recomputes the grid, and
 * scrolling moves to another page. View controls are created on demand by VerifyViewList, reused
 * across pages and positioned by the Flow engine enabled in InitializeComponent. A thread-pool
 * timer and progress updates also read the view list, so all access goes through a
 * ReaderWriterLock, and redraw is frozen around each rebuild.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

using SelneNia.Core;
using SelneNia.Core.Sql;
using SelneNia.Core.Util;
using SelneNia.Core.Util.Collections;
using SelneNia.UI.Controls.Views;

using SelneNiaCore;
using SelneNiaCore.DAL;
using SelneNiaCore.Queries;
using SelneNiaCore.Queries.UserCreated;
using BBS.TracerX;

#endregion

namespace SelneNia.UI.Controls
{
    public class PagedTableLayout : UserControl
    {
        static readonly Logger logX = Logger.GetLogger("SelneNia.UI.Controls.DataDisplay.PagedTableLayout");

        #region Data members
        /// <summary>
        /// One reusable view per grid cell plus one extra row; it is guarded by _viewLock because
        /// the spinner timer reads it from a thread-pool thread.
        /// </summary>
        readonly List<IBaseView> _views;

        /// <summary>
        /// Columns and rows that fit the client area, set by RebuildPageSize; their product is the
        /// number of records per page.
        /// </summary>
        private int _countY = 0;
        private int _countX = 0;
        /// <summary>
        /// Pixel width and height of one view of the current type, used as the divisor when sizing
        /// the grid.
        /// </summary>
        Point typeDimensions;

        List<LinkedSDTIRecord> _data = null;
        Level _parentType = Level.None;

        RollupData _peerData = null;
        readonly FragLevelComparer _fragComparer;

        readonly System.Threading.Timer _timerSpinner;
        /// <summary>
        /// Set last in the constructor; the timer callback returns early until it is true.
        /// </summary>
        readonly bool _initialized;
        readonly ReaderWriterLock _viewLock;
        #endregion 

        #region Public interface
        public List<LinkedSDTIRecord>Data
        {
            get{ return _data;}
            set { _data = value;}
        }

        public RollupData PeerData
        {
            get { return _peerData; }
            set { _peerData = value; }
        }

        public Level ParentLevel
        {
            get { return _parentType; }
            set { _parentType = value; }
        }
        #endregion

        public PagedTableLayout()
            : base()
        {
            InitializeComponent();

            // The lock is created before SetDisplayControlType because that call clears the view
            // list under the writer lock.
            _viewLock = new ReaderWriterLock();

            _viewLock.AcquireWriterLock(-1);
            _views = new List<IBaseView>();
            _viewLock.ReleaseWriterLock();

            // Picks tile or detail views from the saved setting; the grid counts stay zero until
            // RebuildPageSize first runs.
            SetDisplayControlType(Cfg.GetT(Cfg.Key.ViewCurrent));

            _fragComparer = new FragLevelComparer();
            SetStyle(SelneNia.Core.Util.Windowing.DefaultControlStyle, true);
            UpdateStyles();

            _timerSpinner = new System.Threading.Timer(TimerSpinnerCallback);
            // The first tick comes after 3000 ms, then one every 250 ms; engine state changes
            // later start or stop the timer.
            _timerSpinner.Change(3000, 250);

            CoreGlobals.CentralJobManager.EngineStateChanged += CentralJobManager_EngineStateChanged;
            Evt.OptionStateChange_Broadcast += OptionStateChange_Received;
            Evt.BackThreadQuit_Broadcast += Evt_BackThreadQuit_Received;

            _initialized = true;
        }

        private void CentralJobManager_EngineStateChanged(object sender, EngineStateChangedEventArgs e)
        {
            // While analysis or defragmentation runs, the spinner ticks at once and then every 250
            // ms; otherwise both due time and period are infinite, which stops the timer.
            if (e.IsAnalyzing || e.IsDefragging)
                _timerSpinner.Change(0, 250);
            else
                _timerSpinner.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void TimerSpinnerCallback(object o)
        {
            if (!_initialized) return;

            try
            {
                // Waits at most 50 ms; on timeout ReaderWriterLock throws ApplicationException,
                // which is caught so that tick is simply skipped.
                _viewLock.AcquireReaderLock(50);

                foreach (IBaseView v in _views)
                {
                    v.Spin();
                }
            }
            catch (ApplicationException ) {}
            finally
            {
                // Releases only if the lock was really taken, since the timeout path never
                // acquires it.
                if (_viewLock.IsReaderLockHeld)
                    _viewLock.ReleaseReaderLock();
            }
        }

        void Evt_BackThreadQuit_Received()
        {
            // Rebinds every view that currently has a record to that same record and data, using
            // the current peer data.
            foreach (IBaseView v in Controls)
            {
                if (v.SourceRecord != null)
                {
                    v.Initialize(v.SourceRecord, v.SourceData, _peerData);
                }
            }
        }

        private VScrollBar scroll = null;
        /// <summary>
        /// The scrollbar that this control will work with when it is fully initialized
        /// </summary>
        public VScrollBar ScrollBar
        {
            get
            {
                return scroll;
            }
            set
            {
                // Must be set before DataBind or a resize with data, since both write
                // scroll.Maximum and scroll.Value; each scroll event then shows the page given by
                // the new value.
                scroll = value;
                scroll.Scroll += scroll_Scroll;
                scroll.MouseLeave += scroll_MouseLeave;
            }
        }

        void scroll_MouseLeave(object sender, EventArgs e)
        {
            _toolTip.Hide(scroll);
        }

        void scroll_Scroll(object sender, ScrollEventArgs e)
        {
            // The new page is filled between the freeze and thaw calls, and CleanDrawFinish
            // refreshes once at the end.
            CleanDrawStart();
            Populate(e.NewValue);
            CleanDrawFinish();
        }

        void OptionStateChange_Received( object sender, Cfg.Key option )
        {
            // A new sort order re-sorts the list through DataBind and returns to the first page.
            if( option == Cfg.Key.ViewDefaultSortOrder )
            {
                // Sort order has changed - reload.
                this.DataBind();
            }
            else if( option == Cfg.Key.ViewCurrent )
            {
                // Changing the view type replaces typeDimensions and disposes the current views,
                // then the grid is resized for the new view size.
                SetDisplayControlType( Cfg.GetT( Cfg.Key.ViewCurrent ) );
                RebuildPageSize();
            }
            else if( option == Cfg.Key.None )
            {
                // Option key None is handled as a color change: every child takes this control's
                // back color.
                CleanDrawStart();
                foreach( Control c in Controls )
                {
                    c.BackColor = this.BackColor;
                }

                CleanDrawFinish();
            }
        }
        private void RebuildPageSize()
        {
            int oldX = _countX;
            int oldY = _countY;

            // Example: a 600 by 450 client area with 285 by 63 tiles gives 2 columns and 7 rows,
            // or 14 records per page; integer division drops any partial cell.
            _countX = this.ClientRectangle.Width / typeDimensions.X;
            _countY = this.ClientRectangle.Height / typeDimensions.Y;

            //hack for weird stuff
            if (_countX == 0 || _countY == 0)
            {
                // If either count comes out zero, as when the client area is narrower or shorter
                // than one view, both are forced to 1 so later divisions by their product stay
                // valid.
                _countX = 1;
                _countY = 1;
            }

            // Nothing is rebuilt when the counts are unchanged, so a resize that keeps the same
            // grid keeps the current page.
            if( oldX != _countX || oldY != _countY )
            {
                try
                {
                    CleanDrawStart();

                    if( _data == null)
                    {
                        PageCount = 0;
                    }
                    else
                    {
                        // With 30 records at 14 per page this gives 2, which becomes the scroll
                        // bar's Maximum.
                        PageCount = _data.Count / (_countX * _countY);
                    }

                    scroll.Maximum = PageCount;

                    // Any resize that changes the grid returns to page 0, resetting both the
                    // scroll position and the current page.
                    PageCurrent = scroll.Value = 0;
                    Populate(0);
                    PerformLayout();
                }
                finally
                {
                    CleanDrawFinish();
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (!_initialized || _data == null)
                return;

            RebuildPageSize();
        }

        public void DataBind()
        {
            // Without data there is nothing to bind, and the views are left as they are.
            if (_data == null) return;

            ApplySortOrder();

            // The grid is sized on the first resize that finds data; a first bind before that
            // sizes it here.
            if (_countX == 0 || _countY == 0) RebuildPageSize();

            CleanDrawStart();

            // Requires _countX and _countY from RebuildPageSize, since this divides by their
            // product. PageCount ends up as the index of the last page: 30 records at 14 per page
            // give 2, so pages 0 to 2. For 28 records the division also gives 2, and the
            // exact-multiple check lowers it to 1.
            PageCount = _data.Count / (_countX * _countY);
            if (_data.Count % (_countX * _countY) == 0) PageCount--;

            scroll.Maximum = PageCount;
            scroll.Minimum = 0;

            PageCurrent = scroll.Value = 0;
            Populate(PageCurrent);

            CleanDrawFinish();
        }

        private void ApplySortOrder()
        {
            SortOrdering so = (SortOrdering)Cfg.GetE(typeof(SortOrdering), Cfg.Key.ViewDefaultSortOrder);

            switch (so)
            {
                case SortOrdering.GreenToRed:
                    _data.Sort(SortGreenToRed);
                    break;
                case SortOrdering.RedToGreen:
                    _data.Sort(SortRedToGreen);
                    break;
                case SortOrdering.AtoZ:
                    _data.Sort(SortAtoZ);
                    break;
                case SortOrdering.ZtoA:
                    _data.Sort(SortZtoA);
                    break;
                // Any other setting leaves the list in its current order.
                default:
                    break;
            }
        }

        static int SortAtoZ(LinkedSDTIRecord a, LinkedSDTIRecord b)
        {
            // Culture-sensitive comparison of ScopedName; ZtoA swaps the arguments rather than
            // negating the result.
            return String.Compare(a.ScopedName, b.ScopedName);
        }

        static int SortZtoA(LinkedSDTIRecord a, LinkedSDTIRecord b)
        {
            return String.Compare(b.ScopedName, a.ScopedName);
        }

        int SortRedToGreen(LinkedSDTIRecord a, LinkedSDTIRecord b)
        {
            RollupData ra;
            RollupData rb;

            // Each comparison looks up rollup data for both records, so sorting n records makes on
            // the order of n log n lookups.
            ra = RollupManager.Instance.GetRollupData(a.Id);
            rb = RollupManager.Instance.GetRollupData(b.Id);

            // Ties in fragmentation level fall back to ascending ScopedName.
            int result = _fragComparer.Compare(ra.FragLevel, rb.FragLevel);

            if(result == 0)
                return String.Compare(a.ScopedName, b.ScopedName);

            return result;

        }

        int SortGreenToRed(LinkedSDTIRecord a, LinkedSDTIRecord b)
        {
            RollupData ra;
            RollupData rb;

            ra = RollupManager.Instance.GetRollupData(a.Id);
            rb = RollupManager.Instance.GetRollupData(b.Id);


            // The arguments are swapped relative to SortRedToGreen to reverse the level order,
            // while the name tie-break stays ascending in both.
            int result = _fragComparer.Compare(rb.FragLevel, ra.FragLevel);

            if (result == 0)
                return String.Compare(a.ScopedName, b.ScopedName);

            return result;


        }

        private void Populate(int pageNumber)
        {
            // Skips while the application is exiting or before the window handle exists.
            if (Evt.ApplicationExiting || !this.IsHandleCreated) return;

            if(_data == null || _data.Count == 0)
            {
                // An empty or missing list hides all views and leaves PageCurrent unchanged.
                Clean();
                return;
            }

            PageCurrent = pageNumber;

            int itemsPerPage = _countX * _countY;

            //Start
            int i = PageCurrent * itemsPerPage;

            int endLimit = _data.Count;

            // Makes sure enough views exist for the current grid before they are filled.
            VerifyViewList();

            int j = 0;
            try
            {
                _viewLock.AcquireReaderLock(-1);

                foreach (Control c in _views)
                {
                    int dataIndex = i + j;

                    // Views cover one row more than a page: page 1 with 2 columns and 7 rows
                    // starts at record 14 and may fill records up to 29, and views past the end of
                    // the data are hidden.
                    if(dataIndex >= i + itemsPerPage + _countX || dataIndex >= endLimit)
                    {
                        c.Visible = false;
                    }
                    else
                    {
                        LinkedSDTIRecord record = _data[dataIndex];
                        RollupData q_roll = RollupManager.Instance.GetRollupData(record.Id);

                        // v is the same element as c, because j counts in step with the foreach
                        // over _views.
                        IBaseView v = _views[j];
                        v.Initialize(record, q_roll, _peerData);
                        // For a partition record the child link is off only when the parent level
                        // is Table; for other records it is off only at Schema. The parent link is
                        // off only at Instance.
                        v.EnableChildLink = record.IsPartition() ? _parentType != Level.Table : _parentType != Level.Schema;
                        v.EnableParentLink = _parentType != Level.Instance;

                        c.Visible = true;
                    }
                    j++;
                }
            }
            finally
            {
                _viewLock.ReleaseReaderLock();

            }
        }

        private void VerifyViewList()
        {
            // Example: 2 columns and 7 rows need 16 views, one row beyond a full page.
            int howManyControlsDoProperlyFitIntoRange = _countX * _countY + _countX;

            try
            {
                _viewLock.AcquireReaderLock(-1);
            
                if (_views.Count < howManyControlsDoProperlyFitIntoRange) //current range
                {
                    // The reader lock is upgraded to a writer lock only when views must be added,
                    // so the common case stays shared.
                    _viewLock.UpgradeToWriterLock(-1);

                    for (int i = _views.Count; i < howManyControlsDoProperlyFitIntoRange; i++)
                    {
                        Control c;
                        // New views take the current display type; views of another type were
                        // already removed by SetDisplayControlType.
                        if (displayControlType == typeof(DetailedView2)) 
                            c = new DetailedView2();
                        else 
                            c = new TileView2();

                        c.Visible = false;

                        _views.Add( c as IBaseView );
                        // Adding the view to Controls places it under the Flow engine, which
                        // positions children in Controls order.
                        Controls.Add(c);
                    }
                }
            }
            finally
            {
                if (_viewLock.IsWriterLockHeld)
                {
                    _viewLock.ReleaseWriterLock();
                }

                if(_viewLock.IsReaderLockHeld)
                {
                    _viewLock.ReleaseReaderLock();
                }
            }
        }


        private void CleanViewList()
        {
            try
            {
                // The writer lock keeps the timer and progress updates from reading views while
                // they are being disposed.
                _viewLock.AcquireWriterLock(-1);

                // Layout is suspended during removal so the flow layout does not run once per
                // removed view.
                SuspendLayout();

                foreach (IBaseView v in _views)
                {
                    Control c = v as Control;

                    if (c != null)
                    {
                        Controls.Remove(c);
                        c.Dispose();
                    }
                }

                _views.Clear();
                ResumeLayout();
            }
            finally
            {
                _viewLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Hides existing controls for this container. Prevents redraw.
        /// </summary>
        public void Clean()
        {
            CleanDrawStart();

            try
            {
                _viewLock.AcquireReaderLock(-1);

                foreach (Control c in _views)
                {
                    c.Visible = false;
                }
            }
            finally
            {
                _viewLock.ReleaseReaderLock();
            }

            CleanDrawFinish();
        }


        private void CleanDrawStart()
        {
            // Skips when exiting or without a handle; reading Handle when none exists would create
            // one.
            if (Evt.ApplicationExiting) return;
            if (!IsHandleCreated) return;
            if (Handle == IntPtr.Zero) return;

            try
            {
                // Any error from freezing is logged and swallowed, so a failed freeze does not
                // stop the rebuild.
                Windowing.FreezeWindow(this.Handle);
            }
            catch (Exception e)
            {
                logX.Error(String.Format("SelneNia.UI.Controls.DataDisplay.PagedTableLayout.CleanDrawStart: {0}\n{1}\n{2}", e.Message, e.StackTrace, e.Source));
            }
        }

        private void CleanDrawFinish()
        {
            if (Evt.ApplicationExiting) return;
            if (!IsHandleCreated) return;
            if (Handle == IntPtr.Zero) return;

            try
            {
                Windowing.ThawWindow(this.Handle);
                this.Refresh();
            }
            catch (Exception e)
            {
                logX.Error(String.Format("SelneNia.UI.Controls.DataDisplay.PagedTableLayout.CleanDrawFinish: {0}\n{1}\n{2}", e.Message, e.StackTrace, e.Source));
            }
        }

        private int pageCurrent = 0;
        public int PageCurrent
        {
            get { return pageCurrent; }
            set { pageCurrent = value; }
        }


        private int pageCount = 0;
        public int PageCount
        {
            get { return pageCount; }
            set { pageCount = value; }
        }

        private Type displayControlType;

        private void SetDisplayControlType(Type t)
        {
            if (displayControlType == t) return; //NOP

            displayControlType = t;
            CleanViewList();

            if( displayControlType == typeof(DetailedView2) )
            {
                // Pixel sizes of one detail view and one tile view, used by RebuildPageSize to
                // divide the client area.
                typeDimensions = new Point(285, 209);
            }
            else if( displayControlType == typeof(TileView2) )
            {
                typeDimensions = new Point(285, 63);
            }
        }

        public void UpdateProgress(JobState state)
        {
            if (state == null) return;
            
            try
            {
                // Same 50 ms wait as the spinner; on timeout this update is skipped, since the
                // ApplicationException is caught below.
                _viewLock.AcquireReaderLock(50);
                StateDetail d;

                foreach (IBaseView v in _views)
                {
                    if (v.SourceRecord != null)
                    {
                        // Views with no record, and records with no entry in this job state, are
                        // skipped.
                        d = state.GetDetails(v.SourceRecord.Id);

                        if (d != null)
                        {
                            // The percentage is Completed over Total times 100, rounded by
                            // Convert.ToInt32: 1 of 3 gives 33.33, reported as 33.
                            v.UpdateProgress(Convert.ToInt32(d.Completed / (double)d.Total * 100d), state.ActionType);
                        }
                    }
                }
            }
            catch (ApplicationException) { }
            finally
            {
                if (_viewLock.IsReaderLockHeld)
                    _viewLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Evt.OptionStateChange_Broadcast -= OptionStateChange_Received;
            Evt.BackThreadQuit_Broadcast -= Evt_BackThreadQuit_Received;
            CoreGlobals.CentralJobManager.EngineStateChanged -= CentralJobManager_EngineStateChanged;
            _timerSpinner.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private SelneNia.UI.Controls.LayoutEngine.Flow _flow;
        private ToolTip _toolTip;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._flow = new SelneNia.UI.Controls.LayoutEngine.Flow(this.components);
            this.SuspendLayout();
            // 
            // PagedTableLayout
            // 
            this.DoubleBuffered = true;
            this._flow.SetEnabled(this, true);
            this._flow.SetMargin(this, 5);
            this.Name = "PagedTableLayout";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
