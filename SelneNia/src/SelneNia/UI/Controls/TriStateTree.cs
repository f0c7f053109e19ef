/*
 * Extends the WinForms tree with check states kept in the state-image bits of each native item,
 * which it reads and writes through Win32 tree messages. A mouse-up on a state icon, or Space on
 * the selected node, goes to ToggleTreeNodeState. That method cascades the new state to every
 * descendant, recomputes each ancestor from its direct children, then raises the checked or
 * unchecked event. CopyToNewTree rebuilds the checked and indeterminate branches, or every node,
 * in another instance. Top-level nodes and their states round-trip through ISerializable.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.ComponentModel;

namespace SelneNia.UI.Controls {
    [Serializable]
    public class TriStateTree : TreeView, ISerializable {
        /// <summary>
        /// Mirrors the Win32 TVITEM layout so it can be passed by reference to TVM_GETITEM and
        /// TVM_SETITEM; only mask, hItem, state and stateMask are filled here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TV_ITEM {
            public Int32 mask;
            public IntPtr hItem;
            public Int32 state;
            public Int32 stateMask;
            public Int32 pszText;
            public Int32 cchTextMax;
            public Int32 iImage;
            public Int32 iSelectedImage;
            public Int32 cChildren;
            public Int32 lParam;
        }

        /// <summary>
        /// Mirrors TVHITTESTINFO: pt is the client point to test, and the message fills in flags
        /// and hItem.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TV_HITTESTINFO {
            public Point pt;
            public Int32 flags;
            public IntPtr hItem;
        }

        public const Int32 TV_FIRST = 0x1100;
        // TreeView messages
        public const Int32 TVM_HITTEST = (TV_FIRST + 17);
        public const Int32 TVM_SETIMAGELIST = (TV_FIRST + 9);
        public const Int32 TVM_GETITEM = (TV_FIRST + 12);
        public const Int32 TVM_SETITEM = (TV_FIRST + 13);

        /// <summary>
        /// TVIS_STATEIMAGEMASK selects bits 12 to 15 of an item's state, which hold its state-image
        /// index; that index is the CheckBoxState value, hence the shifts by 12 below.
        /// </summary>
        private const int TVSIL_STATE = 2;
        private const int TVIF_STATE = 0x8;
        private const int TVIF_HANDLE = 0x10;
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        private const int TVHT_ONITEMSTATEICON = 0x40;

        /// <summary>
        /// The overloads differ only in lParam, so the marshaller passes either a struct by
        /// reference or a raw handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref TV_HITTESTINFO lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref TV_ITEM lParam);

        public TriStateTree()
            : base() {
            InitializeComponent();

            // support transparency
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        #region	Serialization

        /// <summary>
        /// Rebuilds the top-level nodes that GetObjectData wrote, then restores each one's check
        /// state; this must come after Nodes.Add so the node has a native item to write to.
        /// </summary>
        public TriStateTree(SerializationInfo info, StreamingContext context)
            : this() {
            // read number of child nodes in this node
            Int32 childCount = info.GetInt32("NodeCount");

            // use recursion to properly restore child nodes in this node
            for (Int32 index = 0; index < childCount; index++) {
                Nodes.Add((TreeNode)info.GetValue(String.Format("Node{0}", index), typeof(TreeNode)));
                SetTreeNodeState(Nodes[index], (CheckBoxState)info.GetValue(String.Format("Node{0}State", index), typeof(CheckBoxState)));
            }
        }

        #region	Component Designer generated code

        private void InitializeComponent() {
            this.SuspendLayout();
            this.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.TriStateTree_ItemDrag);            
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Writes NodeCount, then each top-level node as Node0, Node1, ... and its check state as
        /// Node0State, Node1State, ...; only top-level states get their own keys here.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // store number of child nodes in this node
            info.AddValue("NodeCount", Nodes.Count);

            // use recursion to store child nodes from this node to the last one
            for (Int32 index = 0; index < Nodes.Count; index++) {
                info.AddValue(String.Format("Node{0}", index), Nodes[index]);
                info.AddValue(String.Format("Node{0}State", index), GetTreeNodeState(Nodes[index]));
            }
        }

        #endregion

        #region	Interface

        // user defined events for description panel
        public event TreeViewEventHandler OnNodeChecked;
        /// <summary>
        /// Raised by ToggleTreeNodeState, with the toggled node as argument, after the cascade has
        /// finished and repainting has resumed.
        /// </summary>
        public event TreeViewEventHandler OnNodeUnchecked;

        // tree view state icon handling
        public void SetStateImages(ImageList stateImages) {
            // Installs the list as the native state image list, so each check state is drawn from
            // it by state-image index.
            SendMessage(this.Handle, TVM_SETIMAGELIST, TVSIL_STATE, stateImages.Handle);
        }

        /// <summary>
        /// The node is added before its state is set, because the state is written through the
        /// node's native handle, which the node only gets once it belongs to a tree.
        /// </summary>
        public TreeNode AddTreeNode(TreeNodeCollection nodes, String text, Int32 imageIndex, Int32 selectedImageIndex, CheckBoxState state, object tag) {
            TreeNode node = new TreeNode(text, imageIndex, selectedImageIndex);
            node.Tag = tag;
            nodes.Add(node);
            SetTreeNodeState(node, state);
            return node;
        }

        /// <summary>
        /// Copies top-level nodes that are checked or indeterminate, or every node when includeAll
        /// is set, with their state and Tag; top-level copies always get image index 0. Example: a
        /// checked root with an indeterminate child, whose own children are one checked and one
        /// unchecked, copies as root, child and the checked grandchild. Returns newView, or a fresh
        /// tree if clearing newView threw.
        /// </summary>
        public object CopyToNewTree(TriStateTree newView, Boolean includeAll) {
            Boolean firstTopLevelNodeFound = false;
            TreeNode topLevelNode = null;

            try {
                newView.Nodes.Clear();
            } catch {
                newView = new TriStateTree();
            }

            foreach (TreeNode node in this.Nodes) {
                CheckBoxState state = GetTreeNodeState(node);
                if (state == CheckBoxState.Checked || 
                    state == CheckBoxState.Indeterminate || 
                    includeAll) {
                        TreeNode tempNode = newView.AddTreeNode(newView.Nodes, 
                            node.Text, 
                            0, 
                            0, 
                            this.GetTreeNodeState(node), 
                            node.Tag);
                    if (!firstTopLevelNodeFound) {
                        topLevelNode = tempNode;
                        firstTopLevelNodeFound = true; }
                    // EnsureVisible expands the path to each copy as it is added; the call after
                    // the loop scrolls back to the first copied top-level node.
                    tempNode.EnsureVisible();
                    if (node.Nodes.Count > 0) {
                        RecursiveClone(newView, 
                            tempNode.Nodes, 
                            node, 
                            includeAll); }
                }
            }
            if (topLevelNode != null) 
                topLevelNode.EnsureVisible();

            return newView;
        }

        /// <summary>
        /// Applies the same filter to the children of nodeWithChildrenToAdd and adds the copies
        /// under toAddTo, keeping their image indexes; the descendants of an excluded node are
        /// never visited, even the checked ones.
        /// </summary>
        public void RecursiveClone(TriStateTree newTree, 
                                   TreeNodeCollection toAddTo, 
                                   TreeNode nodeWithChildrenToAdd,
                                   Boolean includeAll) {
            foreach (TreeNode node in nodeWithChildrenToAdd.Nodes) {
                CheckBoxState state = GetTreeNodeState(node);
                if (state == CheckBoxState.Checked || 
                    state == CheckBoxState.Indeterminate || 
                    includeAll) {
                    TreeNode tempNode = newTree.AddTreeNode(toAddTo,
                        node.Text, 
                        node.ImageIndex, 
                        node.SelectedImageIndex, 
                        GetTreeNodeState(node), 
                        node.Tag); 
                    tempNode.EnsureVisible();
                    if (node.Nodes.Count > 0) {
                        RecursiveClone(newTree, tempNode.Nodes, node, includeAll);
                    }
                }
            }
        }

        // set tree node and all child nodes state recursively
        protected void SetTreeNodeAndChildrenStateRecursively(TreeNode node, CheckBoxState state) {
            if (node == null) return;

            SetTreeNodeState(node, state);

            foreach (TreeNode childNode in node.Nodes) {
                SetTreeNodeAndChildrenStateRecursively(childNode, state);
            }
        }

        // recursively sets the state of the parent node
        protected void SetParentTreeNodeStateRecursively(TreeNode node) {
            Boolean allChecked   = true;
            Boolean allUnchecked = true;

            // Recomputes the node from its direct children, then repeats for each ancestor up to
            // the root; each level reads children already updated below it. A node that reads None
            // stops the climb, and a leaf keeps its own state.
            if (node == null) return;
            
            if (GetTreeNodeState(node) == CheckBoxState.None)
                return;

            if (node.Nodes.Count > 0) {
                foreach (TreeNode childNode in node.Nodes) {
                    switch (GetTreeNodeState(childNode)) {
                        case CheckBoxState.Checked:
                            // if a child is checked, not all can be unchecked
                            allUnchecked = false;
                            break;
                        case CheckBoxState.Indeterminate:
                            // if a child is indeterminate, it's not going to be all or nothing
                            allUnchecked = false;
                            allChecked = false;
                            break;
                        case CheckBoxState.Unchecked:
                            // if a child is unchecked, not all can be checked
                            allChecked = false;
                            break;
                    }
                    // Once the children have ruled out both all-checked and all-unchecked, the
                    // result is Indeterminate, so the rest are skipped; with children Checked,
                    // Unchecked, Checked the loop stops at the second.
                    if (!allChecked && !allUnchecked)
                        break;
                }

                if (allChecked)
                    // since all children are checked, check the parent
                    SetTreeNodeState(node, CheckBoxState.Checked);
                else if (allUnchecked)
                    // since all children are unchecked, uncheck the parent
                    SetTreeNodeState(node, CheckBoxState.Unchecked);
                else
                    // since some are checked and some are not, indeterminate the parent
                    SetTreeNodeState(node, CheckBoxState.Indeterminate);
            }

            if (node.Parent != null) {
                SetParentTreeNodeStateRecursively(node.Parent);
            }
        }
        
        // CheckBox/RadioButton states
        public CheckBoxState GetTreeNodeState(TreeNode node) {
            if (node == null)
                return CheckBoxState.None;

            // Asks the native control for only the state-image bits of this item; a null node or a
            // failed message yields None.
            TV_ITEM tvItem = new TV_ITEM();
            tvItem.mask = TVIF_HANDLE | TVIF_STATE;
            tvItem.hItem = node.Handle;
            tvItem.stateMask = TVIS_STATEIMAGEMASK;
            tvItem.state = 0;
            if (SendMessage(this.Handle, TVM_GETITEM, 0, ref tvItem) != 0) {
                // Shifts bits 12 to 15 down to the state-image index and maps it to the enum by
                // its numeric value, so state 0x2000 gives 2.
                return (CheckBoxState)Enum.Parse(typeof(CheckBoxState), (tvItem.state >> 12).ToString());
            }
            else {
                return CheckBoxState.None;
            }
        }

        public void SetTreeNodeState(TreeNode node, CheckBoxState state) {
            if (node == null) return;
            TV_ITEM tvItem = new TV_ITEM();
            tvItem.mask = TVIF_HANDLE | TVIF_STATE;
            tvItem.hItem = node.Handle;
            tvItem.stateMask = TVIS_STATEIMAGEMASK;
            // Packs the enum value into the state-image bits, for example 3 << 12 = 0x3000;
            // stateMask limits the write to those bits, so the item's other state flags stay as
            // they were.
            tvItem.state = ((Int32)state) << 12;
            SendMessage(this.Handle, TVM_SETITEM, 0, ref tvItem);
        }

        // use root node to display messages
        public void SetRootNodeState(String text, Int32 imageIndex, Int32 selectedImageIndex, Boolean expanded, Boolean clear) {
            // The first root node serves as a message line, and with no nodes nothing happens. It
            // is selected, retitled and given new images; clear drops its children and resets it
            // to Unchecked, and Refresh repaints at once.
            if (this.Nodes.Count == 0 || this.Nodes[0] == null) return;
            SelectedNode = this.Nodes[0];
            SelectedNode.Text = text;
            SelectedNode.ImageIndex = imageIndex;
            SelectedNode.SelectedImageIndex = selectedImageIndex;
            if (clear) {
                SelectedNode.Nodes.Clear();
                SetTreeNodeState(this.Nodes[0], CheckBoxState.Unchecked);
            }
            if (expanded)
                SelectedNode.Expand();
            this.Refresh();
        }

        protected void ToggleTreeNodeState(TreeNode node) {
            // Unchecked becomes Checked, while Checked and Indeterminate both become Unchecked,
            // each cascading down and then up. Any other state, such as None, changes nothing and
            // raises no event.
            CheckBoxState state = GetTreeNodeState(node);

            Boolean tempFlagChecked = false;
            Boolean tempFlagUnchecked = false;

            // BeginUpdate holds off repainting while many nodes change, so the tree redraws once
            // at EndUpdate.
            BeginUpdate();

            switch (state) {
                case CheckBoxState.Unchecked:
                    SetTreeNodeAndChildrenStateRecursively(node, CheckBoxState.Checked);
                    SetParentTreeNodeStateRecursively(node);
                    tempFlagChecked = true;
                    break;

                case CheckBoxState.Indeterminate:
                    SetTreeNodeAndChildrenStateRecursively(node, CheckBoxState.Unchecked);
                    SetParentTreeNodeStateRecursively(node);
                    tempFlagUnchecked = true;
                    break;

                case CheckBoxState.Checked:
                    SetTreeNodeAndChildrenStateRecursively(node, CheckBoxState.Unchecked);
                    SetParentTreeNodeStateRecursively(node);
                    tempFlagUnchecked = true;
                    break;
            }

            EndUpdate();

            // Events fire only after EndUpdate, so handlers see the final states of the node, its
            // descendants and its ancestors.
            if (tempFlagChecked && (OnNodeChecked != null)) {
                OnNodeChecked(this, new TreeViewEventArgs(node));
            }

            if (tempFlagUnchecked && (OnNodeUnchecked != null)) {
                OnNodeUnchecked(this, new TreeViewEventArgs(node));
            }
        }

        public TreeNode GetTreeNodeHitAtCheckBoxByScreenPosition(Int32 x, Int32 y) {
            // Converts screen coordinates, such as Control.MousePosition, to client coordinates
            // before the hit test.
            Point clientPosition = PointToClient(new Point(x, y));
            return GetTreeNodeHitAtCheckboxByClientPosition(clientPosition.X, clientPosition.Y);
        }

        public TreeNode GetTreeNodeHitAtCheckboxByClientPosition(Int32 x, Int32 y) {
            TV_HITTESTINFO hitTestInfo = new TV_HITTESTINFO();
            hitTestInfo.pt.X = x;
            hitTestInfo.pt.Y = y;

            // TVM_HITTEST returns the handle of the item under the point and sets flags; only a
            // hit on the state icon counts, so a click on the text or the expand button returns
            // null.
            SendMessage(this.Handle, TVM_HITTEST, 0, ref hitTestInfo);

            if ((hitTestInfo.flags & TVHT_ONITEMSTATEICON) != 0) {
                return TreeNode.FromHandle(this, hitTestInfo.hItem);
            }
            else {
                return null;
            }
        }

        #endregion

        #region	Overrides
        /// <summary>
        /// Set by OnBeforeCollapse and cleared at the end of the next OnMouseUp, so the mouse-up
        /// that ends a collapse does not toggle whichever node then lies under the pointer.
        /// </summary>
        private bool fixBugWhenCollapsing = false;

        protected override void OnMouseUp(MouseEventArgs e) {

            // when collapsing a tree node, eventually its child node is clicked, so check what is clicked
            TreeNode node = null;
            if (!fixBugWhenCollapsing)
                node = GetTreeNodeHitAtCheckboxByClientPosition(e.X, e.Y);
            if (node != null)
                ToggleTreeNodeState(node);

            base.OnMouseUp(e);
            this.fixBugWhenCollapsing = false;
        }

        protected override void OnKeyUp(KeyEventArgs e) {
            base.OnKeyUp(e);
            // Space toggles the selected node just as a click on its check box would, including
            // the cascade and the event.
            if(e.KeyCode == Keys.Space &&  this.SelectedNode != null)
            ToggleTreeNodeState(this.SelectedNode);
        }

        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e) {
            if (e.Action == TreeViewAction.ByMouse)
                this.fixBugWhenCollapsing = true;
            base.OnBeforeCollapse(e);
        }
        #endregion

        public bool IsLoading = false;

        public void OLEDragStart(object sender, System.Windows.Forms.MouseEventArgs e) {            
            return;            
        }

        private void TriStateTree_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {            
            TreeNode node = (TreeNode)e.Item;            
            // Starts a copy drag that carries the TreeNode itself as its data.
            this.DoDragDrop(node, DragDropEffects.Copy);            
        }
    }
}
