// Stand-in for the DevComponents DotNetBar bars: Bar and RibbonBar (a ToolStrip showing the items),
// ContextMenuBar (pops an item's sub-items up on right-click of a control) and a small ribbon
// (RibbonControl with RibbonTabItem tabs, each showing a RibbonPanel of RibbonBars).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A tool bar: its Items shown as ToolStrip buttons.</summary>
    public class Bar : Control, ISupportInitialize
    {
        internal readonly ToolStrip Strip;
        private bool _initializing;

        public Bar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Strip = new ToolStrip();
            Strip.Dock = DockStyle.Fill;
            Strip.GripStyle = ToolStripGripStyle.Hidden;
            Strip.RenderMode = ToolStripRenderMode.System;
            Controls.Add(Strip);
            Items = new SubItemsCollection();
            Items.Changed = Rebuild;
        }

        public SubItemsCollection Items { get; private set; }
        /// <summary>
        /// AntiAlias, CanCustomize, Stretch, FadeEffect, RoundCorners and Style are only stored,
        /// and nothing in this stub reads them. In DotNetBar they change how the bar is drawn,
        /// sized or customised.
        /// </summary>
        public bool AntiAlias { get; set; }
        public bool CanCustomize { get; set; }
        public bool Stretch { get; set; }
        public bool FadeEffect { get; set; }
        public bool RoundCorners { get; set; }
        public eDotNetBarStyle Style { get; set; }

        internal virtual bool LargeImages { get { return false; } }

        internal void Rebuild()
        {
            if (_initializing) return;
            Strip.SuspendLayout();
            BaseItem.Fill(Strip.Items, Items, false, LargeImages);
            Strip.ResumeLayout(true);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            UpdateStripColor();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            UpdateStripColor();
        }

        /// <summary>A see-through bar takes the colour of what it sits on (a transparent ToolStrip is drawn black under Mono).</summary>
        internal virtual void UpdateStripColor()
        {
            Color c = BackColor;
            for (Control p = Parent; c.A < 255 && p != null; p = p.Parent) c = p.BackColor;
            Strip.BackColor = c.A < 255 ? SystemColors.Control : c;
        }

        void ISupportInitialize.BeginInit() { _initializing = true; }
        void ISupportInitialize.EndInit() { _initializing = false; Rebuild(); }
    }

    /// <summary>A bar of a ribbon panel: large buttons with the bar's Text as a caption below.</summary>
    public class RibbonBar : Bar
    {
        private readonly Label _caption = new Label();

        public RibbonBar()
        {
            _caption.Dock = DockStyle.Bottom;
            _caption.Height = 16;
            _caption.TextAlign = ContentAlignment.MiddleCenter;
            _caption.BackColor = Color.Transparent;
            _caption.ForeColor = ColorScheme.Default.GetColor(eColorSchemePart.PanelText);
            Controls.Add(_caption);
            Strip.Renderer = new RibbonBarRenderer();
            Strip.AutoSize = false;
            Padding = new Padding(0, 0, 1, 0);
        }

        /// <summary>
        /// AutoOverflowEnabled and the two item alignments are only stored, and nothing here reads
        /// them. In DotNetBar the first lets the bar collapse when the ribbon is too narrow, and
        /// the others place its items.
        /// </summary>
        public bool AutoOverflowEnabled { get; set; }
        public string LicenseKey { get; set; }
        public eHorizontalItemsAlignment HorizontalItemAlignment { get; set; }
        public eVerticalItemsAlignment VerticalItemAlignment { get; set; }
        internal override bool LargeImages { get { return true; } }

        internal override void UpdateStripColor() { Strip.BackColor = Top; }

        private static readonly Color Top = Color.FromArgb(240, 246, 255), Bottom = Color.FromArgb(199, 224, 255);

        /// <summary>Paints the bar's gradient behind its buttons (a transparent ToolStrip is drawn black under Mono).</summary>
        private sealed class RibbonBarRenderer : ToolStripSystemRenderer
        {
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                Rectangle r = e.ToolStrip.ClientRectangle;
                if (r.Width < 1 || r.Height < 1) return;
                using (var b = new LinearGradientBrush(new Rectangle(0, 0, r.Width, r.Height + 16), Top, Bottom, 90f))
                    e.Graphics.FillRectangle(b, r);
            }

            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) { }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; _caption.Text = value; }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Controls the caller adds float above the bar's own buttons.
            if (e.Control != Strip && e.Control != _caption) e.Control.BringToFront();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Rectangle r = ClientRectangle;
            if (r.Width < 2 || r.Height < 2) return;
            using (var b = new LinearGradientBrush(r, Top, Bottom, 90f))
                e.Graphics.FillRectangle(b, r);
            using (var p = new Pen(ColorScheme.Default.GetColor(eColorSchemePart.PanelBorder)))
                e.Graphics.DrawLine(p, r.Right - 1, r.Top + 2, r.Right - 1, r.Bottom - 3);
        }
    }

    /// <summary>Holds context menus: SetContextMenuEx makes an item's sub-items pop up on right-click.</summary>
    public class ContextMenuBar : Control, ISupportInitialize
    {
        private readonly Dictionary<Control, BaseItem> _menus = new Dictionary<Control, BaseItem>();

        public ContextMenuBar()
        {
            Items = new SubItemsCollection();
            Visible = false;
        }

        public SubItemsCollection Items { get; private set; }
        public bool AntiAlias { get; set; }
        public bool CanCustomize { get; set; }
        public eDotNetBarStyle Style { get; set; }

        /// <summary>Sets the item whose sub-items pop up when the control is right-clicked (null: none).</summary>
        public void SetContextMenuEx(Control control, BaseItem item)
        {
            if (!_menus.ContainsKey(control)) control.MouseUp += Control_MouseUp;
            _menus[control] = item;
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            var control = (Control)sender;
            BaseItem item;
            if (e.Button != MouseButtons.Right || !_menus.TryGetValue(control, out item)) return;
            var button = item as ButtonItem;
            if (button != null) button.Popup(control, e.Location);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A tab of the ribbon; selecting it shows its Panel.</summary>
    public class RibbonTabItem : BaseItem
    {
        public RibbonPanel Panel { get; set; }
    }

    /// <summary>The page of a ribbon tab; holds RibbonBars.</summary>
    public class RibbonPanel : Panel
    {
        public RibbonPanel()
        {
            Padding = new Padding(3, 0, 3, 3);
            BackColor = Color.FromArgb(219, 234, 253);
        }
    }

    /// <summary>The ribbon: a row of tabs over the panel of the selected tab.</summary>
    public class RibbonControl : Control
    {
        private readonly ToolStrip _tabs = new ToolStrip();
        private RibbonTabItem _selected;

        public RibbonControl()
        {
            _tabs.GripStyle = ToolStripGripStyle.Hidden;
            _tabs.RenderMode = ToolStripRenderMode.System;
            _tabs.BackColor = Color.FromArgb(191, 219, 255);
            Controls.Add(_tabs);
            Items = new SubItemsCollection();
            Items.Changed = RebuildTabs;
            Dock = DockStyle.Top;
            Height = 120;
            BackColor = Color.FromArgb(191, 219, 255);
        }

        public SubItemsCollection Items { get; private set; }

        /// <summary>The tab whose panel is shown (the first tab until another is chosen).</summary>
        public RibbonTabItem SelectedRibbonTabItem
        {
            get { return _selected; }
            set
            {
                _selected = value;
                foreach (BaseItem item in Items)
                {
                    var tab = item as RibbonTabItem;
                    if (tab == null) continue;
                    if (tab.Panel != null) tab.Panel.Visible = tab == value;
                    foreach (ToolStripItem v in tab.Views)
                    {
                        var b = v as ToolStripButton;
                        if (b != null) b.Checked = tab == value;
                    }
                }
                PerformLayout();
            }
        }

        private void RebuildTabs()
        {
            foreach (ToolStripItem old in new List<ToolStripItem>(Enumerate(_tabs.Items))) old.Dispose();
            _tabs.Items.Clear();
            RibbonTabItem first = null, chosen = null;
            foreach (BaseItem item in Items)
            {
                var tab = item as RibbonTabItem;
                if (tab == null) continue;
                if (first == null) first = tab;
                if (tab == _selected) chosen = tab;
                var b = new ToolStripButton(Markup.Strip(tab.Text));
                RibbonTabItem t = tab;
                b.Click += delegate { SelectedRibbonTabItem = t; t.RaiseClick(); };
                tab.Track(b);
                b.Visible = tab.Visible;
                _tabs.Items.Add(b);
            }
            SelectedRibbonTabItem = chosen ?? first;
        }

        private static IEnumerable<ToolStripItem> Enumerate(ToolStripItemCollection c)
        {
            foreach (ToolStripItem i in c) yield return i;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is RibbonPanel) SelectedRibbonTabItem = _selected;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            int h = _tabs.PreferredSize.Height;
            _tabs.SetBounds(0, 0, Width, h);
            foreach (Control c in Controls)
                if (c is RibbonPanel) c.SetBounds(0, h, Width, Math.Max(0, Height - h));
        }
    }
}
