// Stand-in for DevExpress XtraGrid (GridControl, Views.Grid.GridView, Columns.GridColumn and the
// option objects): the view shows its DataSource (a list of objects read through TypeDescriptor, or
// a DataTable/DataView) in a DataGridView, with sorting, row selection, in-place editing, image
// combo cells, export (Export.cs) and a print preview.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridEmbeddedNavigator
    {
        public string Name { get; set; }
    }

    public class ViewCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views) { foreach (BaseView v in views) Add(v); }
    }

    /// <summary>The grid control: shows its MainView over its DataSource.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        internal readonly DataGridView Table;
        private BaseView _mainView;
        private object _dataSource;
        private int _updates;

        public GridControl()
        {
            Table = new DataGridView();
            Table.Dock = DockStyle.Fill;
            Table.AllowUserToAddRows = false;
            Table.AllowUserToDeleteRows = false;
            Table.AllowUserToResizeRows = false;
            Table.RowHeadersVisible = false;
            Table.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Table.AutoGenerateColumns = false;
            Table.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Table.BackgroundColor = SystemColors.Window;
            Table.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            Controls.Add(Table);
            RepositoryItems = new RepositoryItemCollection();
            ViewCollection = new ViewCollection();
            EmbeddedNavigator = new GridEmbeddedNavigator();
            Size = new Size(400, 200);
        }

        public RepositoryItemCollection RepositoryItems { get; private set; }
        public ViewCollection ViewCollection { get; private set; }
        public GridEmbeddedNavigator EmbeddedNavigator { get; private set; }
        public bool ShowOnlyPredefinedDetails { get; set; }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value;
                if (value != null && value.GridControl != this) value.GridControl = this;
                Refill();
            }
        }

        /// <summary>A list of objects, a DataTable, DataView, DataSet or other list source.</summary>
        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; Refill(); }
        }

        public void BeginUpdate() { _updates++; }

        /// <summary>Ends an update; the last one reloads the rows from the DataSource.</summary>
        public void EndUpdate()
        {
            if (_updates > 0) _updates--;
            Refill();
        }

        internal void Refill()
        {
            var view = _mainView as GridView;
            if (_updates == 0 && view != null) view.Bind(_dataSource);
        }

        /// <summary>Shows the rows of the main view in a print preview window (from which they can be printed).
        /// Where no printer is installed, the pages are shown as images instead.</summary>
        public void ShowPrintPreview()
        {
            var view = _mainView as GridView;
            if (view == null) return;
            if (!HasPrinter())
            {
                ShowPageImages(view.RenderPages());
                return;
            }
            using (PrintDocument doc = view.CreatePrintDocument())
            using (var dlg = new PrintPreviewDialog())
            {
                dlg.Document = doc;
                dlg.Width = 800;
                dlg.Height = 600;
                dlg.ShowDialog(FindForm());
            }
        }

        private static bool HasPrinter()
        {
            try { return PrinterSettings.InstalledPrinters.Count > 0; }
            catch (Exception) { return false; }
        }

        private void ShowPageImages(List<Image> pages)
        {
            using (var form = new Form { Text = "Print Preview", Width = 880, Height = 700, StartPosition = FormStartPosition.CenterParent })
            {
                var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = SystemColors.AppWorkspace };
                foreach (Image page in pages)
                    panel.Controls.Add(new PictureBox { Image = page, Size = page.Size, Margin = new Padding(10) });
                form.Controls.Add(panel);
                form.ShowDialog(FindForm());
                foreach (Image page in pages) page.Dispose();
            }
        }

        void ISupportInitialize.BeginInit() { _updates++; }
        void ISupportInitialize.EndInit() { EndUpdate(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>Base of the grid's views.</summary>
    [ToolboxItem(false)]
    public class BaseView : Component, ISupportInitialize
    {
        private GridControl _grid;

        public string Name { get; set; }
        public string PaintStyleName { get; set; }

        public GridControl GridControl
        {
            get { return _grid; }
            set
            {
                _grid = value;
                if (value != null && value.MainView == null) value.MainView = this;
            }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { if (_grid != null) _grid.Refill(); }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class FormatInfo
    {
        public FormatInfo() { FormatString = ""; }
        public string FormatString { get; set; }

        /// <summary>Formats a value: "{0:...}" composite strings and single-letter standard formats apply.</summary>
        internal string Format(object value)
        {
            if (value == null || value is DBNull) return "";
            string f = FormatString ?? "";
            try
            {
                if (f.Contains("{0")) return string.Format(CultureInfo.CurrentCulture, f, value);
                var formattable = value as IFormattable;
                // Only composite strings containing "{0" and one-letter standard formats take
                // effect in this stub. A longer string such as "n2" or "dd/MM/yyyy" falls through
                // to the plain culture conversion below. DevExpress, by contrast, applies such a
                // format string when its format type matches the value.
                if (f.Length == 1 && formattable != null) return formattable.ToString(f, CultureInfo.CurrentCulture);
            }
            catch (FormatException) { }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class OptionsColumn
    {
        public OptionsColumn() { AllowEdit = true; ShowCaption = true; AllowSize = true; AllowMove = true; AllowMoveToCustomizationForm = true; }
        public bool AllowEdit { get; set; }
        public bool ReadOnly { get; set; }
        public bool FixedWidth { get; set; }
        public bool ShowCaption { get; set; }
        public bool AllowSize { get; set; }
        /// <summary>
        /// AllowMove and AllowMoveToCustomizationForm are only stored in this stub. The
        /// DataGridView keeps its default of not letting the user reorder columns, whereas
        /// DevExpress lets a header be dragged to a new position by default.
        /// </summary>
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
    }

    /// <summary>A column of a GridView, showing the FieldName property of each row.</summary>
    [ToolboxItem(false)]
    public class GridColumn : Component
    {
        private int _visibleIndex = -1;
        internal GridView View;

        public GridColumn()
        {
            Caption = ""; FieldName = ""; Width = 75;
            OptionsColumn = new OptionsColumn();
            DisplayFormat = new FormatInfo();
            AppearanceCell = new AppearanceObject();
        }

        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string ToolTip { get; set; }
        public int Width { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get; private set; }
        public FormatInfo DisplayFormat { get; private set; }
        public AppearanceObject AppearanceCell { get; private set; }

        public bool Visible
        {
            get { return _visibleIndex >= 0; }
            set
            {
                if (value == Visible) return;
                // Showing a column stores int.MaxValue, so VisibleIndex then reads int.MaxValue
                // instead of the column's position among the shown columns, as it would in
                // DevExpress. The column still ends up after the others because BuildColumns
                // orders by this value, with declaration order breaking ties.
                _visibleIndex = value ? int.MaxValue : -1;
                if (View != null) View.LayoutChanged();
            }
        }

        /// <summary>Position among the shown columns; -1 hides the column.</summary>
        public int VisibleIndex
        {
            get { return _visibleIndex; }
            set { _visibleIndex = value; if (View != null) View.LayoutChanged(); }
        }

        public ColumnSortOrder SortOrder
        {
            get
            {
                if (View != null) foreach (GridColumnSortInfo s in View.SortInfo) if (s.Column == this) return s.SortOrder;
                return ColumnSortOrder.None;
            }
            set
            {
                if (View == null) return;
                for (int i = View.SortInfo.Count - 1; i >= 0; i--) if (View.SortInfo[i].Column == this) View.SortInfo.RemoveAt(i);
                if (value != ColumnSortOrder.None) View.SortInfo.Add(new GridColumnSortInfo(this, value));
            }
        }

        internal string DisplayCaption
        {
            get { return string.IsNullOrEmpty(Caption) ? FieldName : Caption; }
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView _view;
        internal GridColumnCollection(GridView view) { _view = view; }

        public void AddRange(GridColumn[] columns) { foreach (GridColumn c in columns) Add(c); }

        protected override void InsertItem(int index, GridColumn item) { base.InsertItem(index, item); item.View = _view; _view.LayoutChanged(); }
        protected override void RemoveItem(int index) { this[index].View = null; base.RemoveItem(index); _view.LayoutChanged(); }
    }

    /// <summary>One sort key of a view.</summary>
    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder) { Column = column; SortOrder = sortOrder; }
        public GridColumn Column { get; private set; }
        public ColumnSortOrder SortOrder { get; private set; }
    }

    public class GridColumnSortInfoCollection : Collection<GridColumnSortInfo>
    {
        private readonly GridView _view;
        internal GridColumnSortInfoCollection(GridView view) { _view = view; }

        public void AddRange(GridColumnSortInfo[] infos) { foreach (GridColumnSortInfo s in infos) Add(s); }

        protected override void InsertItem(int index, GridColumnSortInfo item) { base.InsertItem(index, item); _view.Resort(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); _view.Resort(); }
        protected override void ClearItems() { base.ClearItems(); _view.Resort(); }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DetailExpandButtonMode { Default, AlwaysEnabled, CheckAllDetails }
    public enum DrawFocusRectStyle { CellFocus, RowFocus }

    /// <summary>
    /// Only Empty, EvenRow, OddRow, HeaderPanel and SelectedRow are read by this stub. FocusedRow,
    /// Row and ColumnFilterButton are stored but never applied, unlike DevExpress, which paints the
    /// grid with them.
    /// </summary>
    public class GridViewAppearances
    {
        public GridViewAppearances()
        {
            ColumnFilterButton = new AppearanceObject(); Empty = new AppearanceObject(); EvenRow = new AppearanceObject();
            OddRow = new AppearanceObject(); FocusedRow = new AppearanceObject(); HeaderPanel = new AppearanceObject();
            Row = new AppearanceObject(); SelectedRow = new AppearanceObject();
        }

        public AppearanceObject ColumnFilterButton { get; private set; }
        public AppearanceObject Empty { get; private set; }
        public AppearanceObject EvenRow { get; private set; }
        public AppearanceObject OddRow { get; private set; }
        public AppearanceObject FocusedRow { get; private set; }
        public AppearanceObject HeaderPanel { get; private set; }
        public AppearanceObject Row { get; private set; }
        public AppearanceObject SelectedRow { get; private set; }
    }

    public class GridOptionsBehavior { public GridOptionsBehavior() { Editable = true; } public bool Editable { get; set; } }
    public class GridOptionsDetail { public bool ShowDetailTabs { get; set; } public DetailExpandButtonMode SmartDetailExpandButtonMode { get; set; } }
    public class GridOptionsPrint
    {
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool PrintDetails { get; set; }
        public bool PrintFooter { get; set; }
    }
    public class GridOptionsSelection
    {
        public GridOptionsSelection() { EnableAppearanceFocusedCell = true; }
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool MultiSelect { get; set; }
    }
    public class GridOptionsView
    {
        public GridOptionsView() { ShowGroupPanel = true; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool RowAutoHeight { get; set; }
        /// <summary>
        /// ShowGroupPanel defaults to true but only sets a flag in this stub, which has no group
        /// panel and no grouping at all. In DevExpress, this setting shows a group panel above the
        /// column headers.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
    }

    /// <summary>A table view: one row per item of the data source, the visible columns in VisibleIndex order.
    /// Row handles are the positions of the rows as shown (after sorting).</summary>
    public partial class GridView : BaseView
    {
        private readonly List<object> _rows = new List<object>();
        private PropertyDescriptorCollection _props = new PropertyDescriptorCollection(null);
        private readonly List<GridColumn> _shown = new List<GridColumn>();
        private DataGridView _table;
        private bool _filling;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo = new GridColumnSortInfoCollection(this);
            Appearance = new GridViewAppearances();
            OptionsBehavior = new GridOptionsBehavior();
            OptionsDetail = new GridOptionsDetail();
            OptionsPrint = new GridOptionsPrint();
            OptionsSelection = new GridOptionsSelection();
            OptionsView = new GridOptionsView();
        }

        public GridColumnCollection Columns { get; private set; }
        public GridColumnSortInfoCollection SortInfo { get; private set; }
        public GridViewAppearances Appearance { get; private set; }
        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsDetail OptionsDetail { get; private set; }
        public GridOptionsPrint OptionsPrint { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public GridOptionsView OptionsView { get; private set; }
        public DrawFocusRectStyle FocusRectStyle { get; set; }

        /// <summary>Raised before a cell editor opens; Cancel keeps the cell read-only.</summary>
        public event CancelEventHandler ShowingEditor;

        public int RowCount { get { return _rows.Count; } }

        /// <summary>The row's data object (a DataRowView for tables), or null.</summary>
        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _rows.Count ? _rows[rowHandle] : null;
        }

        /// <summary>Handles of the selected rows, ascending (the focused row when none is selected).</summary>
        public int[] GetSelectedRows()
        {
            var result = new List<int>();
            if (_table != null)
                foreach (DataGridViewRow r in _table.SelectedRows) result.Add(r.Index);
            if (result.Count == 0 && FocusedRowHandle >= 0) result.Add(FocusedRowHandle);
            result.Sort();
            return result.ToArray();
        }

        public int FocusedRowHandle
        {
            get { return _table != null && _table.CurrentCell != null ? _table.CurrentCell.RowIndex : int.MinValue; }
            set
            {
                if (_table == null || value < 0 || value >= _table.Rows.Count || _table.Columns.Count == 0) return;
                _table.CurrentCell = _table.Rows[value].Cells[FirstShownColumnIndex()];
            }
        }

        public GridColumn FocusedColumn
        {
            get
            {
                if (_table == null || _table.CurrentCell == null) return null;
                return _table.Columns[_table.CurrentCell.ColumnIndex].Tag as GridColumn;
            }
        }

        /// <summary>Re-reads the columns and every row's values and redraws.</summary>
        public void LayoutChanged()
        {
            if (GridControl != null) GridControl.Refill();
        }

        internal void Resort()
        {
            if (_table == null || _filling) return;
            SortRows();
            FillRows();
        }

        internal IList<GridColumn> ShownColumns { get { return _shown; } }

        internal void Bind(object dataSource)
        {
            DataGridView table = GridControl == null ? null : GridControl.Table;
            if (table == null) return;
            if (_table != table) Attach(table);
            IList list = ToList(dataSource);
            _rows.Clear();
            if (list != null) foreach (object o in list) _rows.Add(o);
            _props = GetProperties(list);
            BuildColumns();
            SortRows();
            FillRows();
        }

        private static IList ToList(object source)
        {
            if (source == null) return null;
            var ds = source as DataSet;
            if (ds != null) source = ds.Tables.Count > 0 ? ds.Tables[0] : null;
            var lsrc = source as IListSource;
            if (lsrc != null) source = lsrc.GetList();
            var list = source as IList;
            if (list != null || source == null) return list;
            var e = source as IEnumerable;
            if (e == null) return null;
            var copy = new ArrayList();
            foreach (object o in e) copy.Add(o);
            return copy;
        }

        private static PropertyDescriptorCollection GetProperties(IList list)
        {
            var typed = list as ITypedList;
            if (typed != null) return typed.GetItemProperties(null);
            if (list != null && list.Count > 0 && list[0] != null) return TypeDescriptor.GetProperties(list[0]);
            if (list != null)
                foreach (Type i in list.GetType().GetInterfaces())
                    if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                        return TypeDescriptor.GetProperties(i.GetGenericArguments()[0]);
            return new PropertyDescriptorCollection(null);
        }

        internal object GetValue(object row, GridColumn column)
        {
            PropertyDescriptor p = row == null ? null : _props.Find(column.FieldName, true);
            if (p == null && row != null) p = TypeDescriptor.GetProperties(row).Find(column.FieldName, true);
            return p == null ? null : p.GetValue(row);
        }

        /// <summary>The text a cell shows: the image combo item's description or the formatted value.</summary>
        internal string GetDisplayText(int rowHandle, GridColumn column)
        {
            object value = GetValue(GetRow(rowHandle), column);
            var combo = column.ColumnEdit as RepositoryItemImageComboBox;
            if (combo != null)
            {
                ImageComboBoxItem item = combo.Items.GetItem(value);
                if (item != null) return item.Description ?? "";
            }
            return column.DisplayFormat.Format(value);
        }

        private void Attach(DataGridView table)
        {
            _table = table;
            table.ColumnHeaderMouseClick += Table_ColumnHeaderMouseClick;
            table.CellFormatting += Table_CellFormatting;
            table.CellPainting += Table_CellPainting;
            table.CellBeginEdit += Table_CellBeginEdit;
            table.CellValueChanged += Table_CellValueChanged;
            table.CellContentClick += (s, e) =>
            {
                // A check box takes effect at once rather than when the cell is left.
                if (e.RowIndex < 0 || e.ColumnIndex < 0 || !(table.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) || table.Columns[e.ColumnIndex].ReadOnly) return;
                table.CommitEdit(DataGridViewDataErrorContexts.Commit);
                Push(e.RowIndex, e.ColumnIndex, table.Rows[e.RowIndex].Cells[e.ColumnIndex].EditedFormattedValue);
            };
            table.EditingControlShowing += Table_EditingControlShowing;
            table.DataError += delegate(object s, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
        }

        private int FirstShownColumnIndex()
        {
            for (int i = 0; i < _table.Columns.Count; i++) if (_table.Columns[i].Visible) return i;
            return 0;
        }

        private void BuildColumns()
        {
            _shown.Clear();
            foreach (GridColumn c in Columns) if (c.Visible) _shown.Add(c);
            // A stable sort keeps the declaration order among equal VisibleIndex values.
            var ordered = new List<KeyValuePair<int, GridColumn>>();
            for (int i = 0; i < _shown.Count; i++) ordered.Add(new KeyValuePair<int, GridColumn>(i, _shown[i]));
            ordered.Sort((a, b) => a.Value.VisibleIndex != b.Value.VisibleIndex ? a.Value.VisibleIndex.CompareTo(b.Value.VisibleIndex) : a.Key.CompareTo(b.Key));
            _shown.Clear();
            foreach (var kv in ordered) _shown.Add(kv.Value);

            _table.Columns.Clear();
            bool wrap = false;
            foreach (GridColumn c in _shown)
            {
                PropertyDescriptor p = _props.Find(c.FieldName, true);
                Type type = p == null ? typeof(object) : p.PropertyType;
                DataGridViewColumn col = type == typeof(bool) && c.ColumnEdit == null
                    ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                col.Tag = c;
                col.Name = c.Name ?? c.FieldName;
                col.HeaderText = c.OptionsColumn.ShowCaption ? c.DisplayCaption : "";
                col.ToolTipText = c.ToolTip ?? "";
                col.SortMode = DataGridViewColumnSortMode.Programmatic;
                col.ValueType = Nullable.GetUnderlyingType(type) ?? type;
                col.ReadOnly = !OptionsBehavior.Editable || !c.OptionsColumn.AllowEdit || c.OptionsColumn.ReadOnly || p == null || p.IsReadOnly
                    || (c.ColumnEdit != null && c.ColumnEdit.ReadOnly);
                if (c.OptionsColumn.FixedWidth || !c.OptionsColumn.AllowSize)
                {
                    col.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    col.Width = Math.Max(c.Width, 5);
                    col.Resizable = DataGridViewTriState.False;
                }
                else col.FillWeight = Math.Max(c.Width, 1);
                if (c.AppearanceCell.TextOptions.WordWrap == WordWrap.Wrap || c.ColumnEdit is RepositoryItemMemoEdit)
                {
                    col.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                    wrap = true;
                }
                _table.Columns.Add(col);
            }

            _table.MultiSelect = OptionsSelection.MultiSelect;
            _table.ReadOnly = false;
            _table.AutoSizeRowsMode = OptionsView.RowAutoHeight && wrap ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None;
            if (Appearance.Empty.Options.UseBackColor) _table.BackgroundColor = Appearance.Empty.BackColor;
            if (Appearance.HeaderPanel.Options.UseBackColor || Appearance.HeaderPanel.Options.UseFont)
            {
                _table.EnableHeadersVisualStyles = false;
                if (Appearance.HeaderPanel.Options.UseBackColor) _table.ColumnHeadersDefaultCellStyle.BackColor = Appearance.HeaderPanel.BackColor;
                if (Appearance.HeaderPanel.Options.UseFont && Appearance.HeaderPanel.Font != null) _table.ColumnHeadersDefaultCellStyle.Font = Appearance.HeaderPanel.Font;
            }
            if (OptionsView.EnableAppearanceEvenRow && Appearance.EvenRow.Options.UseBackColor) _table.RowsDefaultCellStyle.BackColor = Appearance.EvenRow.BackColor;
            if (OptionsView.EnableAppearanceOddRow && Appearance.OddRow.Options.UseBackColor) _table.AlternatingRowsDefaultCellStyle.BackColor = Appearance.OddRow.BackColor;
            if (Appearance.SelectedRow.Options.UseBackColor)
            {
                _table.DefaultCellStyle.SelectionBackColor = Appearance.SelectedRow.BackColor;
                _table.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
                _table.AlternatingRowsDefaultCellStyle.SelectionBackColor = Appearance.SelectedRow.BackColor;
                _table.RowsDefaultCellStyle.SelectionBackColor = Appearance.SelectedRow.BackColor;
            }
        }

        private void SortRows()
        {
            if (SortInfo.Count == 0) return;
            var keyed = new List<KeyValuePair<int, object>>();
            for (int i = 0; i < _rows.Count; i++) keyed.Add(new KeyValuePair<int, object>(i, _rows[i]));
            keyed.Sort((a, b) =>
            {
                foreach (GridColumnSortInfo s in SortInfo)
                {
                    int c = CompareValues(GetValue(a.Value, s.Column), GetValue(b.Value, s.Column));
                    if (c != 0) return s.SortOrder == ColumnSortOrder.Descending ? -c : c;
                }
                return a.Key.CompareTo(b.Key);
            });
            _rows.Clear();
            foreach (var kv in keyed) _rows.Add(kv.Value);
        }

        internal static int CompareValues(object a, object b)
        {
            if (a is DBNull) a = null;
            if (b is DBNull) b = null;
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string || b is string) return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
            var ca = a as IComparable;
            if (ca != null && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        private void FillRows()
        {
            var selected = new HashSet<object>();
            foreach (int h in GetSelectedRows()) if (h >= 0 && h < _table.Rows.Count && _table.Rows[h].Tag != null) selected.Add(_table.Rows[h].Tag);
            int firstShown = _table.Rows.Count > 0 ? Math.Max(0, _table.FirstDisplayedScrollingRowIndex) : 0;
            _filling = true;
            try
            {
                _table.Rows.Clear();
                foreach (object row in _rows)
                {
                    var values = new object[_shown.Count];
                    for (int i = 0; i < _shown.Count; i++) values[i] = GetValue(row, _shown[i]);
                    int index = _table.Rows.Add(values);
                    _table.Rows[index].Tag = row;
                }
                _table.ClearSelection();
                for (int i = 0; i < _table.Rows.Count; i++)
                    if (selected.Contains(_table.Rows[i].Tag)) _table.Rows[i].Selected = true;
                if (_table.Rows.Count > 0 && selected.Count == 0 && _table.CurrentRow != null) _table.CurrentRow.Selected = true;
                if (firstShown > 0 && firstShown < _table.Rows.Count) _table.FirstDisplayedScrollingRowIndex = firstShown;
                foreach (DataGridViewColumn col in _table.Columns)
                {
                    var c = (GridColumn)col.Tag;
                    col.HeaderCell.SortGlyphDirection = c.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending
                        : c.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
                }
            }
            finally { _filling = false; }
        }

        private void Table_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || e.ColumnIndex < 0) return;
            var column = (GridColumn)_table.Columns[e.ColumnIndex].Tag;
            ColumnSortOrder next = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            _filling = true;
            // Every left click on a header replaces the whole sort with this one column, switching
            // to Descending only when it was already Ascending. In DevExpress, Shift+click adds
            // the column to the existing sort instead of replacing it. Clearing SortInfo while
            // _filling is set stops Resort from redrawing in between, so the rows are sorted and
            // refilled once, on the Add.
            SortInfo.Clear();
            _filling = false;
            SortInfo.Add(new GridColumnSortInfo(column, next));
        }

        private void Table_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var column = (GridColumn)_table.Columns[e.ColumnIndex].Tag;
            if (_table.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) return;
            if (column.ColumnEdit is RepositoryItemImageComboBox || column.DisplayFormat.FormatString.Length > 0)
            {
                e.Value = GetDisplayText(e.RowIndex, column);
                e.FormattingApplied = true;
            }
        }

        private void Table_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var combo = ((GridColumn)_table.Columns[e.ColumnIndex].Tag).ColumnEdit as RepositoryItemImageComboBox;
            if (combo == null) return;
            ImageComboBoxItem item = combo.Items.GetItem(GetValue(GetRow(e.RowIndex), (GridColumn)_table.Columns[e.ColumnIndex].Tag));
            Image img = item == null ? null : combo.GetImage(item.ImageIndex);
            e.PaintBackground(e.CellBounds, (e.State & DataGridViewElementStates.Selected) != 0);
            Rectangle r = e.CellBounds;
            int x = r.X + 2;
            if (img != null)
            {
                if (combo.GlyphAlignment == HorzAlignment.Center) x = r.X + (r.Width - img.Width) / 2;
                e.Graphics.DrawImage(img, x, r.Y + (r.Height - img.Height) / 2, img.Width, img.Height);
                x += img.Width + 3;
            }
            if (item != null && combo.GlyphAlignment != HorzAlignment.Center)
                TextRenderer.DrawText(e.Graphics, item.Description, e.CellStyle.Font, new Rectangle(x, r.Y, r.Right - x, r.Height), e.CellStyle.ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            e.Handled = true;
        }

        private void Table_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (ShowingEditor == null) return;
            var args = new CancelEventArgs();
            ShowingEditor(this, args);
            e.Cancel = args.Cancel;
        }

        private void Table_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            e.Control.KeyPress -= NumericKeyPress;
            GridColumn column = FocusedColumn;
            var text = column == null ? null : column.ColumnEdit as RepositoryItemTextEdit;
            if (text != null && text.Mask.MaskType == XtraEditors.Mask.MaskType.Numeric) e.Control.KeyPress += NumericKeyPress;
        }

        private void NumericKeyPress(object sender, KeyPressEventArgs e)
        {
            GridColumn column = FocusedColumn;
            var text = column == null ? null : column.ColumnEdit as RepositoryItemTextEdit;
            // The numeric mask only filters keystrokes here: digits, control keys and '-' always
            // pass, and the culture's decimal separator passes only when EditMask contains a
            // literal ".". The text as a whole is never checked against the mask. A mask such as
            // "n2" therefore rejects the decimal separator in this stub, while the DevExpress
            // numeric mask accepts two decimal places for it and keeps the entry in the mask's
            // format.
            if (text == null || text.Mask.MaskType != XtraEditors.Mask.MaskType.Numeric || char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar)) return;
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            bool decimals = text.Mask.EditMask.Contains(".");
            if (!(e.KeyChar == '-' || (decimals && sep.IndexOf(e.KeyChar) >= 0))) e.Handled = true;
        }

        private void Table_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_filling || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            Push(e.RowIndex, e.ColumnIndex, _table.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
        }

        /// <summary>Writes an edited cell value into the row's property.</summary>
        private void Push(int rowIndex, int columnIndex, object value)
        {
            object row = _table.Rows[rowIndex].Tag;
            var column = (GridColumn)_table.Columns[columnIndex].Tag;
            PropertyDescriptor p = _props.Find(column.FieldName, true);
            if (row == null || p == null || p.IsReadOnly) return;
            try
            {
                Type target = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (value == null || value is DBNull) value = p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null ? Activator.CreateInstance(target) : null;
                else if (!target.IsInstanceOfType(value))
                    value = target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
                p.SetValue(row, value);
                var editable = row as IEditableObject;
                if (editable != null) editable.EndEdit();
            }
            catch (Exception ex)
            {
                if (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException) return;
                throw;
            }
        }

        /// <summary>A document printing the shown columns and rows, header repeated on each page.</summary>
        internal PrintDocument CreatePrintDocument()
        {
            var doc = new PrintDocument();
            doc.DocumentName = string.IsNullOrEmpty(Name) ? "Grid" : Name;
            int next = 0;
            doc.BeginPrint += delegate { next = 0; };
            doc.PrintPage += (s, e) =>
            {
                bool more;
                next = PrintPage(e.Graphics, e.MarginBounds, next, out more);
                e.HasMorePages = more;
            };
            return doc;
        }

        /// <summary>The pages as images (A4 at 100 dpi), for a preview where no printer is installed.</summary>
        internal List<Image> RenderPages()
        {
            var pages = new List<Image>();
            bool more = true;
            for (int next = 0; more && pages.Count < 500;)
            {
                var page = new Bitmap(827, 1169);
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    next = PrintPage(g, new Rectangle(60, 60, 707, 1049), next, out more);
                }
                pages.Add(page);
            }
            return pages;
        }

        private int PrintPage(Graphics g, Rectangle m, int firstRow, out bool more)
        {
            int total = 0;
            foreach (GridColumn c in _shown) total += Math.Max(c.Width, 10);
            if (_shown.Count == 0 || total == 0) { more = false; return 0; }
            float scale = (float)m.Width / total;
            Font font = _table != null ? _table.Font : SystemFonts.DefaultFont;
            using (var bold = new Font(font, FontStyle.Bold))
            using (var sf = new StringFormat { Trimming = StringTrimming.EllipsisCharacter })
            {
                float y = m.Top;
                float h = bold.GetHeight(g) + 6;
                float x = m.Left;
                g.FillRectangle(Brushes.Gainsboro, m.Left, y, m.Width, h);
                foreach (GridColumn c in _shown)
                {
                    float w = Math.Max(c.Width, 10) * scale;
                    g.DrawString(c.OptionsColumn.ShowCaption ? c.DisplayCaption : "", bold, Brushes.Black, new RectangleF(x + 2, y + 3, w - 4, h - 3), sf);
                    g.DrawRectangle(Pens.Gray, x, y, w, h);
                    x += w;
                }
                y += h;
                int row = firstRow;
                for (; row < _rows.Count; row++)
                {
                    float rh = font.GetHeight(g) + 6;
                    x = m.Left;
                    foreach (GridColumn c in _shown)
                    {
                        float w = Math.Max(c.Width, 10) * scale;
                        if (c.AppearanceCell.TextOptions.WordWrap == WordWrap.Wrap || c.ColumnEdit is RepositoryItemMemoEdit)
                            rh = Math.Max(rh, g.MeasureString(GetDisplayText(row, c), font, (int)Math.Max(1, w - 4)).Height + 6);
                        x += w;
                    }
                    if (y + rh > m.Bottom && row > firstRow) break;
                    // Printing shades odd rows only, which here means odd row handles.
                    // OptionsPrint.EnableAppearanceEvenRow, PrintDetails and PrintFooter are never
                    // read, so even rows, detail views and footers are not printed, unlike
                    // DevExpress, which honours these print options.
                    if (OptionsPrint.EnableAppearanceOddRow && row % 2 == 1 && Appearance.OddRow.Options.UseBackColor)
                        using (var b = new SolidBrush(Appearance.OddRow.BackColor)) g.FillRectangle(b, m.Left, y, m.Width, rh);
                    x = m.Left;
                    foreach (GridColumn c in _shown)
                    {
                        float w = Math.Max(c.Width, 10) * scale;
                        var combo = c.ColumnEdit as RepositoryItemImageComboBox;
                        ImageComboBoxItem item = combo == null ? null : combo.Items.GetItem(GetValue(GetRow(row), c));
                        Image img = item == null ? null : combo.GetImage(item.ImageIndex);
                        if (img != null) g.DrawImage(img, x + (w - img.Width) / 2, y + (rh - img.Height) / 2, img.Width, img.Height);
                        else g.DrawString(GetDisplayText(row, c), font, Brushes.Black, new RectangleF(x + 2, y + 3, w - 4, rh - 3), sf);
                        g.DrawRectangle(Pens.LightGray, x, y, w, rh);
                        x += w;
                    }
                    y += rh;
                }
                more = row < _rows.Count;
                return row;
            }
        }
    }
}
