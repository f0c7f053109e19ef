// Stand-in for DevExpress XtraEditors: PanelControl, LabelControl, DateEdit, ImageComboBoxEdit, the
// repository items (image combo, memo, masked text) grid columns edit with, and the editor
// container helper classes, on plain Windows Forms controls.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>
    /// This stub defines only None and Numeric. DevExpress's MaskType also has DateTime, RegEx,
    /// Regular, Simple and other kinds.
    /// </summary>
    public enum MaskType { None, Numeric }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MaskProperties
    {
        public MaskProperties() { EditMask = ""; }
        public string EditMask { get; set; }
        public MaskType MaskType { get; set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// Only Default and Simple exist here. DevExpress's BorderStyles also offers NoBorder, Flat,
    /// HotFlat, UltraFlat, Style3D and Office2003.
    /// </summary>
    public enum BorderStyles { Default, Simple }
    public enum ButtonPredefines { Combo }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; set; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (EditorButton b in buttons) Add(b); }
    }

    /// <summary>An entry of an image combo box: text, the value it stands for and an image index.</summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem() : this("", null, -1) { }
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description; Value = value; ImageIndex = imageIndex;
        }

        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; }
        public override string ToString() { return Description; }
    }

    public class ImageComboBoxItemCollection : Collection<ImageComboBoxItem>
    {
        internal Action Changed;

        public void AddRange(ImageComboBoxItem[] items) { foreach (ImageComboBoxItem i in items) Add(i); }

        /// <summary>The entry whose Value equals the value (enums and numbers compare by number), or null.</summary>
        internal ImageComboBoxItem GetItem(object value)
        {
            foreach (ImageComboBoxItem item in this)
                if (SameValue(item.Value, value)) return item;
            return null;
        }

        internal static bool SameValue(object a, object b)
        {
            if (Equals(a, b)) return true;
            if (a == null || b == null) return false;
            try
            {
                if ((a is Enum || a is IConvertible) && (b is Enum || b is IConvertible) && !(a is string) && !(b is string))
                    return Convert.ToInt64(a) == Convert.ToInt64(b);
            }
            catch (Exception) { }
            return false;
        }

        protected override void InsertItem(int index, ImageComboBoxItem item) { base.InsertItem(index, item); Notify(); }
        protected override void SetItem(int index, ImageComboBoxItem item) { base.SetItem(index, item); Notify(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Notify(); }
        protected override void ClearItems() { base.ClearItems(); Notify(); }
        private void Notify() { if (Changed != null) Changed(); }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an in-place editor, shared by the grid columns that name it as ColumnEdit.</summary>
    [ToolboxItem(false)]
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public bool AutoHeight { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, whereas DevExpress repository items hold
        /// back their change notifications between the two calls.
        /// </summary>
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items) { foreach (RepositoryItem i in items) Add(i); }
    }

    /// <summary>A text editor; Mask limits what can be typed.</summary>
    public class RepositoryItemTextEdit : RepositoryItem
    {
        public RepositoryItemTextEdit() { Mask = new Mask.MaskProperties(); }
        public Mask.MaskProperties Mask { get; private set; }
    }

    /// <summary>A multi-line text editor.</summary>
    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

    /// <summary>A drop-down of ImageComboBoxItems; cells show the image (and text) of the item matching their value.</summary>
    public class RepositoryItemImageComboBox : RepositoryItem
    {
        public RepositoryItemImageComboBox()
        {
            Items = new ImageComboBoxItemCollection();
            Buttons = new EditorButtonCollection();
        }

        public ImageComboBoxItemCollection Items { get; private set; }
        public EditorButtonCollection Buttons { get; private set; }
        /// <summary>An ImageCollection or ImageList.</summary>
        public object SmallImages { get; set; }
        /// <summary>Center shows the image alone.</summary>
        public HorzAlignment GlyphAlignment { get; set; }

        internal Image GetImage(int index)
        {
            ImageList list = ImageCollection.AsImageList(SmallImages);
            return list != null && index >= 0 && index < list.Images.Count ? list.Images[index] : null;
        }
    }
}

namespace DevExpress.XtraEditors.Container
{
    /// <summary>What an in-place editor is opened with.</summary>
    public class UpdateEditorInfoArgs : EventArgs
    {
        public UpdateEditorInfoArgs(bool makeReadOnly, Rectangle bounds, AppearanceObject appearance, object editValue, UserLookAndFeel lookAndFeel, string errorText)
        {
            MakeReadOnly = makeReadOnly; Bounds = bounds; Appearance = appearance;
            EditValue = editValue; LookAndFeel = lookAndFeel; ErrorText = errorText;
        }

