/*
 * Targets of a policy: a tri-state tree of all registered servers with their databases, tables and
 * indexes (from SDTICache), and the index type. The tree starts from the policy's rules, applied
 * shallowest first; on leaving or validating the page it is written back as rules: a checked node
 * under an uncovered parent is included, an unchecked node under a covered parent excluded (the
 * deepest rule wins, as Policy.IsCovered reads them). The root stands for all registered servers.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Controls.PolicyWizard
{
    internal class PolicyWizardTargetsPage : PolicyWizardPage
    {
        /// <summary>
        /// Tag and dictionary key of the root node; SetTarget accepts it to check or uncheck the
        /// whole tree.
        /// </summary>
        private const int AllServersId = -2000000001;
        private readonly TriStateTreeList _tree = new TriStateTreeList();
        /// <summary>
        /// Maps each object id to its tree node so rules and SetTarget can find the node. Servers,
        /// databases, tables and indexes share this one map, and a repeated id keeps the node added
        /// last.
        /// </summary>
        private readonly Dictionary<int, TreeListNode> _nodes = new Dictionary<int, TreeListNode>();

        public PolicyWizardTargetsPage(Policy policy, bool isOpenedForEdit)
            : base(policy, "Targets", isOpenedForEdit ? "Modify the objects this Policy covers." : "Select the objects this Policy covers.")
        {
            AddLabel(this, "Servers, databases, tables and indexes:", 10, 5, 400);
            Place(this, _tree, 10, 28, 680).Height = 320;
            _tree.Columns.Add(new DevExpress.XtraTreeList.Columns.TreeListColumn { FieldName = "Name", VisibleIndex = 0 });
            _tree.StateImageList = CreateStateImages();
            AddLabel(this, "Index type:", 10, 360, 80);
            AddCombo(this, 95, 360, 200, new object[] { "All indexes", "Clustered indexes", "Nonclustered indexes" },
                (int)policy.IndexType, delegate(int i) { _policy.IndexType = (IndexType)i; });

            // Batches the node additions and the rule states into a single repaint at EndUpdate.
            _tree.BeginUpdate();
            TreeListNode root = AddNode(AllServersId, "All Registered Servers", null);
            foreach (Server server in SDTICache.GetServers())
            {
                TreeListNode serverNode = AddNode(server.Id, server.Name, root);
                foreach (Database database in SDTICache.GetDatabases(server.Id))
                {
                    TreeListNode databaseNode = AddNode(database.Id, database.Name, serverNode);
                    foreach (Table table in SDTICache.GetTables(database.Id))
                    {
                        TreeListNode tableNode = AddNode(table.Id, table.ScopedName, databaseNode);
                        foreach (Index index in SDTICache.GetIndexes(table.Id))
                            AddNode(index.Id, index.Name, tableNode);
                    }
                }
            }
            root.Expanded = true;
            // Rules are sorted by node depth, so a deeper rule is applied after the rule of its
            // ancestor and its state is the one left standing. Rules whose target is not in the
            // tree sort last and are skipped.
            if (policy.PolicyRules != null)
            {
                List<PolicyToSDTIRecord> rules = new List<PolicyToSDTIRecord>(policy.PolicyRules);
                rules.Sort(delegate(PolicyToSDTIRecord a, PolicyToSDTIRecord b) { return Level(a).CompareTo(Level(b)); });
                foreach (PolicyToSDTIRecord rule in rules)
                    if (_nodes.ContainsKey(rule.idTargetItem))
                        _tree.SetNodeState(_nodes[rule.idTargetItem], rule.IsExcluded ? CheckedState.Unchecked : CheckedState.Checked);
            }
            _tree.EndUpdate();

            // A state change by mouse or keyboard raises no other notification here, so the page
            // reports a change after each click or key.
            _tree.MouseUp += delegate { OnPageChanged(); };
            _tree.KeyUp += delegate { OnPageChanged(); };
            // Leaving the page writes the tree back into the policy, so a later page sees the
            // current selection.
            PageExit += delegate { StoreRules(); };
            PageValidating += delegate(object sender, PageValidatingEventArgs e)
            {
                // Rules are rebuilt first so the check below reads the tree as it is now.
                StoreRules();
                // TrueForAll is true on an empty list, so a tree with nothing checked, which
                // yields no rules, fails here as well.
                if (_policy.PolicyRules.TrueForAll(delegate(PolicyToSDTIRecord r) { return r.IsExcluded; }))
                    e.CriticalMessages.Add(new ValidationMessage("Select at least one server, database, table or index.", _tree));
            };
        }

        private int Level(PolicyToSDTIRecord rule)
        {
            // A node's depth is 0 for the root, 1 for a server and so on; an unknown target gets
            // int.MaxValue.
            return _nodes.ContainsKey(rule.idTargetItem) ? _nodes[rule.idTargetItem].Level : int.MaxValue;
        }

        private TreeListNode AddNode(int id, string name, TreeListNode parent)
        {
            // The name is the node's only column value, matching the "Name" column.
            TreeListNode node = _tree.AppendNode(new object[] { name }, parent);
            // The id is kept in Tag so CollectRules can turn a node back into a rule target.
            node.Tag = id;
            // Index 0 is the first glyph of CreateStateImages, the unchecked box, so every node
            // starts unchecked.
            node.StateImageIndex = 0;
            _nodes[id] = node;
            return node;
        }

        internal void StoreRules()
        {
            // The rules are rebuilt from scratch and replace the policy's list, so any earlier
            // rule not matched by the tree is dropped.
            List<PolicyToSDTIRecord> rules = new List<PolicyToSDTIRecord>();
            // The walk starts with covered false, meaning no ancestor of the root covers anything.
            CollectRules(_tree.Nodes, false, rules);
            _policy.PolicyRules = rules;
        }

        /// <summary>
        /// Only indeterminate nodes are descended, and they pass covered down unchanged. A node
        /// whose checked state differs from covered adds a rule with IsExcluded equal to covered,
        /// and its subtree is not visited. A node that matches covered adds nothing. For example,
        /// an indeterminate root with server A checked and server B indeterminate over a checked
        /// database X yields include rules for A and X.
        /// </summary>
        private void CollectRules(TreeListNodes nodes, bool covered, List<PolicyToSDTIRecord> rules)
        {
            foreach (TreeListNode node in nodes)
            {
                CheckedState state = _tree.GetNodeState(node);
                if (state == CheckedState.Indeterminate)
                    CollectRules(node.Nodes, covered, rules);
                else if ((state == CheckedState.Checked) != covered)
                {
                    PolicyToSDTIRecord rule = new PolicyToSDTIRecord();
                    rule.idPolicy = _policy.idPolicy;
                    rule.idTargetItem = (int)node.Tag;
                    rule.IsExcluded = covered;
                    rules.Add(rule);
                }
            }
        }

        /// <summary>Check box glyphs for the tree's states: unchecked, checked, partial, disabled.</summary>
        private static ImageList CreateStateImages()
        {
            ImageList images = new ImageList { ImageSize = new Size(16, 16) };
            foreach (ButtonState state in new[] { ButtonState.Normal, ButtonState.Checked, ButtonState.Checked | ButtonState.Inactive, ButtonState.Inactive })
            {
                Bitmap glyph = new Bitmap(16, 16);
                // The Graphics is disposed after drawing, while the bitmap itself stays in the
                // image list.
                using (Graphics g = Graphics.FromImage(glyph))
                    ControlPaint.DrawCheckBox(g, 1, 1, 14, 14, state | ButtonState.Flat);
                images.Images.Add(glyph);
            }
            return images;
        }

        /// <summary>Checks or unchecks the node of an object (AllServersId for the root).</summary>
        internal void SetTarget(int id, bool include)
        {
            // An id that is not in the tree throws KeyNotFoundException from the dictionary.
            _tree.SetNodeState(_nodes[id], include ? CheckedState.Checked : CheckedState.Unchecked);
            // Programmatic changes bypass the MouseUp and KeyUp handlers, so the change is
            // reported here.
            OnPageChanged();
        }
    }
}
