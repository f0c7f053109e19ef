/*
 * Two tree controls live here. SdtiTreeListNew builds every node as an SdtiTreeNodeNew, which
 * carries a LinkedSDTIRecord (none means the root) and a children-loaded flag; first-column edits
 * are written back to the node, and its container helper opens editors on the focused node's Tag.
 * TriStateTreeList keeps each node's check state in StateImageIndex (0 unchecked, 1 checked, 2
 * indeterminate). A left click on the state image or the Space key toggles that state, which
 * spreads down to every child and is then recomputed up through the ancestors, all inside
 * BeginUpdate/EndUpdate.
 */
using SelneNiaCore;
using SelneNiaCore.DAL;
using DevExpress.XtraEditors.Container;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace SelneNia.UI.Controls
{
    /// <summary><c>TreeListNode</c> for holding a <see cref="SelneNiaCore.LinkedSDTIRecord"/>.</summary>
    public class SdtiTreeNodeNew : DevExpress.XtraTreeList.Nodes.TreeListNode
    {
        /// <summary>
        /// Only read and written through HasLoadedChildrenNodes; nothing in this class sets it, so
        /// callers own its meaning.
        /// </summary>
        private bool hasLoadedChildrenNodes;
        /// <summary>
        /// Null marks the root node, as IsRootNode reports.
        /// </summary>
        private LinkedSDTIRecord sdtiObject;

        public SdtiTreeNodeNew(int id, DevExpress.XtraTreeList.Nodes.TreeListNodes owner)            : base(id, owner)
        {
        }

        public bool IsRootNode
        {
            get { return sdtiObject == null; }
        }

        /// <summary>
        /// Call this and the other Is...Node checks only when IsRootNode is false, since each one
        /// dereferences sdtiObject.
        /// </summary>
        public bool IsServerNode()
        {
            return sdtiObject.IsServer();
        }

        public bool IsDatabaseNode()
        {
            return sdtiObject.IsDatabase();
        }

        public bool IsTableNode()
        {
            return sdtiObject.IsTable();
        }

        public bool IsIndexNode()
        {
            return sdtiObject.IsIndex();
        }

        public bool IsPartitionNode()
        {
            return sdtiObject.IsPartition();
        }

        public SelneNiaCore.LinkedSDTIRecord SDTIObject
        {
            get { return sdtiObject; }
            set { sdtiObject = value; }
        }

        public bool HasLoadedChildrenNodes
        {
            get { return hasLoadedChildrenNodes; }
            set { hasLoadedChildrenNodes = value; }
        }
    }

    /// <summary><c>TreeList</c> for holding SDTI on-object tree.</summary>
    public class SdtiTreeListNew : DevExpress.XtraTreeList.TreeList
    {
        /// <summary><see cref="DevExpress.XtraTreeList.TreeList.CreateNode(int, TreeListNodes)"/></summary>
        protected override DevExpress.XtraTreeList.Nodes.TreeListNode CreateNode(int nodeID, DevExpress.XtraTreeList.Nodes.TreeListNodes owner)
        {
            // Every node the tree builds comes through here, which is what lets FocusedSdtiNode
            // and the search loops cast nodes to SdtiTreeNodeNew.
            return new SdtiTreeNodeNew(nodeID, owner);
        }
        protected override void RaiseCellValueChanged(DevExpress.XtraTreeList.CellValueChangedEventArgs e)
        {
            // The as cast gives null for any other node type, which the write below guards
            // against.
            SdtiTreeNodeNew node = e.Node as SdtiTreeNodeNew;
            // We catch the edits on the first column and write the value back to the node
            if (e.Column == Columns[0])
            {
                if (node != null) node[e.Column] = e.Value;
                // Refresh the rows to reflect the change.
                RefreshRowsInfo();
            }
            // The base call runs after the write-back, so change handlers see the node's new
            // value; edits in other columns only reach this call.
            base.RaiseCellValueChanged(e);
        }
        /// <summary>
        /// <see cref="DevExpress.XtraTreeList.TreeList.CreateHelper()"/>
        /// </summary>
        protected override EditorContainerHelper CreateHelper()
        {
            return new SdtiTreeListContainerHelper(this);
        }

        public SdtiTreeNodeNew FocusedSdtiNode
        {
            // Direct cast, so this is null when no node has focus.
            get { return (SdtiTreeNodeNew)FocusedNode; }
        }
        /// <summary>
        /// Is a SdtiRecord already present somewhere in the tree?
        /// </summary>
        internal bool ContainsSdtiRecord(SDTIRecord sdtiRecord)
        {
            // Matches by Id rather than by reference and stops at the first hit; the loop walks
            // every node in the tree, at any depth.
            foreach (SdtiTreeNodeNew node in AllSdtiNodes(Nodes))
                // make sure it isn't the hidden root node
                if (node.SDTIObject != null)
                    if (sdtiRecord.Id == node.SDTIObject.Id)
                        return true;
            return false;
        }
        /// <summary>
        /// Select a SdtiRecord that is already present in the tree
        /// </summary>
        internal DevExpress.XtraTreeList.Nodes.TreeListNode SelectSdtiNode(SDTIRecord sdtiRecord)
        {
            // Same search as ContainsSdtiRecord, but it returns the first node whose record Id
            // matches, or null.
            foreach (SdtiTreeNodeNew node in AllSdtiNodes(Nodes))
                // make sure it isn't the hidden root node
                if (node.SDTIObject != null)
                    if (sdtiRecord.Id == node.SDTIObject.Id)
                        return node;
            return null;
        }

        private System.Collections.Generic.IEnumerable<SdtiTreeNodeNew> AllSdtiNodes(TreeListNodes nodes)
        {
            foreach (SdtiTreeNodeNew node in nodes)
            {
                yield return node;
                foreach (SdtiTreeNodeNew child in AllSdtiNodes(node.Nodes))
                    yield return child;
            }
        }
    }

    public class SdtiTreeListContainerHelper : DevExpress.XtraTreeList.TreeListContainerHelper
    {
        public SdtiTreeListContainerHelper(DevExpress.XtraTreeList.TreeList owner)            : base(owner)
        {
        }

        public override void ActivateEditor(DevExpress.XtraEditors.Repository.RepositoryItem ritem, UpdateEditorInfoArgs args)
        {
            // Rebuilds the arguments with the focused node's Tag as the edit value and keeps every
            // other setting, so the editor opens on Tag rather than the cell value; a focused node
            // must exist.
            args = new UpdateEditorInfoArgs(args.MakeReadOnly, args.Bounds, args.Appearance, Owner.FocusedNode.Tag, args.LookAndFeel, args.ErrorText);
            base.ActivateEditor(ritem, args);
        }
    }

    /// <summary>
    /// Allow each node to have three posible states instead of just two.  The three posible states are checked,
    /// unchecked and indeterminate.  Indeterminate occurs when a parent node has some, but not all checked
    /// child nodes.
    /// </summary>
    public class TriStateTreeList : DevExpress.XtraTreeList.TreeList
    {

        /// <summary>
        /// Owns treeStateImages and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Image positions line up with StateImageIndex values: 0 unchecked, 1 checked, 2 partial.
        /// </summary>
        private System.Windows.Forms.ImageList treeStateImages;


        public TriStateTreeList()        {
            InitializeComponent();
        }

        public TriStateTreeList(System.ComponentModel.IContainer container)
        {
            // Registers the control with the given container before building its parts.
            container.Add(this);
            InitializeComponent();
        }

        #region Node Sttate Management
        public void SetNodeState(DevExpress.XtraTreeList.Nodes.TreeListNode node, CheckedState state)
        {

            // The propagating overload opens its own BeginUpdate/EndUpdate pair too; the outer
            // pair here spans the whole cascade.
            BeginUpdate();
            try
            {

                SetNodeState(node, state, true);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// This is an extended version of the base method that allows the user to specify if the state should be propogated or not. 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="state"></param>
        /// <param name="propogate"></param>
        public void SetNodeState(DevExpress.XtraTreeList.Nodes.TreeListNode node, CheckedState state, bool propogate)
        {
            BeginUpdate();
            try
            {

                switch (state)
                {

                    case CheckedState.Unchecked:
                        node.StateImageIndex = 0;
                        break;

                    case CheckedState.Checked:
                        node.StateImageIndex = 1;
                        break;

                    case CheckedState.Indeterminate:
                        node.StateImageIndex = 2;
                        // Returns at once, so an indeterminate state never spreads to children or
                        // parent even when propogate is true; the finally still calls EndUpdate.
                        return;

                    default:
                        // Values outside the three states are drawn as unchecked.
                        node.StateImageIndex = 0;
                        break;

                }

                if (!propogate)
                    return;

                // Each child goes through the propagating overload, so it recurses into
                // grandchildren and recomputes this node from its children; checking a node with
                // three children recomputes it three times.
                foreach (DevExpress.XtraTreeList.Nodes.TreeListNode childnode in node.Nodes)
                {
                    SetNodeState(childnode, state);
                }

                // After the subtree is set, ancestors are recomputed from their children.
                if (node.ParentNode != null)
                    UpdateNodeState(node.ParentNode);
            }
            finally
            {
                EndUpdate();
            }
        }
        /// <summary>
        /// This method updates the state of parent nodes when changes are made to a child node. 
        /// </summary>
        /// <param name="node"></param>
        private void UpdateNodeState(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            bool fChecked = false;
            bool fUnchecked = false;

            BeginUpdate();
            try
            {
                foreach (DevExpress.XtraTreeList.Nodes.TreeListNode childnode in node.Nodes)
                {

                    // An indeterminate child counts as both checked and unchecked, so it always
                    // makes the parent indeterminate; index 3 counts as neither.
                    if (childnode.StateImageIndex == 0 || childnode.StateImageIndex == 2)
                        fUnchecked = true;

                    if (childnode.StateImageIndex == 1 || childnode.StateImageIndex == 2)
                        fChecked = true;

                    // Once both kinds have been seen, the parent's result cannot change, so the
                    // scan stops.
                    if (fChecked && fUnchecked)
                        break;
                }

                // Example: children checked and unchecked make this node indeterminate, and every
                // ancestor is then marked indeterminate directly, since a mixed descendant makes
                // each of them mixed too.
                if (fChecked && fUnchecked)
                {

                    SetNodeState(node, CheckedState.Indeterminate, false);
                    while (node.ParentNode != null)
                    {
                        node = node.ParentNode;
                        SetNodeState(node, CheckedState.Indeterminate, false);
                    }
                }
                else
                {
                    // Example: three checked children make this node Checked; a node whose
                    // children are all unchecked, or that has no children, ends up Unchecked.
                    if (fChecked)
                        SetNodeState(node, CheckedState.Checked, false);
                    else
                        SetNodeState(node, CheckedState.Unchecked, false);

                    // Moves up one level per call until the root is reached.
                    if (node.ParentNode != null)
                        UpdateNodeState(node.ParentNode);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Reverses the index mapping; index 3 or any other value reads as Unchecked.
        /// </summary>
        public CheckedState GetNodeState(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {

            switch (node.StateImageIndex)
            {

                case 0:
                    return CheckedState.Unchecked;

                case 1:

                    return CheckedState.Checked;

                case 2:

                    return CheckedState.Indeterminate;

                default:
                    return CheckedState.Unchecked;
            }

        }
        #endregion

        #region Mouse / Keyboard Handling
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // The base handler runs first, so the click's normal focus and selection handling has
            // already happened.
            base.OnMouseDown(e);

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {

                DevExpress.XtraTreeList.TreeListHitInfo hitInfo = CalcHitInfo(new System.Drawing.Point(e.X, e.Y));

                if (hitInfo.Node == null)
                    return;

                // Only clicks on the state image change the check state; clicks elsewhere on a row
                // leave it alone.
                if (hitInfo.HitInfoType == DevExpress.XtraTreeList.HitInfoType.StateImage)
                {

                    // Only Checked turns into Unchecked; Unchecked and Indeterminate both become
                    // Checked, checking the whole subtree.
                    CheckedState state = GetNodeState(hitInfo.Node);

                    if (state == CheckedState.Checked)
                        SetNodeState(hitInfo.Node, CheckedState.Unchecked);
                    else
                        SetNodeState(hitInfo.Node, CheckedState.Checked);
                }
            }
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // Returning before the base call means that with no focused node the base key handling
            // is skipped as well.
            if (FocusedNode == null) return;
            base.OnKeyDown(e);

            // KeyData includes modifiers, so only a bare Space toggles; Space with Shift or Ctrl
            // does not.
            if (e.KeyData == System.Windows.Forms.Keys.Space)
            {
                CheckedState state = GetNodeState(FocusedNode);

                if (state == CheckedState.Checked)
                    SetNodeState(FocusedNode, CheckedState.Unchecked);
                else
                    SetNodeState(FocusedNode, CheckedState.Checked);

            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposing components also disposes treeStateImages, which it owns.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Loads the state images from the resources in key order 0 to 3; SetNodeState in this
        /// class never sets index 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.components =
                new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(TriStateTreeList));
            this.treeStateImages = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // treeStateImages
            // 
            this.treeStateImages.ImageStream = (
                    (System.Windows.Forms.ImageListStreamer)(resources.GetObject(
                                                                 "treeStateImages.ImageStream")));
            this.treeStateImages.TransparentColor =
                System.Drawing.Color.Transparent;
            this.treeStateImages.Images.SetKeyName(0, "iii-unchecked.png");
            this.treeStateImages.Images.SetKeyName(1, "iii-Checked.png");
            this.treeStateImages.Images.SetKeyName(2, "iii-partial.png");
            this.treeStateImages.Images.SetKeyName(3, "iii-Disabled.png");
            this.StateImageList = this.treeStateImages;

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }


}