        public bool MakeReadOnly { get; private set; }
        public Rectangle Bounds { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public object EditValue { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public string ErrorText { get; private set; }
    }

    /// <summary>Opens in-place editors for a control; ActivateEditor decides the value they start with.</summary>
    public class EditorContainerHelper
    {
        /// <summary>The value the active editor was opened with.</summary>
        internal object ActiveEditValue { get; private set; }

        /// <summary>
        /// This stub only records the starting value. DevExpress's helper creates, positions and
        /// shows the in-place editor.
        /// </summary>
        public virtual void ActivateEditor(RepositoryItem ritem, UpdateEditorInfoArgs args)
        {
            ActiveEditValue = args.EditValue;
        }
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    /// <summary>A panel with a simple border.</summary>
    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl()
        {
            LookAndFeel = new UserLookAndFeel();
            base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        /// <summary>Both styles draw a single line.</summary>
        public new BorderStyles BorderStyle { get; set; }

        public UserLookAndFeel LookAndFeel { get; private set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A label drawing its text with its Appearance's alignment.</summary>
    public class LabelControl : Label
    {
        public LabelControl()
        {
            Appearance = new AppearanceObject();
            SetStyle(ControlStyles.ResizeRedraw, true);
            AutoSize = true;
        }

        public AppearanceObject Appearance { get; private set; }

        /// <summary>
        /// Horizontal and Vertical both just turn on plain AutoSize in this stub and read back as
        /// Default. In DevExpress, Vertical keeps the width fixed and grows the height with word
        /// wrap.
        /// </summary>
        public LabelAutoSizeMode AutoSizeMode
        {
            get { return AutoSize ? LabelAutoSizeMode.Default : LabelAutoSizeMode.None; }
            set { AutoSize = value != LabelAutoSizeMode.None; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextOptions o = Appearance.TextOptions;
            TextFormatFlags flags = TextFormatFlags.WordBreak
                | (o.HAlignment == HorzAlignment.Center ? TextFormatFlags.HorizontalCenter : o.HAlignment == HorzAlignment.Far ? TextFormatFlags.Right : TextFormatFlags.Left)
                | (o.VAlignment == VertAlignment.Center ? TextFormatFlags.VerticalCenter : o.VAlignment == VertAlignment.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.Top);
            Color fore = Appearance.Options.UseForeColor ? Appearance.ForeColor : ForeColor;
            Font font = Appearance.Options.UseFont && Appearance.Font != null ? Appearance.Font : Font;
            TextRenderer.DrawText(e.Graphics, Text, font, ClientRectangle, Enabled ? fore : SystemColors.GrayText, flags);
        }
    }

    /// <summary>A date editor: a DateTimePicker with a check box; unchecked means no date.</summary>
    public class DateEdit : DateTimePicker
    {
        private bool _hasValue;

        public DateEdit()
        {
            ShowCheckBox = true;
            Checked = false;
            Format = DateTimePickerFormat.Short;
        }

        /// <summary>The chosen date, or DateTime.MinValue when none is chosen.</summary>
        public DateTime DateTime
        {
            get { return Checked ? Value : DateTime.MinValue; }
            set { EditValue = value == DateTime.MinValue ? (object)null : value; }
        }

        /// <summary>The chosen date as a DateTime, or null.</summary>
        public object EditValue
        {
            get { return Checked ? (object)Value : null; }
            set
            {
                if (value is DateTime) { Value = (DateTime)value; Checked = true; }
                else Checked = false;
                RaiseIfChanged();
            }
        }

        public event EventHandler EditValueChanged;

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            RaiseIfChanged(true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            RaiseIfChanged();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            RaiseIfChanged();
        }

        private void RaiseIfChanged(bool valueChanged = false)
        {
            if (_hasValue == Checked && !(valueChanged && Checked)) return;
            _hasValue = Checked;
            if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>A drop-down list of ImageComboBoxItems drawn with their images; EditValue is the chosen item's Value.</summary>
    public class ImageComboBoxEdit : ComboBox
    {
        public ImageComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
            Properties = new RepositoryItemImageComboBox();
            Properties.Items.Changed = Reload;
        }

        public RepositoryItemImageComboBox Properties { get; private set; }

        public object EditValue
        {
            get
            {
                var item = SelectedItem as ImageComboBoxItem;
                return item == null ? null : item.Value;
            }
            set { SelectedItem = Properties.Items.GetItem(value); }
        }

        private void Reload()
        {
            object value = EditValue;
            BeginUpdate();
            Items.Clear();
            foreach (ImageComboBoxItem item in Properties.Items) Items.Add(item);
            EndUpdate();
            ImageComboBoxItem again = Properties.Items.GetItem(value);
            if (again != null) SelectedItem = again;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            var item = e.Index >= 0 && e.Index < Items.Count ? Items[e.Index] as ImageComboBoxItem : null;
            if (item != null)
            {
                int x = e.Bounds.X + 2;
                Image img = Properties.GetImage(item.ImageIndex);
                if (img != null)
                {
                    int h = Math.Min(img.Height, e.Bounds.Height);
                    e.Graphics.DrawImage(img, x, e.Bounds.Y + (e.Bounds.Height - h) / 2, img.Width * h / Math.Max(1, img.Height), h);
                    x += img.Width + 3;
                }
                TextRenderer.DrawText(e.Graphics, item.Description, Font, new Rectangle(x, e.Bounds.Y, e.Bounds.Right - x, e.Bounds.Height),
                    (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
