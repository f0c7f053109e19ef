// Stand-in for the DevComponents DotNetBar items (BaseItem, ButtonItem, ComboBoxItem): plain item
// objects that are turned into ToolStrip items when a bar shows them or a menu pops up, so menus
// are real ContextMenuStrip / ToolStripDropDown popups raising the items' Click and PopupShowing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>Ordered list of items owned by a bar or by a parent item.</summary>
    public class SubItemsCollection : Collection<BaseItem>
    {
        internal Action Changed;

        public void AddRange(BaseItem[] items)
        {
            foreach (BaseItem item in items) Add(item);
        }

        protected override void InsertItem(int index, BaseItem item)
        {
            base.InsertItem(index, item);
            item.Owner = this;
            Notify();
        }

        protected override void SetItem(int index, BaseItem item)
        {
            base.SetItem(index, item);
            item.Owner = this;
            Notify();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            Notify();
        }

        protected override void ClearItems()
        {
            foreach (BaseItem item in this) item.Owner = null;
            base.ClearItems();
            Notify();
        }

        private void Notify()
        {
            if (Changed != null) Changed();
        }
    }

    /// <summary>Base of everything a bar or menu holds.</summary>
    [ToolboxItem(false)]
    public class BaseItem : Component
    {
        private string _text = "";
        private bool _visible = true, _enabled = true;
        internal string TooltipText = "";
        /// <summary>ToolStrip items currently showing this item; property changes update them.</summary>
        internal readonly List<ToolStripItem> Views = new List<ToolStripItem>();
        internal SubItemsCollection Owner;

        public BaseItem()
        {
            SubItems = new SubItemsCollection();
            SubItems.Changed = OnSubItemsChanged;
        }

        /// <summary>Called when SubItems changes.</summary>
        internal virtual void OnSubItemsChanged() { }

        /// <summary>Asks the bar showing this item to build its buttons again.</summary>
        internal void RebuildOwner()
        {
            if (Owner != null && Owner.Changed != null) Owner.Changed();
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public bool BeginGroup { get; set; }
        public bool CanCustomize { get; set; }
        public eItemAlignment ItemAlignment { get; set; }
        public SubItemsCollection SubItems { get; private set; }

        public string Text
        {
            get { return _text; }
            set { _text = value ?? ""; foreach (ToolStripItem v in Views) v.Text = Markup.Strip(_text); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; foreach (ToolStripItem v in Views) v.Visible = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; foreach (ToolStripItem v in Views) v.Enabled = value; }
        }

        public event EventHandler Click;

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null) Click(this, e);
        }

        internal void RaiseClick() { OnClick(EventArgs.Empty); }

        /// <summary>Repaints the places that show this item.</summary>
        public void Refresh()
        {
            foreach (ToolStripItem v in Views) v.Invalidate();
        }

        internal void SetTooltip(string text)
        {
            TooltipText = text ?? "";
            foreach (ToolStripItem v in Views) v.ToolTipText = TooltipText;
        }

        /// <summary>Makes the ToolStrip item that shows this item in a bar or (inMenu) in a menu.</summary>
        internal virtual ToolStripItem CreateView(bool inMenu, bool largeImages)
        {
            var v = new ToolStripLabel(Markup.Strip(Text));
            Track(v);
            return v;
        }

        internal void Track(ToolStripItem v)
        {
            v.Name = Name;
            v.Enabled = Enabled;
            v.ToolTipText = TooltipText;
            Views.Add(v);
            v.Disposed += delegate { Views.Remove(v); };
        }

        /// <summary>Fills a ToolStrip collection with views of the visible items, separators before groups.</summary>
        internal static void Fill(ToolStripItemCollection target, IEnumerable<BaseItem> items, bool inMenu, bool largeImages)
        {
            foreach (ToolStripItem old in new List<ToolStripItem>(EnumerateItems(target))) { target.Remove(old); if (!(old is ToolStripControlHost)) old.Dispose(); }
            foreach (BaseItem item in items)
            {
                if (!item.Visible && inMenu) continue;
                if (item.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                ToolStripItem view = item.CreateView(inMenu, largeImages);
                view.Visible = item.Visible;
                if (!inMenu && item.ItemAlignment == eItemAlignment.Far) view.Alignment = ToolStripItemAlignment.Right;
                target.Add(view);
            }
        }

        private static IEnumerable<ToolStripItem> EnumerateItems(ToolStripItemCollection c)
        {
            foreach (ToolStripItem i in c) yield return i;
        }
    }

    /// <summary>A button in a bar or an entry in a menu; with sub-items it opens a popup.</summary>
    public class ButtonItem : BaseItem
    {
        private Image _image;
        private ToolStripDropDown _openPopup;
        private bool _shownWithPopup;

        public ButtonItem() { }
        public ButtonItem(string name, string text) { Name = name; Text = text; }

        public Image Image
        {
            get { return _image; }
            set { _image = value; foreach (ToolStripItem v in Views) v.Image = value; }
        }
        public Image HoverImage { get; set; }
        public Image PressedImage { get; set; }
        public eButtonStyle ButtonStyle { get; set; }
        public bool AutoExpandOnClick { get; set; }
        public int ImagePaddingHorizontal { get; set; }
        public int ImagePaddingVertical { get; set; }
        public Size ImageFixedSize { get; set; }
        public ePopupAnimation PopupAnimation { get; set; }
        public int SubItemsExpandWidth { get; set; }

        /// <summary>Raised before the item's sub-items are shown, so they can be built on demand.</summary>
        public event EventHandler PopupShowing;

        private bool HasPopup { get { return SubItems.Count > 0 || PopupShowing != null; } }

        internal override void OnSubItemsChanged()
        {
            // A bar shows a plain button until the item gets sub-items, then a drop-down button.
            if (Views.Count > 0 && HasPopup != _shownWithPopup) RebuildOwner();
        }

        protected virtual void OnPopupShowing(EventArgs e)
        {
            if (PopupShowing != null) PopupShowing(this, e);
        }

        /// <summary>Closes a popup opened from this item.</summary>
        public void ClosePopup()
        {
            if (_openPopup != null && !_openPopup.IsDisposed && _openPopup.Visible) _openPopup.Close();
            foreach (ToolStripItem v in Views)
            {
                var dd = v as ToolStripDropDownItem;
                if (dd != null && dd.DropDown.Visible) dd.HideDropDown();
            }
        }

        /// <summary>Gives keyboard focus back to the window under the popup.</summary>
        public void ReleaseFocus()
        {
            if (_openPopup != null && !_openPopup.IsDisposed && _openPopup.Visible) _openPopup.Close();
        }

        /// <summary>Pops the sub-items up as a context menu at a point of a control.</summary>
        internal void Popup(Control control, Point location)
        {
            OnPopupShowing(EventArgs.Empty);
            if (_openPopup != null && !_openPopup.IsDisposed) _openPopup.Dispose();
            var menu = new ContextMenuStrip();
            if (control.Font != null) menu.Font = control.Font;
            Fill(menu.Items, SubItems, true, false);
            if (menu.Items.Count == 0) { menu.Dispose(); return; }
            _openPopup = menu;
            menu.Show(control, location);
        }

        internal override ToolStripItem CreateView(bool inMenu, bool largeImages)
        {
            string text = Markup.Strip(Text);
            ToolStripItem v;
            _shownWithPopup = HasPopup;
            if (inMenu)
            {
                var mi = new ToolStripMenuItem(text, Image);
                if (HasPopup) AttachDropDown(mi);
                mi.Click += delegate { RaiseClick(); };
                v = mi;
            }
            else if (HasPopup && !AutoExpandOnClick)
            {
                var sb = new ToolStripSplitButton(text, Image);
                AttachDropDown(sb);
                sb.ButtonClick += delegate { RaiseClick(); };
                v = sb;
            }
            else if (HasPopup)
            {
                var db = new ToolStripDropDownButton(text, Image);
                AttachDropDown(db);
                db.Click += delegate { RaiseClick(); };
                v = db;
            }
            else
            {
                var b = new ToolStripButton(text, Image);
                b.Click += delegate { RaiseClick(); };
                v = b;
            }
            if (!inMenu)
            {
                v.DisplayStyle = Image == null ? ToolStripItemDisplayStyle.Text
                    : text.Length == 0 ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                if (largeImages) { v.TextImageRelation = TextImageRelation.ImageAboveText; v.ImageScaling = ToolStripItemImageScaling.None; }
                v.MouseEnter += delegate { if (HoverImage != null) v.Image = HoverImage; };
                v.MouseLeave += delegate { v.Image = Image; };
                v.MouseDown += delegate { if (PressedImage != null) v.Image = PressedImage; };
                v.MouseUp += delegate { v.Image = HoverImage ?? Image; };
            }
            Track(v);
            return v;
        }

        /// <summary>Fills the drop-down now (so an arrow shows) and again, after PopupShowing, each time it opens.</summary>
        private void AttachDropDown(ToolStripDropDownItem owner)
        {
            FillDropDown(owner);
            owner.DropDownOpening += delegate
            {
                OnPopupShowing(EventArgs.Empty);
                FillDropDown(owner);
                _openPopup = owner.DropDown;
            };
        }

        private void FillDropDown(ToolStripDropDownItem owner)
        {
            Fill(owner.DropDownItems, SubItems, true, false);
            // Keeps the drop-down openable while the items are still to be built by PopupShowing.
            if (owner.DropDownItems.Count == 0) owner.DropDownItems.Add(new ToolStripMenuItem("...") { Enabled = false });
        }
    }

    /// <summary>A drop-down list in a bar, shown through a hosted ComboBoxEx; Click is raised when the user picks an entry.</summary>
    public class ComboBoxItem : BaseItem
    {
        private readonly Controls.ComboBoxEx _combo = new Controls.ComboBoxEx();
        private ToolStripControlHost _host;

        public ComboBoxItem()
        {
            _combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _combo.Width = 120;
            _combo.SelectionChangeCommitted += delegate { RaiseClick(); };
        }

        public ComboBoxItem(string name) : this() { Name = name; }

        /// <summary>The hosted combo box.</summary>
        public Controls.ComboBoxEx ComboBoxEx { get { return _combo; } }
        public ComboBox.ObjectCollection Items { get { return _combo.Items; } }
        public string DisplayMember { get { return _combo.DisplayMember; } set { _combo.DisplayMember = value; } }
        public int ComboWidth { get { return _combo.Width; } set { _combo.Width = value; } }
        public object SelectedItem { get { return _combo.SelectedItem; } set { _combo.SelectedItem = value; } }
        /// <summary>The text the combo box shows.</summary>
        public string ControlText { get { return _combo.Text; } set { _combo.Text = value; } }

        internal override ToolStripItem CreateView(bool inMenu, bool largeImages)
        {
            if (_host == null || _host.IsDisposed)
            {
                if (_combo.Parent != null) _combo.Parent.Controls.Remove(_combo);
                _host = new ToolStripControlHost(_combo);
                _host.AutoSize = false;
                _host.Size = new Size(_combo.Width, _combo.Height);
                Track(_host);
            }
            else if (_host.Owner != null)
            {
                _host.Owner.Items.Remove(_host);
            }
            return _host;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _combo.Dispose();
            base.Dispose(disposing);
        }
    }
}
