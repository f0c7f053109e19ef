/*
 * The fragmentation explorer: the server tree (ServerNavigator) on the left and, on the right, a
 * paged grid of tile or detail views (PagedTableLayout) for the children of the object focused in
 * the tree, with a tool strip for the view type, sort order, level filters and the analyze and
 * defragment wizards. Investigate(null) shows the registered servers. Job progress from the
 * central job manager is passed to the views.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelneNia.Core;
using SelneNia.UI.Controls;
using SelneNia.UI.Controls.Views;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using Level = SelneNia.Core.Sql.Level;

namespace SelneNia.UI.Screens.MDIChildren
{
    public class MDIFragmentationExplorer : SelneNiaOffice2007MdiForm
    {
        /// <summary>
        /// Starts hidden.
        /// </summary>
        public Label labelNoChildren;
        private readonly ServerNavigator navigator;
        private readonly PagedTableLayout layout;
        private readonly VScrollBar scroll;
        private readonly Label header;
        private readonly ToolStrip tools;

        public MDIFragmentationExplorer()
        {
            Name = "MDIFragmentationExplorer";
            Text = "Fragmentation Explorer";
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;

            // FixedPanel.Panel1 keeps the navigator at its width when the form resizes, so only
            // the view area grows.
            var split = new SplitContainer { Size = new Size(1000, 600), SplitterDistance = 260, FixedPanel = FixedPanel.Panel1, Dock = DockStyle.Fill };
            navigator = new ServerNavigator { Dock = DockStyle.Fill };
            navigator.SetParent(this);
            split.Panel1.Controls.Add(navigator);

            // The scroll bar starts with an empty range and is handed to the layout below.
            scroll = new VScrollBar { Dock = DockStyle.Right, Minimum = 0, Maximum = 0, LargeChange = 1 };
            layout = new PagedTableLayout { Dock = DockStyle.Fill, BackColor = Color.White };
            layout.ScrollBar = scroll;
            labelNoChildren = new Label { Dock = DockStyle.Top, Height = 24, Visible = false, ForeColor = Color.DimGray, TextAlign = ContentAlignment.MiddleLeft };
            header = new Label { Dock = DockStyle.Top, Height = 26, Font = new Font(Font.FontFamily, 11F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
            tools = BuildTools();
            // Docked controls are laid out from the last one added, so the tool strip docks
            // topmost, then the header, then the no-children label, then the scroll bar on the
            // right. The layout, added first, fills what is left.
            split.Panel2.Controls.Add(layout);
            split.Panel2.Controls.Add(scroll);
            split.Panel2.Controls.Add(labelNoChildren);
            split.Panel2.Controls.Add(header);
            split.Panel2.Controls.Add(tools);
            Controls.Add(split);

            // The handler is removed in Dispose; otherwise the job manager would keep a reference
            // to this form after it closes.
            CoreGlobals.CentralJobManager.JobStateChanged += CentralJobManager_JobStateChanged;
        }

        private ToolStrip BuildTools()
        {
            var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            var view = new ToolStripDropDownButton("View");
            // The view choice is stored as the view type's full name.
            view.DropDownItems.Add("Tiles", null, (s, e) => SetOption(Cfg.Key.ViewCurrent, typeof(TileView2).ToString()));
            view.DropDownItems.Add("Details", null, (s, e) => SetOption(Cfg.Key.ViewCurrent, typeof(DetailedView2).ToString()));
            var sort = new ToolStripDropDownButton("Sort");
            sort.DropDownItems.Add("Green to red", null, (s, e) => SetOption(Cfg.Key.ViewDefaultSortOrder, SortOrdering.GreenToRed));
            sort.DropDownItems.Add("Red to green", null, (s, e) => SetOption(Cfg.Key.ViewDefaultSortOrder, SortOrdering.RedToGreen));
            sort.DropDownItems.Add("A to Z", null, (s, e) => SetOption(Cfg.Key.ViewDefaultSortOrder, SortOrdering.AtoZ));
            sort.DropDownItems.Add("Z to A", null, (s, e) => SetOption(Cfg.Key.ViewDefaultSortOrder, SortOrdering.ZtoA));
            var filter = new ToolStripDropDownButton("Hide");
            filter.DropDownItems.Add(FilterItem("Critical", Cfg.Key.FiltCriticalFilterEnabled));
            filter.DropDownItems.Add(FilterItem("Caution", Cfg.Key.FiltCautionFilterEnabled));
            filter.DropDownItems.Add(FilterItem("Acceptable", Cfg.Key.FiltAcceptableFilterEnabled));
            filter.DropDownItems.Add(FilterItem("Unknown", Cfg.Key.FiltUnknownFilterEnabled));
            filter.DropDownItems.Add(FilterItem("Excluded", Cfg.Key.FiltAdvancedFilterEnabled));
            // Check marks are reloaded from Cfg each time the menu opens, so they show changes
            // made elsewhere. The cast assumes every item came from FilterItem, with a Cfg.Key in
            // Tag.
            filter.DropDownOpening += (s, e) =>
            {
                foreach (ToolStripMenuItem i in filter.DropDownItems) i.Checked = Cfg.GetB((Cfg.Key)i.Tag);
            };
            strip.Items.AddRange(new ToolStripItem[] { view, sort, filter, new ToolStripSeparator(),
                new ToolStripButton("Analyze...", null, (s, e) => Evt.WizDefraggerAnalyzeRequest_Notify(this, null)),
                new ToolStripButton("Defragment...", null, (s, e) => Evt.WizDefraggerRunRequest_Notify(this, null)),
                new ToolStripButton("Register server...", null, (s, e) => Evt.WizRegServerRequest_Notify(this)) });
            return strip;
        }

        private static ToolStripMenuItem FilterItem(string text, Cfg.Key key)
        {
            var item = new ToolStripMenuItem(text) { Tag = key };
            item.Click += (s, e) =>
            {
                // Toggles the stored flag and then notifies with the clicked item as sender.
                Cfg.Set(key, !Cfg.GetB(key));
                Evt.FilterStateChange_Notify(item);
            };
            return item;
        }

        private void SetOption(Cfg.Key key, object value)
        {
            // The value is stored before the notification so listeners read the new setting.
            Cfg.Set(key, value);
            Evt.OptionStateChange_Notify(this, key);
        }

        public override void InitializeForRepository()
        {
            base.InitializeForRepository();
            // After repository setup the tree is reloaded through the event rather than directly.
            Evt.ReloadTree_Notify();
        }

        public override void RefreshView()
        {
            // Only the navigator is refreshed here; the view area is refilled through Investigate.
            navigator.RefreshView();
        }

        /// <summary>
        /// Shows the children of item (the servers for null); an index without partitions or a
        /// partition is shown by itself. Objects whose level is filtered are left out.
        /// </summary>
        public void Investigate(LinkedSDTIRecord item)
        {
            var children = new List<LinkedSDTIRecord>();
            Level parentLevel = Level.None;
            RollupData peer;

            if (item == null)
            {
                parentLevel = Level.Instance;
                header.Text = "Registered SQL Servers";
                // For the servers list there is no parent rollup, so the peer data is built from a
                // blank record.
                peer = new RollupData(new LinkedSDTIRecord());
                peer.BlankRollupData();
                var parts = new List<RollupData>();
                foreach (Server s in SDTICache.GetServers())
                {
                    children.Add(s);
                    RollupData d = RollupManager.Instance.GetRollupData(s.Id);
                    if (d != null) parts.Add(d);
                }
                // The total page count is summed first, because each server's weight below is its
                // share of it.
                foreach (RollupData d in parts) peer.CountPages += d.CountPages;
                foreach (RollupData d in parts)
                {
                    // Stops when the total is zero, so no division by zero occurs.
                    if (peer.CountPages <= 0) break;
                    double w = (double)d.CountPages / peer.CountPages;
                    // Math.Max counts a negative starting value as 0, and servers reporting -1 are
                    // skipped. For example, 300 pages at 20% and 100 pages at 60% give 0.75 × 20 +
                    // 0.25 × 60 = 30%.
                    if (d.AvgFragPercent != -1) peer.AvgFragPercent = Math.Max(peer.AvgFragPercent, 0) + w * d.AvgFragPercent;
                    if (d.AvgPageDensity != -1) peer.AvgPageDensity = Math.Max(peer.AvgPageDensity, 0) + w * d.AvgPageDensity;
                }
            }
            else
            {
                header.Text = item.ScopedName;
                // With no rollup for the object, a fresh RollupData of the item is used as peer
                // data.
                peer = RollupManager.Instance.GetRollupData(item.Id) ?? new RollupData(item);
                // Only these four levels have children listed; for any other level the list stays
                // empty.
                switch (item.ObjectType)
                {
                    case SelneNiaCore.Sql.Level.Server:
                        children.AddRange(SDTICache.GetDatabases(item.Id).ConvertAll(d => (LinkedSDTIRecord)d));
                        break;
                    case SelneNiaCore.Sql.Level.Database:
                        children.AddRange(SDTICache.GetTables(item.Id).ConvertAll(t => (LinkedSDTIRecord)t));
                        break;
                    case SelneNiaCore.Sql.Level.Table:
                        children.AddRange(SDTICache.GetIndexes(item.Id).ConvertAll(i => (LinkedSDTIRecord)i));
                        break;
                    case SelneNiaCore.Sql.Level.Index:
                        children.AddRange(SDTICache.GetPartitions(item.Id).ConvertAll(p => (LinkedSDTIRecord)p));
                        break;
                }
                // An index without partitions, or a partition, is shown alone, with a parent level
                // of Schema for an index and Table for a partition.
                if (children.Count == 0 && (item.IsIndex() || item.IsPartition()))
                {
                    children.Add(item);
                    parentLevel = item.IsPartition() ? Level.Table : Level.Schema;
                }
                else if (item.IsIndex())
                {
                    // An index with partitions lists them under a Table parent level; every other
                    // case keeps Level.None.
                    parentLevel = Level.Table;
                }
            }

            // Objects with no rollup data are never filtered out; the rest are removed when their
            // FragLevel is hidden in Cfg.
            children.RemoveAll(c =>
            {
                RollupData d = RollupManager.Instance.GetRollupData(c.Id);
                return d != null && Cfg.IsFiltered(d.FragLevel);
            });

            layout.Data = children;
            layout.PeerData = peer;
            layout.ParentLevel = parentLevel;
            // All three properties are set before DataBind so the layout binds them together.
            layout.DataBind();
        }

        public void Clean()
        {
            layout.Clean();
        }

        private void CentralJobManager_JobStateChanged(object sender, JobStateChangedEventArgs e)
        {
            // BeginInvoke needs a window handle, so events arriving before the handle exists or
            // after disposal are dropped.
            if (IsDisposed || !IsHandleCreated) return;
            // The event may be raised on another thread, so the update is posted to the UI thread
            // without waiting.
            BeginInvoke(new Action<JobState>(layout.UpdateProgress), e.JobState);
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes before the base disposal so no further job events reach this form.
            CoreGlobals.CentralJobManager.JobStateChanged -= CentralJobManager_JobStateChanged;
            base.Dispose(disposing);
        }
    }
}
