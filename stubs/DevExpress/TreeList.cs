// Stand-in for DevExpress XtraTreeList (TreeList, Nodes.TreeListNode/TreeListNodes,
// Columns.TreeListColumn, hit info, events): a node model with column values shown through a
// TreeView. Nodes can announce children they do not have yet (HasChildren), which are loaded in
// BeforeExpand; hidden nodes (Visible = false) and sorting on any column, shown or not, are applied
// to the TreeView whenever the model changes outside BeginUpdate/EndUpdate and BeginSort/EndSort.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Container;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public TreeListOptionsColumn() { AllowEdit = true; AllowMove = true; AllowMoveToCustomizationForm = true; AllowSize = true; }
        public bool AllowEdit { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
        public bool AllowSize { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>A column of node values; VisibleIndex 0 is the one the tree shows, the others can still sort.</summary>
    [ToolboxItem(false)]
    public class TreeListColumn : Component
    {
        private SortOrder _sortOrder = SortOrder.None;
        internal TreeList Tree;
        internal int SortSequence;

        public TreeListColumn() { VisibleIndex = -1; FieldName = ""; OptionsColumn = new TreeListOptionsColumn(); }

        public string Name { get; set; }
        public string FieldName { get; set; }
        public int MinWidth { get; set; }
        public int VisibleIndex { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; private set; }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set
            {
                if (value != SortOrder.None && (_sortOrder == SortOrder.None || Tree == null)) SortSequence = Tree == null ? 0 : ++Tree.SortCounter;
                _sortOrder = value;
                if (Tree != null) Tree.Sync();
            }
        }
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        private readonly TreeList _tree;
        internal TreeListColumnCollection(TreeList tree) { _tree = tree; }

        public void AddRange(TreeListColumn[] columns) { foreach (TreeListColumn c in columns) Add(c); }

        protected override void InsertItem(int index, TreeListColumn item) { base.InsertItem(index, item); item.Tree = _tree; _tree.Sync(); }
        protected override void RemoveItem(int index) { this[index].Tree = null; base.RemoveItem(index); _tree.Sync(); }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>The child nodes of a node, or the top nodes of a tree.</summary>
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        internal readonly List<TreeListNode> List = new List<TreeListNode>();

        public TreeListNodes(TreeList treeList, TreeListNode parentNode) { TreeList = treeList; ParentNode = parentNode; }

        public TreeList TreeList { get; private set; }
        public TreeListNode ParentNode { get; private set; }
        public int Count { get { return List.Count; } }
        /// <summary>The node at the index, or null when there is none.</summary>
        public TreeListNode this[int index] { get { return index >= 0 && index < List.Count ? List[index] : null; } }
        public TreeListNode FirstNode { get { return List.Count > 0 ? List[0] : null; } }

        public IEnumerator<TreeListNode> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }
    }

    /// <summary>A node: a value per column, images, children and its expanded/visible state.</summary>
    public class TreeListNode
    {
        private object[] _values = new object[0];
        private bool _visible = true, _expanded, _hasChildren;
        private int _imageIndex = -1, _selectImageIndex = -1, _stateImageIndex = -1;
        internal TreeNode View;

        public TreeListNode(int id, TreeListNodes owner)
        {
            Id = id;
            Owner = owner;
            TreeList = owner == null ? null : owner.TreeList;
            Nodes = new TreeListNodes(TreeList, this);
        }

        public int Id { get; private set; }
        public TreeListNodes Owner { get; internal set; }
        public TreeList TreeList { get; private set; }
        public TreeListNodes Nodes { get; private set; }
        public object Tag { get; set; }
        public TreeListNode ParentNode { get { return Owner == null ? null : Owner.ParentNode; } }
        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }

        public bool Visible { get { return _visible; } set { _visible = value; Changed(); } }
        public int ImageIndex { get { return _imageIndex; } set { _imageIndex = value; Changed(); } }
        public int SelectImageIndex { get { return _selectImageIndex; } set { _selectImageIndex = value; Changed(); } }
        public int StateImageIndex { get { return _stateImageIndex; } set { _stateImageIndex = value; Changed(); } }

        /// <summary>True when the node has children or was told it has some still to be loaded (shows an expand button).</summary>
        public bool HasChildren
        {
            get { return _hasChildren || Nodes.Count > 0; }
            set { _hasChildren = value; Changed(); }
        }

        internal bool AnnouncesChildren { get { return _hasChildren; } }

        /// <summary>Setting it raises the tree's BeforeExpand / BeforeCollapse first, which may load the children.</summary>
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (value == _expanded) return;
                if (TreeList != null && !TreeList.AskExpand(this, value)) return;
                _expanded = value;
                Changed();
            }
        }

        internal void SetExpanded(bool value) { _expanded = value; }

        /// <summary>The value in a column, given as a TreeListColumn, its index or its FieldName.</summary>
        public object this[object column]
        {
            get
            {
                int i = ColumnIndex(column);
                return i >= 0 && i < _values.Length ? _values[i] : null;
            }
            set
            {
                int i = ColumnIndex(column);
                if (i < 0) return;
                if (i >= _values.Length) Array.Resize(ref _values, i + 1);
                _values[i] = value;
                Changed();
            }
        }

        internal void SetValues(object data)
        {
            var array = data as object[];
            _values = array != null ? (object[])array.Clone() : new[] { data };
        }

        private int ColumnIndex(object column)
        {
            if (column is int) return (int)column;
            var c = column as TreeListColumn;
            if (c != null) return TreeList == null ? -1 : TreeList.Columns.IndexOf(c);
            var name = column as string;
            if (name != null && TreeList != null)
                for (int i = 0; i < TreeList.Columns.Count; i++) if (TreeList.Columns[i].FieldName == name) return i;
            return -1;
        }

        private void Changed() { if (TreeList != null) TreeList.Sync(); }
    }
}

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// DevExpress reports many more kinds of hit, such as column headers and the row indicator;
    /// this stub reports only these, worked out from the TreeView node bounds and image width in
    /// CalcHitInfo.
    /// </summary>
    public enum HitInfoType { Empty, Cell, Button, StateImage, SelectImage, Indent }
    public enum TreeListState { Regular, Editing }

    public class TreeListHitInfo
    {
        internal TreeListHitInfo(TreeListNode node, HitInfoType type) { Node = node; HitInfoType = type; }
        public TreeListNode Node { get; private set; }
        public HitInfoType HitInfoType { get; private set; }
    }

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) { OldNode = oldNode; Node = node; }
        public TreeListNode OldNode { get; private set; }
        public TreeListNode Node { get; private set; }
    }

    public class BeforeExpandEventArgs : EventArgs
    {
        public BeforeExpandEventArgs(TreeListNode node) { Node = node; CanExpand = true; }
        public TreeListNode Node { get; private set; }
        public bool CanExpand { get; set; }
    }

    public class BeforeCollapseEventArgs : EventArgs
    {
        public BeforeCollapseEventArgs(TreeListNode node) { Node = node; CanCollapse = true; }
        public TreeListNode Node { get; private set; }
        public bool CanCollapse { get; set; }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(TreeListNode node, TreeListColumn column, object value) { Node = node; Column = column; Value = value; }
        public TreeListNode Node { get; private set; }
        public TreeListColumn Column { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);
    public delegate void BeforeCollapseEventHandler(object sender, BeforeCollapseEventArgs e);

    public class TreeListAppearances
    {
        public TreeListAppearances() { FocusedCell = new AppearanceObject(); Row = new AppearanceObject(); }
        public AppearanceObject FocusedCell { get; private set; }
        public AppearanceObject Row { get; private set; }
    }

    public class TreeListOptionsBehavior
    {
        public TreeListOptionsBehavior() { Editable = true; }
        public bool CloseEditorOnLostFocus { get; set; }
        public bool Editable { get; set; }
        public bool ExpandNodeOnDrag { get; set; }
        public bool ImmediateEditor { get; set; }
    }

    public class TreeListOptionsSelection { public bool UseIndicatorForSelection { get; set; } }

    /// <summary>
    /// In this stub these all start false and are only stored, so they change nothing on screen; in
    /// DevExpress they default to true and show or hide the column headers, the horizontal and
    /// vertical grid lines and the row indicator.
    /// </summary>
    public class TreeListOptionsView
    {
        public bool ShowColumns { get; set; }
        public bool ShowHorzLines { get; set; }
        public bool ShowIndicator { get; set; }
        public bool ShowVertLines { get; set; }
    }

    /// <summary>Opens the tree's in-place editor; Owner is the tree.</summary>
    public class TreeListContainerHelper : EditorContainerHelper
    {
        public TreeListContainerHelper(TreeList owner) { Owner = owner; }
        public TreeList Owner { get; private set; }
    }

    /// <summary>A tree of nodes with column values, shown as a TreeView of the first shown column.</summary>
    public class TreeList : Control, ISupportInitialize
    {
        private readonly TreeView _view = new TreeView();
        private readonly Dictionary<int, TreeListNode> _byId = new Dictionary<int, TreeListNode>();
        private TreeListNode _focused;
        private EditorContainerHelper _helper;
        private int _updates, _sorts, _nextId;
        private bool _syncing, _dirty;
        private TreeListNode _expanding;
        private object _selectImages, _stateImages;
        internal int SortCounter;

        public TreeList()
        {
            _view.Dock = DockStyle.Fill;
            _view.HideSelection = false;
            _view.ShowLines = false;
            _view.BorderStyle = BorderStyle.None;
            Controls.Add(_view);
            Nodes = new TreeListNodes(this, null);
            Columns = new TreeListColumnCollection(this);
            Appearance = new TreeListAppearances();
            LookAndFeel = new UserLookAndFeel();
            OptionsBehavior = new TreeListOptionsBehavior();
            OptionsSelection = new TreeListOptionsSelection();
            OptionsView = new TreeListOptionsView();
            KeyFieldName = "";
            Size = new Size(200, 200);

            _view.BeforeExpand += View_BeforeExpand;
            _view.BeforeCollapse += View_BeforeCollapse;
            _view.AfterExpand += (s, e) => { var n = e.Node.Tag as TreeListNode; if (n != null) n.SetExpanded(true); };
            _view.AfterCollapse += (s, e) => { var n = e.Node.Tag as TreeListNode; if (n != null && !_syncing) n.SetExpanded(false); };
            _view.AfterSelect += (s, e) => { if (!_syncing) FocusedNode = e.Node == null ? null : e.Node.Tag as TreeListNode; };
            _view.BeforeLabelEdit += View_BeforeLabelEdit;
            _view.AfterLabelEdit += View_AfterLabelEdit;
            _view.MouseDown += (s, e) => OnMouseDown(Translate(e));
            _view.MouseUp += (s, e) => OnMouseUp(Translate(e));
            _view.MouseMove += (s, e) => OnMouseMove(Translate(e));
            _view.MouseClick += (s, e) => OnMouseClick(Translate(e));
            _view.MouseDoubleClick += (s, e) => OnMouseDoubleClick(Translate(e));
            // A popup opened over the tree (its context menu) takes the pointer from the TreeView without
            // the pointer leaving the tree; only a real leave is passed on.
            _view.MouseLeave += (s, e) => { if (!RectangleToScreen(ClientRectangle).Contains(MousePosition)) OnMouseLeave(e); };
            _view.KeyDown += (s, e) => OnKeyDown(e);
            _view.KeyUp += (s, e) => OnKeyUp(e);
            _view.KeyPress += (s, e) => OnKeyPress(e);
        }

        public TreeListNodes Nodes { get; private set; }
        public TreeListColumnCollection Columns { get; private set; }
        public TreeListAppearances Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public TreeListOptionsBehavior OptionsBehavior { get; private set; }
        public TreeListOptionsSelection OptionsSelection { get; private set; }
        public TreeListOptionsView OptionsView { get; private set; }
        public string KeyFieldName { get; set; }
        public TreeListState State { get { return _view.SelectedNode != null && _view.SelectedNode.IsEditing ? TreeListState.Editing : TreeListState.Regular; } }

        /// <summary>Node images (ImageIndex / SelectImageIndex): an ImageCollection or ImageList.</summary>
        public object SelectImageList { get { return _selectImages; } set { _selectImages = value; Sync(); } }

        /// <summary>State images (StateImageIndex): an ImageList or ImageCollection.</summary>
        public object StateImageList { get { return _stateImages; } set { _stateImages = value; Sync(); } }

        public int TreeLevelWidth { get { return _view.Indent; } set { _view.Indent = Math.Max(value, 1); } }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event BeforeExpandEventHandler BeforeExpand;
        public event BeforeCollapseEventHandler BeforeCollapse;

        /// <summary>The current node; FocusedNodeChanged is raised only when it really changes.</summary>
        public TreeListNode FocusedNode
        {
            get { return _focused; }
            set
            {
                if (value == _focused) return;
                TreeListNode old = _focused;
                _focused = value;
                SelectView();
                if (FocusedNodeChanged != null) FocusedNodeChanged(this, new FocusedNodeChangedEventArgs(old, value));
            }
        }

        private EditorContainerHelper Helper { get { return _helper ?? (_helper = CreateHelper()); } }

        protected virtual EditorContainerHelper CreateHelper() { return new TreeListContainerHelper(this); }

        /// <summary>Makes every node of the tree; override to use a node class of your own.</summary>
        protected virtual TreeListNode CreateNode(int nodeID, TreeListNodes owner) { return new TreeListNode(nodeID, owner); }

        /// <summary>Called when an edit of a cell is accepted.</summary>
        protected virtual void RaiseCellValueChanged(CellValueChangedEventArgs e) { Sync(); }

        public void BeginUpdate() { _updates++; }
        public void EndUpdate() { if (_updates > 0) _updates--; if (_dirty) Sync(); }
        public void BeginSort() { _sorts++; }
        public void EndSort() { if (_sorts > 0) _sorts--; if (_dirty) Sync(); }

        /// <summary>Redraws the rows from the node values.</summary>
        public void RefreshRowsInfo() { Sync(); }

        public void ClearSorting()
        {
            BeginSort();
            foreach (TreeListColumn c in Columns) c.SortOrder = SortOrder.None;
            EndSort();
        }

        /// <summary>Adds a node under the node with the given Id (at the top when there is none).</summary>
        public TreeListNode AppendNode(object nodeData, int parentNodeId, int imageIndex, int selectImageIndex, int stateImageIndex)
        {
            TreeListNode parent;
            _byId.TryGetValue(parentNodeId, out parent);
            BeginUpdate();
            TreeListNode node = AppendNode(nodeData, parent);
            node.ImageIndex = imageIndex;
            node.SelectImageIndex = selectImageIndex;
            node.StateImageIndex = stateImageIndex;
            EndUpdate();
            return node;
        }

        /// <summary>Adds a node under the parent (at the top for null); nodeData is an object[] of column values.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            TreeListNodes owner = parentNode == null ? Nodes : parentNode.Nodes;
            TreeListNode node = CreateNode(_nextId++, owner);
            node.Owner = owner;
            node.SetValues(nodeData);
            owner.List.Add(node);
            _byId[node.Id] = node;
            Sync();
            return node;
        }

        public void DeleteNode(TreeListNode node)
        {
            if (node == null || node.Owner == null) return;
            for (TreeListNode n = _focused; n != null; n = n.ParentNode)
                if (n == node) { FocusedNode = node.ParentNode; break; }
            node.Owner.List.Remove(node);
            Forget(node);
            Sync();
        }

        public void ClearNodes()
        {
            FocusedNode = null;
            foreach (TreeListNode n in Nodes.List) Forget(n);
            Nodes.List.Clear();
            Sync();
        }

        private void Forget(TreeListNode node)
        {
            _byId.Remove(node.Id);
            foreach (TreeListNode c in node.Nodes.List) Forget(c);
        }

        /// <summary>What is at a point of the control: the node and whether the point is on its state image, image, button or text.</summary>
        public TreeListHitInfo CalcHitInfo(Point pt)
        {
            Point p = _view.PointToClient(PointToScreen(pt));
            TreeNode tn = _view.GetNodeAt(p);
            var node = tn == null ? null : tn.Tag as TreeListNode;
            if (node == null) return new TreeListHitInfo(null, HitInfoType.Empty);
            Rectangle text = tn.Bounds;
            if (p.X >= text.Left) return new TreeListHitInfo(node, HitInfoType.Cell);
            ImageList images = _view.ImageList;
            int imageLeft = images == null ? text.Left : text.Left - images.ImageSize.Width - 4;
            if (images != null && p.X >= imageLeft)
                return new TreeListHitInfo(node, UsesStateImages ? HitInfoType.StateImage : HitInfoType.SelectImage);
            return new TreeListHitInfo(node, p.X >= imageLeft - _view.Indent ? HitInfoType.Button : HitInfoType.Indent);
        }

        private bool UsesStateImages { get { return _selectImages == null && _stateImages != null; } }

        private MouseEventArgs Translate(MouseEventArgs e)
        {
            Point p = PointToClient(_view.PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
        }

        /// <summary>Raises BeforeExpand / BeforeCollapse for a node whose Expanded is being set; false cancels.</summary>
        internal bool AskExpand(TreeListNode node, bool expand)
        {
            if (expand)
            {
                var e = new BeforeExpandEventArgs(node);
                if (BeforeExpand != null) BeforeExpand(this, e);
                return e.CanExpand;
            }
            var c = new BeforeCollapseEventArgs(node);
            if (BeforeCollapse != null) BeforeCollapse(this, c);
            return c.CanCollapse;
        }

        private void View_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node.Tag as TreeListNode;
            if (_syncing || node == null) return;
            if (!AskExpand(node, true)) { e.Cancel = true; return; }
            node.SetExpanded(true);
            _expanding = node;
            try { Sync(); } finally { _expanding = null; }
        }

        private void View_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node.Tag as TreeListNode;
            if (_syncing || node == null) return;
            if (!AskExpand(node, false)) e.Cancel = true;
        }

        /// <summary>
        /// Only this one column is drawn, as the TreeView text of each node; DevExpress TreeList
        /// draws a cell for every column whose VisibleIndex is 0 or more. Other columns here can
        /// only take part in sorting.
        /// </summary>
        private TreeListColumn ShownColumn
        {
            get
            {
                TreeListColumn best = null;
                foreach (TreeListColumn c in Columns)
                    if (c.VisibleIndex >= 0 && (best == null || c.VisibleIndex < best.VisibleIndex)) best = c;
                return best ?? (Columns.Count > 0 ? Columns[0] : null);
            }
        }

        private void View_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var node = e.Node.Tag as TreeListNode;
            TreeListColumn column = ShownColumn;
            if (node == null || !OptionsBehavior.Editable || (column != null && (!column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly)))
            {
                e.CancelEdit = true;
                return;
            }
            Helper.ActivateEditor(null, new UpdateEditorInfoArgs(false, e.Node.Bounds, Appearance.FocusedCell, column == null ? null : node[column], LookAndFeel, ""));
            e.Node.Text = Convert.ToString(Helper.ActiveEditValue);
        }

        private void View_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var node = e.Node.Tag as TreeListNode;
            // In this stub the edited text is never written into the node. The TreeView edit is
            // cancelled, and RaiseCellValueChanged only resyncs, so the old value comes back
            // unless an override stores it. DevExpress TreeList instead stores the edited value in
            // the node and raises its CellValueChanged event.
            e.CancelEdit = true;
            if (node != null && e.Label != null) RaiseCellValueChanged(new CellValueChangedEventArgs(node, ShownColumn, e.Label));
            else Sync();
        }

        /// <summary>Brings the TreeView up to date with the nodes (deferred while updating or sorting).</summary>
        internal void Sync()
        {
            if (_updates > 0 || _sorts > 0 || _syncing) { _dirty = true; return; }
            _dirty = false;
            _syncing = true;
            try
            {
                ImageList images = ImageCollection.AsImageList(_selectImages) ?? ImageCollection.AsImageList(_stateImages);
                if (_view.ImageList != images) _view.ImageList = images;
                _view.LabelEdit = OptionsBehavior.Editable;
                if (Appearance.Row.Font != null && _view.Font != Appearance.Row.Font) _view.Font = Appearance.Row.Font;
                _view.BeginUpdate();
                try { SyncNodes(_view.Nodes, Nodes, ShownColumn, SortColumns()); }
                finally { _view.EndUpdate(); }
                SelectView();
            }
            finally { _syncing = false; }
        }

        private List<TreeListColumn> SortColumns()
        {
            var list = new List<TreeListColumn>();
            foreach (TreeListColumn c in Columns) if (c.SortOrder != SortOrder.None) list.Add(c);
            list.Sort((a, b) => a.SortSequence.CompareTo(b.SortSequence));
            return list;
        }

        private void SyncNodes(TreeNodeCollection target, TreeListNodes source, TreeListColumn shown, List<TreeListColumn> sort)
        {
            var wanted = new List<TreeListNode>();
            foreach (TreeListNode n in source.List) if (n.Visible) wanted.Add(n);
            if (sort.Count > 0)
            {
                var order = new Dictionary<TreeListNode, int>();
                for (int i = 0; i < wanted.Count; i++) order[wanted[i]] = i;
                wanted.Sort((a, b) =>
                {
                    foreach (TreeListColumn c in sort)
                    {
                        int r = Compare(a[c], b[c]);
                        if (r != 0) return c.SortOrder == SortOrder.Descending ? -r : r;
                    }
                    return order[a].CompareTo(order[b]);
                });
            }

            bool same = target.Count == wanted.Count;
            for (int i = 0; same && i < wanted.Count; i++) same = wanted[i].View != null && target[i] == wanted[i].View;
            if (!same)
            {
                target.Clear();
                foreach (TreeListNode n in wanted)
                {
                    if (n.View == null) n.View = new TreeNode { Tag = n };
                    else if (n.View.TreeView != null || n.View.Parent != null) n.View.Remove();
                    target.Add(n.View);
                }
            }

            bool stateImages = UsesStateImages;
            foreach (TreeListNode n in wanted)
            {
                TreeNode v = n.View;
                string text = shown == null ? "" : Convert.ToString(n[shown]) ?? "";
                if (v.Text != text) v.Text = text;
                int image = stateImages ? n.StateImageIndex : n.ImageIndex;
                int selected = stateImages ? n.StateImageIndex : n.SelectImageIndex;
                if (v.ImageIndex != image) v.ImageIndex = image;
                if (v.SelectedImageIndex != selected) v.SelectedImageIndex = selected;

                bool anyShown = false;
                foreach (TreeListNode c in n.Nodes.List) if (c.Visible) { anyShown = true; break; }
                if (anyShown) SyncNodes(v.Nodes, n.Nodes, shown, sort);
                else if (n.AnnouncesChildren && n.Nodes.Count == 0)
                {
                    // A placeholder child gives the node its expand button until BeforeExpand loads the real ones.
                    if (v.Nodes.Count != 1 || v.Nodes[0].Tag != null) { v.Nodes.Clear(); v.Nodes.Add(new TreeNode()); }
                }
                else if (v.Nodes.Count > 0) v.Nodes.Clear();

                if (n == _expanding) continue;
                if (n.Expanded && v.Nodes.Count > 0 && !v.IsExpanded) v.Expand();
                else if (!n.Expanded && v.IsExpanded) { v.Collapse(); n.SetExpanded(false); }
            }
        }

        private static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string || b is string) return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
            var ca = a as IComparable;
            if (ca != null && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        private void SelectView()
        {
            bool was = _syncing;
            _syncing = true;
            try
            {
                TreeNode v = _focused == null ? null : _focused.View;
                if (v != null && v.TreeView != _view) v = null;
                if (_view.SelectedNode != v) _view.SelectedNode = v;
            }
            finally { _syncing = was; }
        }

        void ISupportInitialize.BeginInit() { BeginUpdate(); }
        void ISupportInitialize.EndInit() { EndUpdate(); }
    }
}
