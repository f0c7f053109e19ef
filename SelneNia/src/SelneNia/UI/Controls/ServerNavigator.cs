/*
 * Shows registered servers and their databases, tables, indexes and partitions as a tree, with
 * each node's icon and sort weight taken from its rolled-up fragmentation level, and turns
 * context-menu clicks into jobs, dialogs and deletes. RefreshView rebuilds only the path to the
 * previously focused object from the object cache, and LoadChildNodes fills deeper levels on
 * demand when a node expands. Focus changes rebuild the menu for the focused level through
 * SetAwareContextMenu and ask the parent explorer to investigate the object. Application events
 * for job completion, filters, policies and configuration recompute visibility, icons and labels
 * through UpdateNodeState. lastFocusedNode holds the focus that was active before a right-click,
 * so it can be put back afterwards.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BBS.TracerX;
using DevComponents.DotNetBar;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using SelneNia.Core;
using SelneNia.UI.Screens;
using SelneNia.UI.Screens.MDIChildren;
using SelneNia.UI.Screens.ModalDlgs;
using SelneNia.UI.Wizards;
using SelneNiaCore;
using SelneNiaCore.DAL;
using Action = SelneNiaCore.Action;
using Database = SelneNiaCore.Database;
using Index = SelneNiaCore.Index;
using Partition = SelneNiaCore.Partition;
using Table = SelneNiaCore.Table;

#endregion

namespace SelneNia.UI.Controls
{
	// ReSharper disable InconsistentNaming
	// ReSharper disable RedundantDefaultFieldInitializer
	// ReSharper disable TooWideLocalVariableScope
	public class ServerNavigator : UserControl
	{
		private readonly Logger logX = Logger.GetLogger("SelneNia.UI.ServerNavigator");

		/// <summary>
		/// Captions and tooltip texts for the context menus. The {0} placeholder is filled by
		/// string.Format with the level word, such as "server", "database" or "table".
		/// </summary>
		private const string actionAdd = "Add another {0}...";
		private const string helpAdd = "Register and begin managing another {0} with SQL defrag manager.";

		private const string actionAutoDiscover = "Rediscover server objects";
		private const string helpAutoDiscover = "Discover and update all database, table and index objects in the SelneNia repository for this registered server.";

		private const string actionDel = "Remove this {0}";
		private const string helpDel = "Stop managing this {0}.  All historical and plan information will be deleted.";

		private const string actionEdt = "Edit configuration for this {0}...";
		private const string helpEdt = "Edit the authentication settings for this {0}.";

		/// <summary>
		/// The submenu captions "Fast", "Thorough - Sampled (2005 and later)", "Thorough -
		/// Detailed", "Reorganize", "Rebuild" and "Rebuild (Online)" are passed as literals
		/// elsewhere, and Analyze and Defragment compare the clicked button's Text against the same
		/// literals, so the two places must be edited together.
		/// </summary>
		private const string actionAnl = "Analyze entire {0}";
		private const string helpAnl = "Evaluate fragmentation level in this {0} and its children.";

		private const string actionDef = "Defragment entire {0}";
		private const string helpDef = "Optimize this {0} and its children.";

		/// <summary>
		/// Root-level variants have no placeholder because they act on every registered server.
		/// </summary>
		private const string actionAddRoot = "Add another SQL Server...";
		private const string helpAddRoot = "Register and begin managing another SQL Server with SQL defrag manager.";

		private const string actionAnlRoot = "Analyze all registered SQL Servers";
		private const string helpAnlRoot = "Evaluate fragmentation level in all registered SQL Servers.";

		private const string actionDefRoot = "Defragment all registered SQL Servers";
		private const string helpDefRoot = "Optimize all registered SQL Servers.";

		private const string actionAnlIdx = "Analyze this index";
		private const string helpAnlIdx = "Evaluate fragmentation level for this index.";

		private const string actionAnlPartition = "Analyze this partition";
		private const string helpAnlPartition = "Evaluate fragmentation level for this partition.";

		private const string actionDefIdx = "Defragment this index";
		private const string helpDefIdx = "Optimize this index.";

		private const string actionDefPartition = "Defragment this partition";
		private const string helpDefPartition = "Optimize this partition.";

		/// <summary>
		/// Created once in the constructor and reused for every delete and rediscovery. Each start
		/// is followed at once by a modal progress window, so a second start cannot be requested
		/// from this control while one is running.
		/// </summary>
		private readonly BackgroundWorker workerDelThread;
		private readonly BackgroundWorker workerAutoDiscoverThread;

		/// <summary>
		/// GetPrefixAutomatedNew joins these into a bracketed prefix that is placed before node
		/// names.
		/// </summary>
		private readonly string prefixAutomated = "A";
		private readonly string prefixClustered = "C";

		/// <summary>
		/// The most recently opened progress window. CloseDialog completes or aborts it when a
		/// worker finishes, which ends the modal wait in the method that opened it.
		/// </summary>
		private ServerProgress progressWindow;

		/// <summary>
		/// True while FillPartialTreeFromRepository expands and focuses nodes in code, so the
		/// expand, collapse and focus handlers ignore those changes.
		/// </summary>
		private bool _buildingTree;
		/// <summary>
		/// Re-entrancy guard for browserTree_FocusedNodeChanged, whose calls to the parent explorer
		/// may change focus again.
		/// </summary>
		private bool _isFocusing = false;

		/// <summary>
		/// The node that had focus before a right-click moved focus to the node under the cursor.
		/// RestoreLastNode and the mouse handlers put it back, and rebuilds clear it because the
		/// old nodes are discarded.
		/// </summary>
		private TreeListNode lastFocusedNode;
		private MDIFragmentationExplorer _parent;
		/// <summary>
		/// Both values are copied from the focused node in SetAwareContextMenu. The
		/// Set...ContextMenu builders read them to decide whether version- and edition-specific
		/// items are enabled.
		/// </summary>
		private EngineEdition _serverEdition;
		private ServerVersionType _serverVersion;
		private IContainer components;
		private ContextMenuBar contextMenuBar1;
		private ButtonItem ctxRoot;
		private SuperTooltip tips;
		private ButtonItem buttonItem1;
		private SdtiTreeListNew sdtiTreeListNew;
		private ImageCollection tree;
		private Bar bar1;
		private ButtonItem btnSearch;
		private RibbonBar toolSearchBackground;
		private WatermarkSearch searchText;
		private ButtonItem search;
		private ButtonItem clearSearch;
		private ButtonItem ctxServer;
		private ButtonItem ctxDatabase;
		private ButtonItem ctxTable;
		private ButtonItem ctxIndex;
		private ButtonItem ctxPartition;
		private ButtonItem noFilter;
		private PanelEx key;
		private TreeListColumn treeListColumn1;
		private TreeListColumn treeListColumn2;
		private TreeListColumn treeListColumn3;
		private TreeListColumn treeListColumn4;

		/// <summary>
		/// InitializeComponent must run first, because the subscriptions, UpdateTreeSortSettings
		/// and the noFilter line all use controls it creates.
		/// </summary>
		public ServerNavigator()
		{
			InitializeComponent();

			// subscribe to application events
			Core.Evt.ReloadTree += Evt_ReloadTree;
			// This event may be raised off the UI thread; the handler marshals itself back to the
			// UI thread.
			CoreGlobals.CentralJobManager.JobCompleted += CentralJobManager_JobCompleted;
			Core.Evt.ObjectRefocusRequest_Broadcast += Evt_ObjectFocus_Received;
			Core.Evt.WizRegServerRequest_Broadcast += RequestNewServer_Received;
			Core.Evt.WizDefraggerAnalyzeRequest_Broadcast += AnalyzeWizRequest_Received;
			Core.Evt.WizDefraggerRunRequest_Broadcast += DefragWizRequest_Received;
			Core.Evt.FilterStateChange_Broadcast += Evt_FilterChanged_Received;
			Core.Evt.OptionStateChange_Broadcast += Evt_OptionsChanged_Received;
			Core.Evt.ConfigurationStateChange_Broadcast += Evt_ConfigurationChanged_Received;
			Core.Evt.PolicyStateChange_Broadcast += Evt_PolicyChanged_Received;

			workerDelThread = new BackgroundWorker();
			workerDelThread.WorkerSupportsCancellation = true;
			workerDelThread.DoWork += WorkerDelThread_DoWork;
			workerDelThread.RunWorkerCompleted += WorkerDelThread_DoneWork;

			workerAutoDiscoverThread = new BackgroundWorker();
			workerAutoDiscoverThread.WorkerSupportsCancellation = true;
			workerAutoDiscoverThread.DoWork += WorkerAutoDiscoverThread_DoWork;
			workerAutoDiscoverThread.RunWorkerCompleted += WorkerAutoDiscoverThread_DoneWork;

			// Applies the configured sort order before any nodes exist, so the first fill is
			// already sorted.
			UpdateTreeSortSettings();

			// The clear-filters button is enabled only while a filter is active.
			noFilter.Enabled = Cfg.IsFilterActive();
		}

		/// <summary>
		/// After a job finishes, reloads partitions for any partitioned index the job touched and
		/// requests a rollup for the job's server. If the fragmentation explorer is active and
		/// shows the root or an object on that server, it is refreshed. The server's node is then
		/// re-evaluated for icons, names and visibility.
		/// </summary>
		private void CentralJobManager_JobCompleted(object sender, JobCompletedEventArgs e)
		{
			// updates may occur on a separate thread so check if invoke is required
			if (this.InvokeRequired)
			{
				// Queues the same call, with the same arguments, onto the UI thread. The return
				// stops the current, non-UI invocation from touching controls.
				this.BeginInvoke(new EventHandler<JobCompletedEventArgs>(CentralJobManager_JobCompleted), sender, e);
				return;
			}

			try
			{
				// if this was an index defrag update the partitions
				foreach (Action _a in e.Job.Actions)
				{
					// Only indexes of type IndexWithPartitions have partition data in the cache to
					// refresh.
					if (_a.TargetIndex is IndexWithPartitions)
					{
						SDTICache.UpdatePartitionsForIndex(_a.TargetIndex);
					}
				}

				// update the history and frag levels of the node associated with this job
				var server = SDTICache.GetServer(e.Job.ServerId);

                //re-rollup everything
                RollupManager.Instance.RequestRollup(server);

				// A null SDTIObject means the root is focused, and the root summarises every
				// server, so it is always refreshed.
				if (((Shell)Application.OpenForms["Shell"]).IsFragExplorerActiveView())
				{
					SdtiTreeNodeNew nodeInvestigated = sdtiTreeListNew.FocusedSdtiNode;
					if(nodeInvestigated != null && (nodeInvestigated.SDTIObject == null || nodeInvestigated.SDTIObject.ServerId == server.Id))
					{
						_parent.Investigate(nodeInvestigated.SDTIObject);
					}
				}

				// Recursive search from the root finds the server node by Id. If no node matches,
				// UpdateNodeState receives null and returns at once.
				var node = FindNode((SdtiTreeNodeNew)sdtiTreeListNew.Nodes[0], server, true);
				UpdateNodeState(node, true);
			}
			catch (Exception _e)
			{
				// Failures are only logged, so a bad refresh never interrupts the job pipeline.
				logX.Error("Error updating Job Complete", _e);
			}
		}

		/// <summary>
		/// Full reload: empties the object cache, requests a rollup of everything and rebuilds the
		/// tree. lastFocusedNode is cleared because RefreshView discards every existing node.
		/// </summary>
		private void Evt_ReloadTree()
		{
			SelneNiaCore.SDTICache.Flush();
            RollupManager.Instance.RequestRollup();
            lastFocusedNode = null;
			Core.Evt.RefreshSDTICounts_Notify();
			RefreshView();
		}

		/// <summary>
		/// Null when nothing is focused, or when the root is focused, because the root node carries
		/// no record.
		/// </summary>
		public LinkedSDTIRecord SelectedItem
		{
			get
			{
				var node = (SdtiTreeNodeNew)sdtiTreeListNew.FocusedNode;
				return node != null ? node.SDTIObject : null;
			}
		}

		/// <summary>
		/// Must be called before any event arrives, because many handlers call _parent.Investigate
		/// without a null check.
		/// </summary>
		public void SetParent(MDIFragmentationExplorer p)
		{
			_parent = p;
		}


		/// <summary>
		/// Rebuilds the tree around the focused object: its record is remembered, the tree is
		/// rebuilt with the path to it expanded, and the matching node is found again by Id. If no
		/// node is focused afterwards, focus falls back to the root.
		/// </summary>
		public void RefreshView()
		{
			Core.Evt.StatusBusy("Cache", "Loading object cache...");

			using (new WaitCursorScope())
			{
				var focusedSdtiNode = (SdtiTreeNodeNew)sdtiTreeListNew.FocusedNode;
				LinkedSDTIRecord focusedSdtiObject = null;
				// The nodes are about to be cleared, so a saved node reference would point at a
				// node that no longer exists.
				lastFocusedNode = null;

				if (focusedSdtiNode != null)
				{
					focusedSdtiObject = focusedSdtiNode.SDTIObject;
				}

				// build tree structure
				FillPartialTreeFromRepository(focusedSdtiObject);

				if (focusedSdtiNode != null)
				{
					// FindNode only compares Ids, so it finds the matching node among the newly
					// built ones. A focused root has a null record, which returns null here.
					var foundNode = FindNode(null, focusedSdtiObject, true);
					if (foundNode != null)
					{
						sdtiTreeListNew.FocusedNode = foundNode;
					}
				}

				// select a node if none is shown
				if (sdtiTreeListNew.FocusedNode == null)
				{
					// Nodes[0] is always the root, because FillPartialTreeFromRepository appends
					// it first.
					sdtiTreeListNew.FocusedNode = sdtiTreeListNew.Nodes[0];
				}
			}

			Core.Evt.StatusReset("Cache");
			// Runs after focus is settled, because the menu depends on the focused node's type and
			// server version.
			SetAwareContextMenu();
		}

		/// <summary>
		/// The analyze-all and defragment-all groups appear only when at least one server node
		/// exists under the root; adding a server is always offered. Each level-0 item with a null
		/// handler is a header, and the level-1 items added after it become its submenu, so the
		/// order of these calls matters.
		/// </summary>
		private void SetRootContextMenu()
		{
			ctxRoot.SubItems.Clear();

			if (sdtiTreeListNew.Nodes.FirstNode.HasChildren)
			{
				CreateContextMenuButton(actionAnlRoot, "Anl", helpAnlRoot, false, null, 0, ctxRoot, true);
				CreateContextMenuButton("Fast", "Anl", helpAnlRoot, false, Analyze, 1, ctxRoot, true);
				CreateContextMenuButton("Thorough - Sampled (2005 and later)", "Anl", helpAnlRoot, false, Analyze, 1, ctxRoot, true);
				CreateContextMenuButton("Thorough - Detailed", "Anl", helpAnlRoot, false, Analyze, 1, ctxRoot, true);

				CreateContextMenuButton(actionDefRoot, "Def", helpDefRoot, false, null, 0, ctxRoot, true);
				CreateContextMenuButton("Reorganize", "Def", helpDefRoot, false, Defragment, 1, ctxRoot, true);
				CreateContextMenuButton("Rebuild", "Def", helpDefRoot, false, Defragment, 1, ctxRoot, true);
				CreateContextMenuButton("Rebuild (Online)", "Def", helpDefRoot, false, Defragment, 1, ctxRoot, true);
			}

			CreateContextMenuButton(actionAddRoot, "Add", helpAddRoot, true, AddServer, 0, ctxRoot, true);

			// Swaps which popup the tree shows on right-click. The six menus share one context
			// bar, and only the one set last is active.
			contextMenuBar1.SetContextMenuEx(sdtiTreeListNew, ctxRoot);
		}

		/// <summary>
		/// The sampled analysis is enabled only for the SQL 2005, 2008 and 2012 (and later) versions. Online
		/// rebuild also requires the Enterprise edition (which Developer editions report). Disabled items are still
		/// added, so the menu layout stays the same for every server.
		/// </summary>
		private void SetServerContextMenu()
		{
			ctxServer.SubItems.Clear();

			CreateContextMenuButton(string.Format(actionAnl, "server"), "Anl", string.Format(helpAnl, "server"), false, null, 0, ctxServer, true);
			CreateContextMenuButton("Fast", "Anl", string.Format(helpAnl + " (Fast)", "server"), false, Analyze, 1, ctxServer, true);
			
				if (_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "Anl", string.Format(helpAnl, "server"), false, Analyze, 1, ctxServer, true);
				}
				else
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "Anl", string.Format(helpAnl, "server"), false, Analyze, 1, ctxServer, false);
				}
			
			CreateContextMenuButton("Thorough - Detailed", "Anl", string.Format(helpAnl, "server"), false, Analyze, 1, ctxServer, true);

			CreateContextMenuButton(string.Format(actionDef, "server"), "Def", string.Format(helpDef, "server"), false, null, 0, ctxServer, true);
			CreateContextMenuButton("Reorganize", "Def", string.Format(helpDef, "server"), false, Defragment, 1, ctxServer, true);
			CreateContextMenuButton("Rebuild", "Def", string.Format(helpDef, "server"), false, Defragment, 1, ctxServer, true);

			if ((_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				&& ((_serverEdition == EngineEdition.Enterprise)))
			{
				CreateContextMenuButton("Rebuild (Online)", "Def", string.Format(helpDef, "server"), false, Defragment, 1, ctxServer, true);
			}
			else
			{
				CreateContextMenuButton("Rebuild (Online)", "Def", string.Format(helpDef, "server"), false, Defragment, 1, ctxServer, false);
			}

			// string.Format with no arguments returns the caption unchanged.
			CreateContextMenuButton(string.Format(actionAutoDiscover), "AutoDiscover", helpAutoDiscover, false, AutoDiscoverServer, 0, ctxServer, true);
			CreateContextMenuButton(string.Format(actionEdt, "server"), "Edt", string.Format(helpEdt, "server"), false, EditObject, 0, ctxServer, true);
			CreateContextMenuButton(string.Format(actionDel, "server"), "Del", string.Format(helpDel, "server"), false, DelObject, 0, ctxServer, true);
			// beginGroup true draws a separator before the add entry.
			CreateContextMenuButton(string.Format(actionAdd, "server"), "Add", string.Format(helpAdd, "server"), true, AddServer, 0, ctxServer, true);

			contextMenuBar1.SetContextMenuEx(sdtiTreeListNew, ctxServer);
		}

		/// <summary>
		/// Follows the same version and edition rules as the server menu, with the AnlDB and DefDB
		/// image prefixes and no rediscover, edit, remove or add entries.
		/// </summary>
		private void SetDatabaseContextMenu()
		{
			ctxDatabase.SubItems.Clear();

			CreateContextMenuButton(string.Format(actionAnl, "database"), "AnlDB", string.Format(helpAnl, "database"), false, null, 0, ctxDatabase, true);
			CreateContextMenuButton("Fast", "AnlDB", string.Format(helpAnl, "database"), false, Analyze, 1, ctxDatabase, true);
			
				if (_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlDB", string.Format(helpAnl, "database"), false, Analyze, 1, ctxDatabase, true);
				}
				else
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlDB", string.Format(helpAnl, "database"), false, Analyze, 1, ctxDatabase, false);
				}
			
			CreateContextMenuButton("Thorough - Detailed", "AnlDB", string.Format(helpAnl, "database"), false, Analyze, 1, ctxDatabase, true);

			CreateContextMenuButton(string.Format(actionDef, "database"), "DefDB", string.Format(helpDef, "database"), false, null, 0, ctxDatabase, true);
			CreateContextMenuButton("Reorganize", "DefDB", string.Format(helpDef, "database"), false, Defragment, 1, ctxDatabase, true);
			CreateContextMenuButton("Rebuild", "DefDB", string.Format(helpDef, "database"), false, Defragment, 1, ctxDatabase, true);

			if ((_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				&& ((_serverEdition == EngineEdition.Enterprise)))
			{
				CreateContextMenuButton("Rebuild (Online)", "DefDB", string.Format(helpDef, "database"), false, Defragment, 1, ctxDatabase, true);
			}
			else
			{
				CreateContextMenuButton("Rebuild (Online)", "DefDB", string.Format(helpDef, "database"), false, Defragment, 1, ctxDatabase, false);
			}

			contextMenuBar1.SetContextMenuEx(sdtiTreeListNew, ctxDatabase);
		}

		/// <summary>
		/// Same rules as the database menu, with table wording and the AnlTbl and DefTbl image
		/// prefixes.
		/// </summary>
		private void SetTableContextMenu()
		{
			ctxTable.SubItems.Clear();

			CreateContextMenuButton(string.Format(actionAnl, "table"), "AnlTbl", string.Format(helpAnl, "table"), false, null, 0, ctxTable, true);
			CreateContextMenuButton("Fast", "AnlTbl", string.Format(helpAnl + " (Fast)", "table"), false, Analyze, 1, ctxTable, true);
			
				if (_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlTbl", string.Format(helpAnl, "table"), false, Analyze, 1, ctxTable, true);
				}
				else
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlTbl", string.Format(helpAnl, "table"), false, Analyze, 1, ctxTable, false);
				}
			
			CreateContextMenuButton("Thorough - Detailed", "AnlTbl", string.Format(helpAnl, "table"), false, Analyze, 1, ctxTable, true);

			CreateContextMenuButton(string.Format(actionDef, "table"), "DefTbl", string.Format(helpDef, "table"), false, null, 0, ctxTable, true);
			CreateContextMenuButton("Reorganize", "DefTbl", string.Format(helpDef + " (Reorganize)", "table"), false, Defragment, 1, ctxTable, true);
			CreateContextMenuButton("Rebuild", "DefTbl", string.Format(helpDef, "table"), false, Defragment, 1, ctxTable, true);

			if ((_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				&& ((_serverEdition == EngineEdition.Enterprise)))
			{
				CreateContextMenuButton("Rebuild (Online)", "DefTbl", string.Format(helpDef, "table"), false, Defragment, 1, ctxTable, true);
			}
			else
			{
				CreateContextMenuButton("Rebuild (Online)", "DefTbl", string.Format(helpDef, "table"), false, Defragment, 1, ctxTable, false);
			}

			contextMenuBar1.SetContextMenuEx(sdtiTreeListNew, ctxTable);
		}

		/// <summary>
		/// Same analyze and defragment rules as the table menu, plus a top-level fill-factor entry
		/// added after the defragment group.
		/// </summary>
		private void SetIndexContextMenu()
		{
			ctxIndex.SubItems.Clear();

			CreateContextMenuButton(actionAnlIdx, "AnlIdx", helpAnlIdx, false, null, 0, ctxIndex, true);
			CreateContextMenuButton("Fast", "AnlIdx", helpAnlIdx + " (Fast)", false, Analyze, 1, ctxIndex, true);
			
				if (_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlIdx", helpAnlIdx, false, Analyze, 1, ctxIndex, true);
				}
				else
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlIdx", helpAnlIdx, false, Analyze, 1, ctxIndex, false);
				}
			
			CreateContextMenuButton("Thorough - Detailed", "AnlIdx", helpAnlIdx, false, Analyze, 1, ctxIndex, true);

			CreateContextMenuButton(actionDefIdx, "DefIdx", helpDefIdx, false, null, 0, ctxIndex, true);
			CreateContextMenuButton("Reorganize", "DefIdx", helpDefIdx + " (Reorganize)", false, Defragment, 1, ctxIndex, true);
			CreateContextMenuButton("Rebuild", "DefIdx", helpDefIdx, false, Defragment, 1, ctxIndex, true);
			if ((_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				&& ((_serverEdition == EngineEdition.Enterprise)))
			{
				CreateContextMenuButton("Rebuild (Online)", "DefIdx", helpDefIdx, false, Defragment, 1, ctxIndex, true);
			}
			else
			{
				CreateContextMenuButton("Rebuild (Online)", "DefIdx", helpDefIdx, false, Defragment, 1, ctxIndex, false);
			}

			// Reuses the AnlIdx images; the handler opens the fill-factor dialog for the focused
			// index.
			CreateContextMenuButton("Adjust Fill Factor", "AnlIdx", helpAnlIdx, false, AdjustFillFactor_Click, 0, ctxIndex, true);

			contextMenuBar1.SetContextMenuEx(sdtiTreeListNew, ctxIndex);
		}

		/// <summary>
		/// For partitions, online rebuild is always added disabled, whatever the server version or
		/// edition.
		/// </summary>
		private void SetPartitionContextMenu()
		{
			ctxPartition.SubItems.Clear();

			CreateContextMenuButton(actionAnlPartition, "AnlIdx", helpAnlPartition, false, null, 0, ctxPartition, true);
			CreateContextMenuButton("Fast", "AnlIdx", helpAnlPartition + " (Fast)", false, Analyze, 1, ctxPartition, true);
			
				if (_serverVersion == ServerVersionType.SQL2005 || _serverVersion == ServerVersionType.SQL2008 || _serverVersion == ServerVersionType.SQL2012)
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlIdx", helpAnlPartition, false, Analyze, 1, ctxPartition, true);
				}
				else
				{
					CreateContextMenuButton("Thorough - Sampled (2005 and later)", "AnlIdx", helpAnlPartition, false, Analyze, 1, ctxPartition, false);
				}
			
			CreateContextMenuButton("Thorough - Detailed", "AnlIdx", helpAnlPartition, false, Analyze, 1, ctxPartition, true);

			CreateContextMenuButton(actionDefPartition, "DefIdx", helpDefPartition, false, null, 0, ctxPartition, true);
			CreateContextMenuButton("Reorganize", "DefIdx", helpDefPartition + " (Reorganize)", false, Defragment, 1, ctxPartition, true);
			CreateContextMenuButton("Rebuild", "DefIdx", helpDefPartition, false, Defragment, 1, ctxPartition, true);
			CreateContextMenuButton("Rebuild (Online)", "DefIdx", helpDefPartition, false, Defragment, 1, ctxPartition, false);

			contextMenuBar1.SetContextMenuEx(sdtiTreeListNew, ctxPartition);
		}

		/// <summary>
		/// Adds one menu entry. Level 0 appends it to ctx. Level 1 appends it under the last item
		/// already in ctx, so a level-1 call needs at least one level-0 item before it. Images come
		/// from the Gfx_ServerBrowse resources by name, so the prefix "Anl" loads "Anl16Not" for
		/// the item and "Anl48Not" for its tooltip.
		/// </summary>
		private void CreateContextMenuButton(string caption, string imagePrefix, string helpText, bool beginGroup, EventHandler onClicked, int level, ButtonItem ctx, bool IsEnabled)
		{
			var button = new ButtonItem(caption, caption);
			button.BeginGroup = beginGroup;
			button.Image = Core.Res.GetImage(typeof(Gfx_ServerBrowse), imagePrefix + "16Not");
			button.Enabled = IsEnabled;

			if (onClicked != null)
			{
				// A null handler leaves the item as a plain header whose click does nothing.
				button.Click += onClicked.Invoke;
			}

			if (level > 0)
			{
				ctx.SubItems[ctx.SubItems.Count - 1].SubItems.Add(button);
			}
			else
			{
				ctx.SubItems.Add(button);
			}

			var info = new SuperTooltipInfo(string.Empty, caption, helpText, Core.Res.GetImage(typeof(Gfx_ServerBrowse), imagePrefix + "48Not"), null, eTooltipColor.Gray);
			tips.SetSuperTooltip(button, info);
		}

		/// <summary>
		/// Picks the context menu from the focused node's level. The root has no record, so its
		/// edition and version become Unknown; neither passes the version checks.
		/// The root test comes first, because the type tests below read the record the root lacks.
		/// </summary>
		private void SetAwareContextMenu()
		{
			var node = sdtiTreeListNew.FocusedSdtiNode;

			if (node == null) return;

			_serverEdition = node.SDTIObject == null ? EngineEdition.Unknown : node.SDTIObject.EngineEdition;
			_serverVersion = node.SDTIObject == null ? ServerVersionType.Unknown : node.SDTIObject.ServerVersion;

			if (node.IsRootNode)
			{
				SetRootContextMenu();
				return;
			}

			if (node.IsServerNode())
			{
				SetServerContextMenu();
				return;
			}

			if (node.IsDatabaseNode())
			{
				SetDatabaseContextMenu();
				return;
			}

			if (node.IsTableNode())
			{
				SetTableContextMenu();
				return;
			}

			if (node.IsIndexNode())
			{
				SetIndexContextMenu();
				return;
			}

			if (node.IsPartitionNode())
			{
				SetPartitionContextMenu();
				return;
			}

			// Any node that matches no known level gets the root menu.
			SetRootContextMenu(); // failsafe
		}

		/// <summary>
		/// Closes all six popups, drops their keyboard focus and repaints them, then flushes
		/// pending key messages. Handlers call this before opening modal dialogs or starting
		/// workers, so no menu stays open over them.
		/// </summary>
		private void ClosePopup()
		{
			ctxRoot.ClosePopup();
			ctxServer.ClosePopup();
			ctxDatabase.ClosePopup();
			ctxTable.ClosePopup();
			ctxIndex.ClosePopup();
			ctxPartition.ClosePopup();

			ctxRoot.ReleaseFocus();
			ctxServer.ReleaseFocus();
			ctxDatabase.ReleaseFocus();
			ctxTable.ReleaseFocus();
			ctxIndex.ReleaseFocus();
			ctxPartition.ReleaseFocus();

			ctxRoot.Refresh();
			ctxServer.Refresh();
			ctxDatabase.Refresh();
			ctxTable.Refresh();
			ctxIndex.Refresh();
			ctxPartition.Refresh();

			SendKeys.Flush();
		}

		/// <summary>
		/// Only the default sort order option affects this control.
		/// </summary>
		private void Evt_OptionsChanged_Received(object sender, Cfg.Key option)
		{
			if (option == Cfg.Key.ViewDefaultSortOrder)
			{
				UpdateTreeSortSettings();
			}
		}

		/// <summary>
		/// FindNode matches on Id alone, so a record holding only the Id is enough. Objects whose
		/// nodes were never loaded are not found and are skipped.
		/// </summary>
		private void Evt_ConfigurationChanged_Received(int objectId)
		{
            var objTarget = new LinkedSDTIRecord { Id = objectId };
			var node = FindNode(null, objTarget, true);

			if (node != null)
			{
				UpdateNodeState(node, true);
			}
		}

		/// <summary>
		/// A policy change can change every node's fragmentation level, so the whole tree is
		/// re-evaluated and the still-visible focused object is re-investigated. Any exception
		/// falls back to a full reload.
		/// </summary>
		private void Evt_PolicyChanged_Received(object sender, PolicyRecord p)
		{
			var currentlyLoadedNode = sdtiTreeListNew.FocusedNode as SdtiTreeNodeNew;

			try
			{
				UpdateNodeState(sdtiTreeListNew.Nodes, true);

				if (currentlyLoadedNode != null && currentlyLoadedNode.Visible)
				{
					_parent.Investigate(currentlyLoadedNode.SDTIObject);
				}
			}
			catch (Exception _e)
			{
				logX.Error("Evt_PolicyChanged_Received Exception: ", _e);
				Evt_ReloadTree();
			}
		}

		/// <summary>
		/// A Parent hint moves focus to the focused node's parent and is the only hint allowed with
		/// a null FocusTo. A Child hint first searches only the focused node's direct children.
		/// When neither finds a node, the whole loaded tree is searched recursively from the root.
		/// Objects under branches that were never expanded are not found, and only a warning is
		/// logged.
		/// </summary>
		private void Evt_ObjectFocus_Received(Evt.ObjectFocusRequestDetail details)
		{
			SdtiTreeNodeNew sdtiNode = null;

			if (details.FocusTo == null && details.Hint != Evt.ObjectFocusHint.Parent)
			{
				return;
			}

			if (details.Hint == Evt.ObjectFocusHint.Parent)
			{
				if (sdtiTreeListNew.FocusedNode != null && sdtiTreeListNew.FocusedNode.ParentNode != null)
				{
					sdtiNode = (SdtiTreeNodeNew)sdtiTreeListNew.FocusedNode.ParentNode;
				}
				else
				{
					return;
				}
			}
			else if (details.Hint == Evt.ObjectFocusHint.Child)
			{
				if (sdtiTreeListNew.FocusedNode != null)
				{
					// Asking for the already focused object does nothing, which also avoids a
					// redundant focus event.
					if (details.FocusTo.Id == sdtiTreeListNew.FocusedSdtiNode.Id)
					{
						return; // already focused
					}

					sdtiNode = FindNode((SdtiTreeNodeNew)sdtiTreeListNew.FocusedNode, details.FocusTo, false);
				}
			}

			if (sdtiNode == null)
			{
				sdtiNode = FindNode((SdtiTreeNodeNew)sdtiTreeListNew.Nodes[0], details.FocusTo, true);
			}

			if (sdtiNode != null)
			{
				sdtiTreeListNew.FocusedNode = sdtiNode;
			}
			else
			{
				logX.WarnFormat("Unable to focus node: {0}", details.FocusTo.Name);
			}
		}

		/// <summary>
		/// When this control raised the change itself, noFilter_Click has already disabled the
		/// button, so the button is updated only for changes made elsewhere.
		/// </summary>
		private void Evt_FilterChanged_Received(object sender)
		{
			if (sender != this)
			{
				noFilter.Enabled = Cfg.IsFilterActive();
			}

			var currentlyLoadedNode = sdtiTreeListNew.FocusedNode as SdtiTreeNodeNew;

			try
			{
				UpdateNodeState(sdtiTreeListNew.Nodes, true);

				if (currentlyLoadedNode != null && currentlyLoadedNode.Visible)
				{
					_parent.Investigate(currentlyLoadedNode.SDTIObject);
				}
			}
			catch (Exception _e)
			{
				logX.Error("Evt_PolicyChanged_Received Exception: ", _e);
				Evt_ReloadTree();
			}
		}

		/// <summary>
		/// Updates every node in the collection and returns true if any of them is still visible.
		/// BeginUpdate and EndUpdate calls nest, and only the outermost caller passes
		/// disableSorting, so the tree is re-sorted once rather than once per node.
		/// </summary>
		private bool UpdateNodeState(TreeListNodes nodes, bool disableSorting)
		{
			if (nodes == null)
			{
				return false;
			}

			bool _visible = false;

			sdtiTreeListNew.BeginUpdate();

			if (disableSorting)
			{
				sdtiTreeListNew.BeginSort();
			}

			foreach (SdtiTreeNodeNew node in nodes)
			{
				_visible |= UpdateNodeState(node, false);
			}

			if (disableSorting)
			{
				sdtiTreeListNew.EndSort();
			}

			sdtiTreeListNew.EndUpdate();

			return _visible;
		}

		/// <summary>
		/// Evaluates a node's children before the node itself, so a parent stays visible whenever
		/// any child is visible. Example: a table whose own level is filtered out, but which has
		/// one unfiltered index, remains shown. The root has no record, so it is always visible.
		/// Column 0 receives the prefixed name and column 1 the sort weight, which
		/// UpdateTreeSortSettings sorts on.
		/// </summary>
		private bool UpdateNodeState(SdtiTreeNodeNew node, bool disableSorting)
		{
			if (node == null)
			{
				return false;
			}

			bool _visible = false;


			sdtiTreeListNew.BeginUpdate();

			if (disableSorting)
			{
				sdtiTreeListNew.BeginSort();
			}

			// Resets the node to visible before its children are checked, so a node hidden by an
			// earlier filter is evaluated again from the start.
			node.Visible = true;
			_visible |= UpdateNodeState(node.Nodes, false);

			var targetObject = node.SDTIObject;

			if (targetObject != null)
			{
				RollupData _rollup_data = RollupManager.Instance.GetRollupData(node.SDTIObject.Id);

				node.Visible = _visible || !Cfg.IsFiltered(_rollup_data.FragLevel);
				node.ImageIndex = node.SelectImageIndex = GetNodeImageIndex(node);
				string scopedName = string.Format("{0}{1}", GetPrefixAutomatedNew(node.SDTIObject), node.SDTIObject.ScopedName);
				node[0] = scopedName;
				node[1] = FragLevelComparer.FragLevelSortWeight(_rollup_data.FragLevel);

				_visible |= node.Visible;
			}

			if (disableSorting)
			{
				sdtiTreeListNew.EndSort();
			}

			sdtiTreeListNew.EndUpdate();

			return _visible;
		}

		/// <summary>
		/// Passes this as the sender, so Evt_FilterChanged_Received here leaves the
		/// already-disabled button alone while still re-evaluating the tree.
		/// </summary>
		private void noFilter_Click(object sender, EventArgs e)
		{
			Cfg.ClearFilters();
			noFilter.Enabled = false;
			Core.Evt.FilterStateChange_Notify(this);
		}

		/// <summary>
		/// Maps the clicked caption to an ActionType, with DMV for anything unrecognised. On the
		/// root, one job is submitted per registered server whose rolled-up level is not filtered
		/// out; otherwise one job is submitted for the focused object. Focus is then restored to
		/// the node that had it before the right-click.
		/// </summary>
		private void Analyze(object sender, EventArgs e)
		{
			ActionType at = ActionType.AnalyzeFast;

			if (((ButtonItem)sender).Text.CompareTo("Fast") == 0)
			{
				at = ActionType.AnalyzeFast;
			}
			else if (((ButtonItem)sender).Text.CompareTo("Thorough - Detailed") == 0)
			{
				at = ActionType.AnalyzeThorough;
			}
			else if (((ButtonItem)sender).Text.CompareTo("Thorough - Sampled (2005 and later)") == 0)
			{
				at = ActionType.AnalyzeThoroughSampled;
			}

			// A focused node is assumed here, because the menu is only built for a focused node.
			LinkedSDTIRecord targetObject = sdtiTreeListNew.FocusedSdtiNode.SDTIObject;

			if (targetObject == null)
			{
				foreach (Server registeredServer in SDTICache.GetServers())
				{
					RollupData rollupData = RollupManager.Instance.GetRollupData(registeredServer.Id);

					if (!Cfg.IsFiltered(rollupData.FragLevel))
					{
						CoreGlobals.CentralJobManager.SubmitJob(at, registeredServer);
					}
				}
			}
			else
			{
				CoreGlobals.CentralJobManager.SubmitJob(at, sdtiTreeListNew.FocusedSdtiNode.SDTIObject);
			}

			RestoreLastNode();
		}

		private void RestoreLastNode()
		{
			if (lastFocusedNode != null)
			{
				sdtiTreeListNew.FocusedNode = lastFocusedNode;
				lastFocusedNode = null;
			}
		}

		/// <summary>
		/// Works like Analyze: Reorganize is the default, and the root fans out to every server
		/// that is not filtered out.
		/// </summary>
		private void Defragment(object sender, EventArgs e)
		{
			ActionType at = ActionType.Reorganize;

			if (((ButtonItem)sender).Text.CompareTo("Reorganize") == 0)
			{
				at = ActionType.Reorganize;
			}
			else if (((ButtonItem)sender).Text.CompareTo("Rebuild") == 0)
			{
				at = ActionType.Rebuild;
			}
			else if (((ButtonItem)sender).Text.CompareTo("Rebuild (Online)") == 0)
			{
				at = ActionType.RebuildOnline;
			}


			LinkedSDTIRecord targetObject = sdtiTreeListNew.FocusedSdtiNode.SDTIObject;

			if (targetObject == null)
			{
				foreach (Server registeredServer in SDTICache.GetServers())
				{
					RollupData rollupData = RollupManager.Instance.GetRollupData(registeredServer.Id);

					if (!Cfg.IsFiltered(rollupData.FragLevel))
					{
						CoreGlobals.CentralJobManager.SubmitJob(at, registeredServer);
					}
				}
			}
			else
			{
				CoreGlobals.CentralJobManager.SubmitJob(at, sdtiTreeListNew.FocusedSdtiNode.SDTIObject);
			}

			RestoreLastNode();
		}

		/// <summary>
		/// Only the server menu offers editing, so the parent is the root, whose record is null.
		/// </summary>
		private void EditObject(object sender, EventArgs e)
		{
			ClosePopup();

			SDTIRecord targetObject = sdtiTreeListNew.FocusedSdtiNode.SDTIObject;
			SDTIRecord parentObject = ((SdtiTreeNodeNew)sdtiTreeListNew.FocusedNode.ParentNode).SDTIObject;

			if (targetObject != null)
			{
				EditObjectOptions(targetObject, parentObject);
			}

			RestoreLastNode();
		}

		/// <summary>
		/// Reloads the cached target and its parent by Id before showing the dialog. A server has
		/// no parent. Any other kind, such as a partition, finds no target and returns false.
		/// Exceptions are logged and return false.
		/// </summary>
		public static bool EditObjectOptions(SDTIRecord optionData)
		{
			try
			{
				SDTIRecord parentObject = null;
				SDTIRecord targetObject = null;

				if (optionData.IsServer())
				{
					targetObject = SDTICache.GetServer(optionData.Id);
				}

				if (optionData.IsDatabase())
				{
					targetObject = SDTICache.GetDatabase(optionData.Id);
					parentObject = SDTICache.GetServer(optionData.ServerId);
				}
				else if (optionData.IsTable())
				{
					targetObject = SDTICache.GetTable(optionData.Id);
					parentObject = SDTICache.GetDatabase(optionData.DatabaseId);
				}
				else if (optionData.IsIndex())
				{
					targetObject = SDTICache.GetIndex(optionData.Id);
					parentObject = SDTICache.GetTable(optionData.TableId);
				}

				if (targetObject != null)
				{
					return EditObjectOptions(targetObject, parentObject);
				}

				return false;
			}
			catch (System.Exception e)
			{
				var logX = Logger.GetLogger("SelneNia.UI.ServerNavigator");
				logX.Error("Error editing SDTI object", e);
				return false;
			}
		}

		/// <summary>
		/// Shows the options dialog modally. Reset removes the object's configuration, save copies
		/// the new options into it, and the method returns true only when one of the two happened.
		/// The dialog is disposed afterwards in every case.
		/// </summary>
		private static bool EditObjectOptions(SDTIRecord optionData, SDTIRecord parentOptionData)
		{
			bool result = false;
			var defOptions = new Screens.ModalDlgs.Options.Dialogs.Options_Index(optionData);
			defOptions.ShowDialog();

			if (defOptions.actionResetOptions)
			{
				result = true;
				RemoveObjectConfiguration(optionData, parentOptionData, defOptions.actionOverride);
			}
			else if (defOptions.actionSaveOptions)
			{
				result = true;
				UpdateObjectConfiguration(optionData, defOptions.newOptionData, defOptions.actionOverride);
			}

			if (!defOptions.IsDisposed)
				defOptions.Dispose();

			return result;
		}

		/// <summary>
		/// Only servers are written to the repository through CentralDal. Every kind then has the
		/// new settings copied into its cached record. The form named "Shell" must be open, because
		/// its cursor is set.
		/// </summary>
		private static void UpdateObjectConfiguration(SDTIRecord optionData, SDTIRecord newOptionData, bool bOverride)
		{
			Application.OpenForms["Shell"].Cursor = Cursors.WaitCursor;

			if (optionData.IsServer())
			{
				CentralDal.UpdateServerConfiguration(newOptionData, CoreGlobals.RepositoryConnectionString);
			}

			optionData.CopyConfiguration(newOptionData);

			Application.OpenForms["Shell"].Cursor = Cursors.Default;
		}

        /// <summary>
        /// A server is reset by writing a fresh Server with the same Id and IsAutomated false, and
        /// the method returns there. Other kinds are resolved to their cached record and parent. If
        /// either is missing, nothing happens. Exceptions are only logged.
        /// </summary>
        public static void RemoveObjectConfiguration(SDTIRecord optionData, bool bOverride)
		{
			try
			{
				SDTIRecord parentObject = null;
				SDTIRecord targetObject = null;

				if (optionData.IsServer())
				{
					targetObject = SDTICache.GetServer(optionData.Id);
				    var server   = new Server {IsAutomated = false, Id = targetObject.Id};
				    UpdateObjectConfiguration(targetObject, server, false);
                    return;
				}
				
				if (optionData.IsDatabase())
				{
					targetObject = SDTICache.GetDatabase(optionData.Id);
					parentObject = SDTICache.GetServer(optionData.ServerId);
				}
				else if (optionData.IsTable())
				{
					targetObject = SDTICache.GetTable(optionData.Id);
					parentObject = SDTICache.GetDatabase(optionData.DatabaseId);
				}
				else if (optionData.IsIndex())
				{
					targetObject = SDTICache.GetIndex(optionData.Id);
					parentObject = SDTICache.GetTable(optionData.TableId);
				}

				if (targetObject != null && parentObject != null)
				{
					RemoveObjectConfiguration(targetObject, parentObject, bOverride);
				}
				else
				{
					return;
				}
			}
			catch (System.Exception e)
			{
				var logX = Logger.GetLogger("SelneNia.UI.ServerNavigator");
				logX.Error("Error removing SDTI object", e);
			}
		}

		private static void RemoveObjectConfiguration(SDTIRecord optionData, SDTIRecord parentOptionData, bool bOverride)
		{
			Application.OpenForms["Shell"].Cursor = Cursors.WaitCursor;

			Application.OpenForms["Shell"].Cursor = Cursors.Default;
		}

		/// <summary>
		/// The default button is No, so pressing Enter cancels. The method returns true only for
		/// Yes.
		/// </summary>
		private static bool ConfirmDelete(SDTIRecord sdtiRecord)
		{
			var targetObjects = sdtiRecord.ScopedName;

			var response = MessageBox.Show("Are you sure you want to stop managing " + targetObjects + " with SQL defrag manager?" + "\r\n\r\n" + "All historical information associated with this SQL Server instance will be deleted from the SQL defrag manager Repository.", "Remove " + sdtiRecord.GetTypeString(false), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);

			if (response == DialogResult.No)
				return false;

			return true;
		}

		/// <summary>
		/// Deletes the focused object in the background while a modal progress window blocks input.
		/// It then removes the node, re-evaluates the surviving server node, and restores a
		/// sensible focus. For a database the server is the parent node, for a table the
		/// grandparent, for an index the great-grandparent. A deleted server leaves no node to
		/// update.
		/// </summary>
		private void DelObject(object sender, EventArgs e)
		{
			ClosePopup();

			TreeListNode currentNode = sdtiTreeListNew.FocusedNode;
			TreeListNode parentNode = currentNode.ParentNode;
			LinkedSDTIRecord sdtiRecord = sdtiTreeListNew.FocusedSdtiNode.SDTIObject;

			if (ConfirmDelete(sdtiRecord))
			{
				// The worker starts before ShowDialog, and its completion handler closes the
				// window from the dialog's message loop, so ShowDialog returns only after the
				// delete finishes.
				workerDelThread.RunWorkerAsync(sdtiRecord);

				progressWindow = new ServerProgress();
				progressWindow.DeleteText(sdtiRecord.GetTypeString(false), sdtiRecord.Name);
				var delResult = progressWindow.ShowDialog(this);
				progressWindow.Dispose();

				if (delResult == DialogResult.Abort)
				{
					return;
				}

				TreeListNode sendthisnode = null;

				try
				{
					switch (sdtiRecord.ObjectType)
					{
						case Sql.Level.Database:
							sendthisnode = currentNode.ParentNode;
							break;
						case Sql.Level.Table:
							sendthisnode = currentNode.ParentNode.ParentNode;
							break;
						case Sql.Level.Index:
							sendthisnode = currentNode.ParentNode.ParentNode.ParentNode;
							break;
					}
				}
				catch (Exception _e)
				{
					logX.Error("Error removing SDTI object", _e);
				}

				// Moves focus to the root first, so the node being deleted is not focused when it
				// is removed.
				sdtiTreeListNew.FocusedNode = sdtiTreeListNew.Nodes[0];
				sdtiTreeListNew.BeginUpdate();
				sdtiTreeListNew.DeleteNode(currentNode);
				sdtiTreeListNew.EndUpdate();

				try
				{
					if (sendthisnode != null)
					{
						UpdateNodeState((SdtiTreeNodeNew)sendthisnode, true);
					}

					Core.Evt.RefreshSDTICounts_Notify();
				}
				catch (Exception _e)
				{
					logX.Error("Error updating node states.  Reloading the tree.", _e);

					// A failure while updating node state rebuilds the whole tree instead.
					Evt_ReloadTree();
				}

				// select the lastFocusedNode if it wasn't the deleted node
				if (lastFocusedNode != null && lastFocusedNode != currentNode)
				{
					sdtiTreeListNew.FocusedNode = lastFocusedNode;
					lastFocusedNode = null;
				}
				else if (parentNode != null && parentNode.Visible)
				{
					lastFocusedNode = null;
					sdtiTreeListNew.FocusedNode = parentNode;
				}

				if (sdtiTreeListNew.FocusedSdtiNode != null)
				{
					_parent.Investigate(sdtiTreeListNew.FocusedSdtiNode.SDTIObject);
				}

				// Deleted objects may appear in scheduled work, so the schedule is reloaded.
				Core.Remoting.ReloadScheduleAsync();
				SetAwareContextMenu();
			}
		}

		/// <summary>
		/// Tells the progress window whether the work succeeded or failed; both outcomes end its
		/// modal wait.
		/// </summary>
		private void CloseDialog(bool isFailure)
		{
			if (progressWindow != null)
			{
				if (!isFailure)
				{
					progressWindow.Complete();
				}
				else
				{
					progressWindow.Abort();
				}
			}
		}

		/// <summary>
		/// Runs on a worker thread. The outcome always travels through e.Result, either true or the
		/// caught exception, so the completion handler reads Result rather than e.Error.
		/// </summary>
		private static void WorkerAutoDiscoverThread_DoWork(object sender, DoWorkEventArgs e)
		{
			LinkedSDTIRecord sdtiRecord = (LinkedSDTIRecord)e.Argument;

			try
			{
				Core.Remoting.AutoDiscoverServer(sdtiRecord.Id);

				e.Result = true;
			}
			catch (System.Exception ex)
			{
				ExceptionLogger.Log("WorkerAutoDiscoverThread_DoWork Exception: ", ex);
				e.Result = ex;
			}
		}

		/// <summary>
		/// Shows failures from rediscovery in a message box and logs them. The finally block always
		/// closes the progress window, marking it aborted only when DoWork returned an exception.
		/// AutoDiscoverServer skips the reload when ShowDialog returns Abort.
		/// </summary>
		private void WorkerAutoDiscoverThread_DoneWork(object sender, RunWorkerCompletedEventArgs e)
		{
			bool isFailure = false;

			try
			{
				if (e.Result == null)
				{
					Hide();

					if (progressWindow != null)
					{
						progressWindow.Hide();
					}
				}
				else if (e.Result is Exception)
				{
					var exceptionError = (Exception)e.Result;

					var statusText = string.Format("AutoDiscover failed for the following reason:\n\n{0}", exceptionError.Message);
					MessageBox.Show(this, statusText, "AutoDiscover Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
					logX.Error(string.Format("SelneNia.UI.Controls.ServerNavigatorNew.WorkerAutoDiscoverThread_DoneWork: {0}\n{1}\n{2}", statusText, exceptionError.StackTrace, exceptionError.Source));
					isFailure = true;
				}
			}
			catch (System.Exception ex)
			{
				var statusText = string.Format("Error during AutoDiscover:\n\n{0}", ex.Message);
				MessageBox.Show(this, statusText, "AutoDiscover Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				logX.Error(string.Format("SelneNia.UI.Controls.ServerNavigatorNew.WorkerAutoDiscoverThread_DoneWork: {0}\n{1}\n{2}", statusText, ex.StackTrace, ex.Source));
			}
			finally
			{
				CloseDialog(isFailure);
			}
		}

		/// <summary>
		/// Removes the policy links for the object first, then the registered object at its level.
		/// The casts require the record to be the matching subclass. Exceptions are logged and
		/// passed back through e.Result, so the completion handler can report the failure.
		/// </summary>
		private void WorkerDelThread_DoWork(object sender, DoWorkEventArgs e)
		{
			LinkedSDTIRecord sdtiRecord = (LinkedSDTIRecord)e.Argument;

			try
			{
				switch (sdtiRecord.ObjectType)
				{
					case Sql.Level.Server:
						PolicyToSDTIDal.DeletePolicyToSDTIByServerID(sdtiRecord.ServerId, CoreGlobals.RepositoryConnectionString);
						SDTICache.DeleteRegisteredServer((Server)sdtiRecord);
						break;
					case Sql.Level.Database:
						PolicyToSDTIDal.DeletePolicyToSDTIByDatabaseID(sdtiRecord.DatabaseId, CoreGlobals.RepositoryConnectionString);
						SDTICache.DeleteRegisteredDatabase((Database)sdtiRecord);
						break;
					case Sql.Level.Table:
						PolicyToSDTIDal.DeletePolicyToSDTIByTableID(sdtiRecord.TableId, CoreGlobals.RepositoryConnectionString);
						SDTICache.DeleteRegisteredTable((Table)sdtiRecord);
						break;
					case Sql.Level.Index:
						PolicyToSDTIDal.DeletePolicyToSDTIByIndexID(sdtiRecord.IndexId, CoreGlobals.RepositoryConnectionString);
						SDTICache.DeleteRegisteredIndex((Index)sdtiRecord);
						break;
				}
			}
			catch (System.Exception ex)
			{
				logX.Error("Error removing SDTI object", ex);
				e.Result = ex;
			}
		}

		/// <summary>
		/// Rolls up everything again, because deleting one object changes every ancestor's level.
		/// </summary>
		private void WorkerDelThread_DoneWork(object sender, RunWorkerCompletedEventArgs e)
		{
            RollupManager.Instance.RequestRollup();
            CloseDialog(e.Result is Exception);
		}

		/// <summary>
		/// Rediscovers the focused server's objects in the background behind a modal progress
		/// window. Unless the window returns Abort, the cache is flushed, levels are rolled up, the
		/// explorer and counts are refreshed, and the tree is rebuilt.
		/// </summary>
		private void AutoDiscoverServer(object sender, EventArgs e)
		{
			ClosePopup();

			LinkedSDTIRecord sdtiRecord = sdtiTreeListNew.FocusedSdtiNode.SDTIObject;

			workerAutoDiscoverThread.RunWorkerAsync(sdtiRecord);

			progressWindow = new ServerProgress();
			progressWindow.AutoDiscoverText(sdtiRecord.Name);

			var ret = progressWindow.ShowDialog(this); // modal waiting
			progressWindow.Dispose();

			if (ret != DialogResult.Abort)
			{
				SDTICache.Flush();
                RollupManager.Instance.RequestRollup();
				if (sdtiTreeListNew.FocusedSdtiNode != null)
				{
					_parent.Investigate(sdtiTreeListNew.FocusedSdtiNode.SDTIObject);
				}

				Core.Evt.RefreshSDTICounts_Notify();
				RefreshView();
			}
		}

		/// <summary>
		/// Joins the inner exception's message to the outer one, so a wrapped error still shows its
		/// cause.
		/// </summary>
		private static void ShowAddProblems(Exception ex, string parentName, string itemType)
		{
			var exceptionMessage = ex.Message;

			if (ex.InnerException != null && ex.InnerException.Message != null)
			{
				exceptionMessage = string.Format("{0} {1}", exceptionMessage, ex.InnerException.Message);
			}

			MessageBox.Show(string.Format("An error occurred reading the children of {0}. You will not be able to add managed objects until the problem is resolved.\n\nError: {1}", parentName, exceptionMessage), string.Format("Add {0}", itemType), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Broadcasts the request; RequestNewServer_Received here opens the registration wizard
		/// when it receives it.
		/// </summary>
		private static void AddServer(object sender, EventArgs e)
		{
			Core.Evt.WizRegServerRequest_Notify(sender);
		}

		/// <summary>
		/// Lists objects that exist on the server but are not registered: children read live
		/// through SqlEnumerators are compared by SqlId with the registered children in the cache.
		/// Example: live databases with SqlIds 5, 6 and 7 against registered 5 and 7 return only
		/// database 6. Other parent levels return an empty list.
		/// </summary>
		private static List<LinkedSDTIRecord> GetUnregisteredChildObjects(LinkedSDTIRecord sdtiParent)
		{
			var unregisteredChildren = new List<LinkedSDTIRecord>();
			bool match;

			switch (sdtiParent.ObjectType)
			{
				case Sql.Level.Server:

					List<Database> databaseCache = SqlEnumerators.GetDatabases((Server)sdtiParent);
					List<Database> databases = SDTICache.GetDatabases(sdtiParent.Id);

					foreach (Database cacheDb in databaseCache)
					{
						match = false;
						foreach (Database db in databases)
						{
							if (db.SqlId == cacheDb.SqlId)
							{
								match = true; break;
							}
						}

						if (!match)
						{
							unregisteredChildren.Add(cacheDb);
						}
					}

					break;

				case Sql.Level.Database:

					List<Table> tableCache = SqlEnumerators.GetTables((Database)sdtiParent);
					List<Table> tables = SDTICache.GetTables(sdtiParent.Id);

					foreach (Table cacheTable in tableCache)
					{
						match = false;
						foreach (Table table in tables)
						{
							if (table.SqlId == cacheTable.SqlId)
							{
								match = true; break;
							}
						}

						if (!match)
						{
							unregisteredChildren.Add(cacheTable);
						}
					}

					break;

				case Sql.Level.Table:

					List<Index> indexCache = SqlEnumerators.GetIndexes((Table)sdtiParent);
					List<Index> indexes = SDTICache.GetIndexes(sdtiParent.Id);

					foreach (Index cacheIndex in indexCache)
					{
						match = false;
						foreach (Index index in indexes)
						{
							if (index.SqlId == cacheIndex.SqlId)
							{
								match = true; break;
							}
						}

						if (!match)
						{
							unregisteredChildren.Add(cacheIndex);
						}
					}

					break;
			}

			return unregisteredChildren;
		}

		/// <summary>
		/// Only a successful registration reloads the tree and refreshes the explorer.
		/// </summary>
		public void RequestNewServer_Received(object sender)
		{
			using (var dlg = new WizardRegisterServer())
			{
				DialogResult results = dlg.ShowDialog(Application.OpenForms["Shell"]);

				if (results == DialogResult.OK)
				{
					Evt_ReloadTree();
					if (sdtiTreeListNew.FocusedSdtiNode != null)
					{
						_parent.Investigate(sdtiTreeListNew.FocusedSdtiNode.SDTIObject);
					}
				}
			}
		}

		/// <summary>
		/// Opens the analyze wizard only when servers are registered; otherwise the user is offered
		/// registration.
		/// </summary>
		public void AnalyzeWizRequest_Received(object sender)
		{
			if (!AreServersRegistered(sender, "Nothing to Analyze"))
				return;

			var wizardAnalyzeNow = new WizardAnalyzeNow();
			wizardAnalyzeNow.ShowDialog(Application.OpenForms["Shell"]);

			if (!wizardAnalyzeNow.IsDisposed)
				wizardAnalyzeNow.Dispose();
		}

		/// <summary>
		/// Same guard as AnalyzeWizRequest_Received, for the defragment wizard.
		/// </summary>
		public void DefragWizRequest_Received(object sender)
		{
			if (!AreServersRegistered(sender, "Nothing to Defragment"))
				return;

			var wizardDefragNow = new WizardDefragNow();
			wizardDefragNow.ShowDialog(Application.OpenForms["Shell"]);

			if (!wizardDefragNow.IsDisposed)
				wizardDefragNow.Dispose();
		}

		/// <summary>
		/// Returns true as soon as one server is registered. Otherwise the user may start
		/// registration, and the result is false either way, so the caller stops.
		/// </summary>
		private static bool AreServersRegistered(object sender, string messageCaption)
		{
			if (SDTICache.GetServerCount() > 0)
				return true; // normal operation;

			if (MessageBox.Show("There are no SQL Server instances registered." + "\n\n" + "Would you like to register a SQL Server instance now?", messageCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				Core.Evt.WizRegServerRequest_Notify(sender);
			}

			return false;
		}

		/// <summary>
		/// Depth-first search over loaded nodes, matching records by Id only. The starting node
		/// itself is never compared, and a null start means the root. Without recurse, only direct
		/// children are checked. Nodes under branches that have never been expanded do not exist
		/// yet and cannot be found.
		/// </summary>
		private SdtiTreeNodeNew FindNode(SdtiTreeNodeNew parentNode, LinkedSDTIRecord record, bool recurse)
		{
			if (record == null)
			{
				return null;
			}

			if (parentNode == null)
			{
				parentNode = (SdtiTreeNodeNew)(sdtiTreeListNew.Nodes[0]);
			}

			foreach (SdtiTreeNodeNew node in parentNode.Nodes)
			{
				if (node.SDTIObject != null && node.SDTIObject.Id == record.Id)
				{
					return node;
				}
				
				if (recurse)
				{
					SdtiTreeNodeNew recurseResult = FindNode(node, record, true);
					if (recurseResult != null)
					{
						return recurseResult;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Columns 1 and 3 hold the fragmentation sort weight and the plain scoped name, as filled
		/// by AppendNodeToTree. Colour orders sort by weight first, then by name ascending. Name
		/// orders sort by name only and explicitly clear the weight sort. ClearSorting runs first,
		/// so sort settings from the previous order do not remain.
		/// </summary>
		public void UpdateTreeSortSettings()
		{
			var ordering = (SortOrdering) Cfg.GetE(typeof (SortOrdering), Cfg.Key.ViewDefaultSortOrder);

			sdtiTreeListNew.BeginSort();

			switch(ordering)
			{
				case SortOrdering.GreenToRed:
					sdtiTreeListNew.ClearSorting();
					sdtiTreeListNew.Columns[1].SortOrder = SortOrder.Descending;
					sdtiTreeListNew.Columns[3].SortOrder = SortOrder.Ascending;
					break;
				case SortOrdering.RedToGreen:
					sdtiTreeListNew.ClearSorting();
					sdtiTreeListNew.Columns[1].SortOrder = SortOrder.Ascending;
					sdtiTreeListNew.Columns[3].SortOrder = SortOrder.Ascending;
					break;
				case SortOrdering.AtoZ:
					sdtiTreeListNew.ClearSorting();
					sdtiTreeListNew.Columns[3].SortOrder = SortOrder.Ascending;
					sdtiTreeListNew.Columns[1].SortOrder = SortOrder.None;
					break;
				case SortOrdering.ZtoA:
					sdtiTreeListNew.ClearSorting();
					sdtiTreeListNew.Columns[3].SortOrder = SortOrder.Descending;
					sdtiTreeListNew.Columns[1].SortOrder = SortOrder.None;
					break;
			}

			sdtiTreeListNew.EndSort();
		}

		/// <summary>
		/// Builds the root and every server and database node, but expands only the path to
		/// focusedItem. Tables are built only for that database and indexes only for that table,
		/// and partitions are never built here. HasLoadedChildrenNodes marks which nodes
		/// LoadChildNodes must not fill a second time. The method does nothing while no
		/// configuration is loaded.
		/// </summary>
		private void FillPartialTreeFromRepository(LinkedSDTIRecord focusedItem)
		{
		    if (CoreGlobals.Configuration == null)
				return;

			_buildingTree = true;

			try
			{
				sdtiTreeListNew.BeginUpdate();
				sdtiTreeListNew.BeginSort();
				sdtiTreeListNew.ClearNodes();

				// Root node
				var rootNode = sdtiTreeListNew.AppendNode(new object[] {"SQL defrag manager"}, 0, 0, 0, -1);
				var sdtiRootNode = (SdtiTreeNodeNew) rootNode;
				// The root holds no record and all servers are added now, so it never needs
				// loading on demand.
				sdtiRootNode.HasLoadedChildrenNodes = true;

				foreach (Server s in SDTICache.GetServers())
				{
					// Server Node (server) 
					SdtiTreeNodeNew sdtiServerNode = AppendNodeToTree(s, sdtiRootNode);
					sdtiServerNode.HasLoadedChildrenNodes = true;
					// Becomes true once any database is appended; it is assigned to the server
					// node after the loop.
					var HasChildren = false;

					if (focusedItem != null && focusedItem.ServerId == s.Id)
					{
						sdtiServerNode.Expanded = true;
						if (focusedItem.IsServer())
						{
							sdtiTreeListNew.FocusedNode = sdtiServerNode;
						}
					}

					foreach (Database d in SDTICache.GetDatabases(s.Id))
					{
						// Database Node (database) 
                        var sdtiDatabaseNode = AppendNodeToTree(d, sdtiServerNode);
					    // Child counts show the expand button without building the children;
					    // BeforeExpand builds them later.
					    sdtiDatabaseNode.HasChildren = SDTICache.GetTableCountForDatabase(d.Id) > 0;

					    HasChildren = true;

					    if (focusedItem != null && focusedItem.ServerId == s.Id && focusedItem.DatabaseId == d.Id)
					    {
					        if (focusedItem.IsDatabase())
					        {
					            sdtiTreeListNew.FocusedNode = sdtiDatabaseNode;
					        }
					        else
					        {
					            sdtiDatabaseNode.Expanded = true;
					            sdtiDatabaseNode.HasLoadedChildrenNodes = true;

					            foreach (Table t in SDTICache.GetTables(d.Id))
					            {
					                // Table Node (tables) 
                                    var sdtiTableNode = AppendNodeToTree(t, sdtiDatabaseNode);
					                sdtiTableNode.HasChildren = SDTICache.GetIndexCountForTable(t.Id) > 0;

					                if (focusedItem.TableId == t.Id)
					                {
					                    if (focusedItem.IsTable())
					                    {
					                        sdtiTreeListNew.FocusedNode = sdtiTableNode;
					                    }
					                    else
					                    {
					                        sdtiTableNode.Expanded = true;
					                        sdtiTableNode.HasLoadedChildrenNodes = true;

					                        // Index Nodes (indexes) 
					                        foreach (Index i in SDTICache.GetIndexes(t.Id))
					                        {
                                                var sdtiIndexNode = AppendNodeToTree(i, sdtiTableNode);
					                            // An index with no partitions is marked as loaded,
					                            // so expanding it does nothing.
					                            sdtiIndexNode.HasChildren = SDTICache.GetPartitionCountForIndex(i.IndexId) > 0;
					                            sdtiIndexNode.HasLoadedChildrenNodes = !sdtiIndexNode.HasChildren;

					                            // Partitions are not built here, so when a partition
					                            // was focused, the index node whose Id matches its
					                            // IndexId receives focus instead.
					                            if (focusedItem.IndexId == i.Id)
					                            {
					                                sdtiTreeListNew.FocusedNode = sdtiIndexNode;
					                            }
					                        }
					                    }
					                }
					            }
					        }
					    }
					}

					sdtiServerNode.HasChildren = HasChildren;
				}

				rootNode.Expanded = true;
				// Sorting is already suspended by this method, so the update does not suspend it
				// again.
				UpdateNodeState(sdtiTreeListNew.Nodes, false);

				sdtiTreeListNew.EndSort();
				sdtiTreeListNew.EndUpdate();
			}
			finally
			{
				// Cleared even if the build throws; otherwise the tree handlers would stay
				// disabled.
				_buildingTree = false;
			}
		}

		/// <summary>
		/// The four column values are the prefixed display name, the fragmentation sort weight, the
		/// Id and the plain scoped name. UpdateNodeState later rewrites only the first two.
		/// Example: a clustered, automated index named "dbo.T.IX" shows as "[C,A] dbo.T.IX".
		/// </summary>
		private SdtiTreeNodeNew AppendNodeToTree(LinkedSDTIRecord sdtiRecord, SdtiTreeNodeNew parentNode)
		{
			string scopedName = string.Format("{0}{1}", GetPrefixAutomatedNew(sdtiRecord), sdtiRecord.ScopedName);
			var rollup = RollupManager.Instance.GetRollupData(sdtiRecord.Id);

			SdtiTreeNodeNew newNode = (SdtiTreeNodeNew)sdtiTreeListNew.AppendNode(new object[] {scopedName, FragLevelComparer.FragLevelSortWeight(rollup.FragLevel), sdtiRecord.Id, sdtiRecord.ScopedName}, parentNode);
		    newNode.SDTIObject = sdtiRecord;
			newNode.ImageIndex = newNode.SelectImageIndex = GetNodeImageIndex(newNode);
			return newNode;
		}

		/// <summary>
		/// Adds the fragmentation level to a base value: the object type for most nodes, 16 for
		/// partitions. For example, a partition whose FragLevel converts to 2 uses image 18.
		/// </summary>
		private static int GetNodeImageIndex(SdtiTreeNodeNew sdtiNode)
		{
			var node = sdtiNode.SDTIObject;
			var rollup = RollupManager.Instance.GetRollupData(node.Id);

			if (node == null)
			{
				return 100;
			}
			if (node.IsPartition())
			{
				return 16 + (int) rollup.FragLevel;
			}
			return (int)node.ObjectType + (int)rollup.FragLevel;
		}

		/// <summary>
		/// Builds a bracketed flag list with a trailing space, "C" for clustered indexes and "A"
		/// for automated objects. A clustered, automated index gives "[C,A] ", an automated table
		/// gives "[A] ", and an object with neither flag gives an empty string.
		/// </summary>
		private string GetPrefixAutomatedNew(SDTIRecord sdtiChild)
		{
			string prefixAggregate = "";

			if (sdtiChild.IsIndex())
			{
				if(sdtiChild.IsClustered)
				{
					if (prefixAggregate != "")
					{
						prefixAggregate += ",";
					}

					prefixAggregate += prefixClustered;
				}
			}

			if (sdtiChild.IsAutomated)
			{
				if (prefixAggregate != "")
				{
					prefixAggregate += ",";
				}

				prefixAggregate += prefixAutomated;
			}

			if (prefixAggregate != "")
			{
				prefixAggregate = "[" + prefixAggregate + "] ";
			}

			return prefixAggregate;
		}

		#region Tree Events

		/// <summary>
		/// Builds the children on demand, then focuses the node being expanded so the menu and
		/// explorer follow it. Expansions made by the build are ignored.
		/// </summary>
		private void browserTree_BeforeExpand(object sender, BeforeExpandEventArgs e)
		{
			if (_buildingTree)
			{
				return;
			}

			LoadChildNodes((SdtiTreeNodeNew)e.Node);
			sdtiTreeListNew.FocusedNode = (TreeListNode)e.Node;
		}

		/// <summary>
		/// Appends the next level for the node's type. Partitions are added as leaves that are
		/// already loaded. The node is marked loaded before UpdateNodeState applies the current
		/// filters to the new children. Nodes that are null, already loaded or the root return at
		/// once.
		/// </summary>
		private void LoadChildNodes(SdtiTreeNodeNew node)
		{
			using (new WaitCursorScope())
			{
				if (node == null || node.HasLoadedChildrenNodes || node.SDTIObject == null)
				{
					return;
				}

				// add child nodes
				sdtiTreeListNew.BeginUpdate();
				sdtiTreeListNew.BeginSort();

				switch (node.SDTIObject.ObjectType)
				{
					case Sql.Level.Server: // server
						foreach (Database d in SDTICache.GetDatabases(node.SDTIObject.Id))
						{
							var sdtiNewDbNode = AppendNodeToTree(d, node);
							sdtiNewDbNode.HasChildren = SDTICache.GetTableCountForDatabase(d.Id) > 0;
						}
						break;
					case Sql.Level.Database: // database
						foreach (Table t in SDTICache.GetTables(node.SDTIObject.Id))
						{
						    var sdtiNewTableNode = AppendNodeToTree(t, node);
							sdtiNewTableNode.HasChildren = SDTICache.GetIndexCountForTable(t.Id) > 0;
						}
						break;
					case Sql.Level.Table: // table
						foreach (Index i in SDTICache.GetIndexes(node.SDTIObject.Id))
						{
						    var sdtiNewIndexNode = AppendNodeToTree(i, node);
							sdtiNewIndexNode.HasLoadedChildrenNodes = false;
							sdtiNewIndexNode.HasChildren = SDTICache.GetPartitionCountForIndex(i.Id) > 0;
						}
						break;
					case Sql.Level.Index: // index
						foreach (Partition p in SDTICache.GetPartitions(node.SDTIObject.Id))
						{
						    var sdtiNewPartitionNode = AppendNodeToTree(p, node);
							sdtiNewPartitionNode.HasLoadedChildrenNodes = true;
							sdtiNewPartitionNode.HasChildren = false;
						}
						break;
				}

				node.HasLoadedChildrenNodes = true;
				UpdateNodeState(node, false);

				sdtiTreeListNew.EndSort();
				sdtiTreeListNew.EndUpdate();
			}
		}

		/// <summary>
		/// The menu is always rebuilt for the new node. The explorer is updated only when no
		/// right-click is in progress, because a right-click moves focus only to pick the menu.
		/// Leaf nodes clear the explorer panels first, and an expanded node with no children shows
		/// a note explaining why the list is empty.
		/// </summary>
		private void browserTree_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
		{
			if (_isFocusing || _buildingTree)
				return;

			SdtiTreeNodeNew currentNode = (SdtiTreeNodeNew)sdtiTreeListNew.FocusedNode;

			if (currentNode == null)
				return;

			_isFocusing = true;

			SetAwareContextMenu();

			if (lastFocusedNode == null)
			{
				// if leaf node, clean out the panels
				if (!currentNode.HasChildren)
				{
					_parent.Clean();
				}

				_parent.Investigate(currentNode.SDTIObject);

				string diagnosticString = "";

				// there are no children or no children with priority that are managed
				if (!currentNode.IsRootNode)
				{
					if (currentNode.IsServerNode())
					{
						// Only a node whose children were loaded can honestly report that none
						// exist.
						if (currentNode.HasLoadedChildrenNodes && !currentNode.HasChildren)
						{
							diagnosticString = "No databases available for this server.";
						}
					}

					else if (currentNode.IsDatabaseNode())
					{
						if (currentNode.HasLoadedChildrenNodes && !currentNode.HasChildren)
						{
							diagnosticString = "No tables available for this database.";
						}
					}

					else if (currentNode.IsTableNode())
					{
						if (currentNode.HasLoadedChildrenNodes && !currentNode.HasChildren)
						{
							diagnosticString = "No indexes available for this table.";
						}
					}
				}

				if (diagnosticString != "")
				{
					_parent.labelNoChildren.Visible = true;
					_parent.labelNoChildren.Text = diagnosticString;
				}
				else
				{
					_parent.labelNoChildren.Visible = false;
				}
			}

			_isFocusing = false;
		}

		/// <summary>
		/// A right-click with no modifier keys over a node saves the original focus once, then
		/// focuses the node under the cursor so SetAwareContextMenu builds its menu. Any other
		/// click restores the saved focus.
		/// </summary>
		private void browserTree_MouseDown(object sender, MouseEventArgs e)
		{
			var tree = sender as TreeList;

			if (tree == null)
			{
				return;
			}

			if (e.Button == MouseButtons.Right && Control.ModifierKeys == Keys.None && tree.State == TreeListState.Regular)
			{
				// Works from the current cursor position converted to tree coordinates.
				Point p = tree.PointToClient(Control.MousePosition);
				TreeListHitInfo hit = tree.CalcHitInfo(p);

				if (hit.Node != null)
				{
					if (lastFocusedNode == null)
					{
						lastFocusedNode = tree.FocusedNode;
					}

					tree.FocusedNode = hit.Node;
				}
			}
			else
			{
				if (lastFocusedNode != null)
				{
					tree.FocusedNode = lastFocusedNode;
					lastFocusedNode = null;
				}
			}
		}

		/// <summary>
		/// Also wired to the tree's Leave event. Leaving the tree restores the pre-right-click
		/// focus and closes any open menu.
		/// </summary>
		private void browserTree_MouseLeave(object sender, EventArgs e)
		{
			var tree = sender as TreeList;

			if (tree == null)
			{
				return;
			}

			RestoreLastNode();
			ClosePopup();
		}

		/// <summary>
		/// Focuses the collapsing node, so its menu and explorer view match what the user clicked.
		/// Collapses made during a build are ignored.
		/// </summary>
		private void browserTree_BeforeCollapse(object sender, BeforeCollapseEventArgs e)
		{
			if (_buildingTree)
			{
				return;
			}

			sdtiTreeListNew.FocusedNode = (TreeListNode)e.Node;
		}

		#endregion

		/// <summary>
		/// The dialog is shown only when its constructor reported no errors for the focused index.
		/// </summary>
		private void AdjustFillFactor_Click(object sender, EventArgs e)
		{
			LinkedSDTIRecord selectedNodeRecord = sdtiTreeListNew.FocusedSdtiNode.SDTIObject;
			var adjustFillFactorDialog = new AdjustFillFactor(selectedNodeRecord);
			if (!(adjustFillFactorDialog.HasErrors))
				adjustFillFactorDialog.ShowDialog();
			adjustFillFactorDialog.Dispose();
		}

	    protected override void Dispose(bool disposing)
	    {
	        CoreGlobals.CentralJobManager.JobCompleted -= CentralJobManager_JobCompleted;
	        Core.Evt.ReloadTree -= Evt_ReloadTree;
	        Core.Evt.OptionStateChange_Broadcast -= Evt_OptionsChanged_Received;
	        if (disposing && (components != null))
	        {
	            components.Dispose();
	        }
	        base.Dispose(disposing);
	        GC.SuppressFinalize(this);
	    }

	    /// <summary>
	    /// Creates the child controls: a tree with four columns, of which only the first is shown;
	    /// a hidden search ribbon and search button; the clear-filters button and legend panel; and
	    /// the context bar holding the six menu roots, with ctxRoot attached first. The tree's
	    /// mouse, focus, expand and collapse events are wired to the handlers above.
	    /// </summary>
	    private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerNavigator));
            this.contextMenuBar1 = new DevComponents.DotNetBar.ContextMenuBar();
            this.ctxRoot = new DevComponents.DotNetBar.ButtonItem();
            this.ctxServer = new DevComponents.DotNetBar.ButtonItem();
            this.ctxDatabase = new DevComponents.DotNetBar.ButtonItem();
            this.ctxTable = new DevComponents.DotNetBar.ButtonItem();
            this.ctxIndex = new DevComponents.DotNetBar.ButtonItem();
            this.ctxPartition = new DevComponents.DotNetBar.ButtonItem();
            this.sdtiTreeListNew = new SdtiTreeListNew();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn3 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn4 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.tree = new DevExpress.Utils.ImageCollection(this.components);
            this.tips = new DevComponents.DotNetBar.SuperTooltip();
            this.buttonItem1 = new DevComponents.DotNetBar.ButtonItem();
            this.btnSearch = new DevComponents.DotNetBar.ButtonItem();
            this.search = new DevComponents.DotNetBar.ButtonItem();
            this.clearSearch = new DevComponents.DotNetBar.ButtonItem();
            this.noFilter = new DevComponents.DotNetBar.ButtonItem();
            this.key = new DevComponents.DotNetBar.PanelEx();
            this.bar1 = new DevComponents.DotNetBar.Bar();
            this.toolSearchBackground = new DevComponents.DotNetBar.RibbonBar();
            this.searchText = new SelneNia.UI.Controls.WatermarkSearch();

            ((System.ComponentModel.ISupportInitialize)(this.contextMenuBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sdtiTreeListNew)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bar1)).BeginInit();
            this.toolSearchBackground.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuBar1
            // 
            this.contextMenuBar1.AntiAlias = true;
            this.contextMenuBar1.CanCustomize = false;
            this.contextMenuBar1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.contextMenuBar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.ctxRoot,
            this.ctxServer,
            this.ctxDatabase,
            this.ctxTable,
            this.ctxIndex,
            this.ctxPartition});
            this.contextMenuBar1.Location = new System.Drawing.Point(3, 28);
            this.contextMenuBar1.Name = "contextMenuBar1";
            this.contextMenuBar1.Size = new System.Drawing.Size(87, 25);
            this.contextMenuBar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.contextMenuBar1.TabIndex = 2;
            this.contextMenuBar1.TabStop = false;
            // 
            // ctxRoot
            // 
            this.ctxRoot.CanCustomize = false;
            this.ctxRoot.ImagePaddingHorizontal = 8;
            this.ctxRoot.Name = "ctxRoot";
            this.ctxRoot.PopupAnimation = DevComponents.DotNetBar.ePopupAnimation.SystemDefault;
            // 
            // ctxServer
            // 
            this.ctxServer.AutoExpandOnClick = true;
            this.ctxServer.CanCustomize = false;
            this.ctxServer.ImagePaddingHorizontal = 8;
            this.ctxServer.Name = "ctxServer";
            this.ctxServer.PopupAnimation = DevComponents.DotNetBar.ePopupAnimation.SystemDefault;
            // 
            // ctxDatabase
            // 
            this.ctxDatabase.AutoExpandOnClick = true;
            this.ctxDatabase.CanCustomize = false;
            this.ctxDatabase.ImagePaddingHorizontal = 8;
            this.ctxDatabase.Name = "ctxDatabase";
            this.ctxDatabase.PopupAnimation = DevComponents.DotNetBar.ePopupAnimation.SystemDefault;
            // 
            // ctxTable
            // 
            this.ctxTable.AutoExpandOnClick = true;
            this.ctxTable.CanCustomize = false;
            this.ctxTable.ImagePaddingHorizontal = 8;
            this.ctxTable.Name = "ctxTable";
            this.ctxTable.PopupAnimation = DevComponents.DotNetBar.ePopupAnimation.SystemDefault;
            // 
            // ctxIndex
            // 
            this.ctxIndex.AutoExpandOnClick = true;
            this.ctxIndex.CanCustomize = false;
            this.ctxIndex.ImagePaddingHorizontal = 8;
            this.ctxIndex.Name = "ctxIndex";
            this.ctxIndex.PopupAnimation = DevComponents.DotNetBar.ePopupAnimation.SystemDefault;
            // 
            // ctxPartition
            // 
            this.ctxPartition.AutoExpandOnClick = true;
            this.ctxPartition.CanCustomize = false;
            this.ctxPartition.ImagePaddingHorizontal = 8;
            this.ctxPartition.Name = "ctxIndex";
            this.ctxPartition.PopupAnimation = DevComponents.DotNetBar.ePopupAnimation.SystemDefault;
            // 
            // sdtiTreeListNew
            // 
            this.sdtiTreeListNew.Appearance.FocusedCell.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.sdtiTreeListNew.Appearance.FocusedCell.BackColor2 = System.Drawing.Color.DarkGray;
            this.sdtiTreeListNew.Appearance.FocusedCell.BorderColor = System.Drawing.Color.Gray;
            this.sdtiTreeListNew.Appearance.FocusedCell.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.sdtiTreeListNew.Appearance.FocusedCell.Options.UseBackColor = true;
            this.sdtiTreeListNew.Appearance.FocusedCell.Options.UseBorderColor = true;
            this.sdtiTreeListNew.Appearance.FocusedCell.Options.UseFont = true;
            this.sdtiTreeListNew.Appearance.Row.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.sdtiTreeListNew.Appearance.Row.Options.UseFont = true;
            this.sdtiTreeListNew.CausesValidation = false;
            this.sdtiTreeListNew.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.treeListColumn2,
            this.treeListColumn3,
            this.treeListColumn4});
            this.contextMenuBar1.SetContextMenuEx(this.sdtiTreeListNew, this.ctxRoot);
            this.sdtiTreeListNew.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sdtiTreeListNew.KeyFieldName = "";
            this.sdtiTreeListNew.Location = new System.Drawing.Point(0, 22);
            this.sdtiTreeListNew.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
            this.sdtiTreeListNew.LookAndFeel.UseDefaultLookAndFeel = false;
            this.sdtiTreeListNew.Name = "sdtiTreeListNew";
            this.sdtiTreeListNew.OptionsBehavior.CloseEditorOnLostFocus = false;
            this.sdtiTreeListNew.OptionsBehavior.Editable = false;
            this.sdtiTreeListNew.OptionsBehavior.ExpandNodeOnDrag = false;
            this.sdtiTreeListNew.OptionsBehavior.ImmediateEditor = false;
            this.sdtiTreeListNew.OptionsSelection.UseIndicatorForSelection = true;
            this.sdtiTreeListNew.OptionsView.ShowColumns = false;
            this.sdtiTreeListNew.OptionsView.ShowHorzLines = false;
            this.sdtiTreeListNew.OptionsView.ShowIndicator = false;
            this.sdtiTreeListNew.OptionsView.ShowVertLines = false;
            this.sdtiTreeListNew.SelectImageList = this.tree;
            this.sdtiTreeListNew.Size = new System.Drawing.Size(266, 323);
            this.sdtiTreeListNew.TabIndex = 10;
            this.sdtiTreeListNew.TreeLevelWidth = 12;
            this.sdtiTreeListNew.MouseLeave += new System.EventHandler(this.browserTree_MouseLeave);
            this.sdtiTreeListNew.MouseDown += new System.Windows.Forms.MouseEventHandler(this.browserTree_MouseDown);
            this.sdtiTreeListNew.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.browserTree_FocusedNodeChanged);
            this.sdtiTreeListNew.BeforeCollapse += new DevExpress.XtraTreeList.BeforeCollapseEventHandler(this.browserTree_BeforeCollapse);
            this.sdtiTreeListNew.BeforeExpand += new DevExpress.XtraTreeList.BeforeExpandEventHandler(this.browserTree_BeforeExpand);
            this.sdtiTreeListNew.Leave += new System.EventHandler(this.browserTree_MouseLeave);
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.FieldName = "treeListColumn1";
            this.treeListColumn1.MinWidth = 27;
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.OptionsColumn.AllowEdit = false;
            this.treeListColumn1.OptionsColumn.AllowMove = false;
            this.treeListColumn1.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn1.OptionsColumn.AllowSize = false;
            this.treeListColumn1.OptionsColumn.ReadOnly = true;
            this.treeListColumn1.VisibleIndex = 0;
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.FieldName = "treeListColumn2";
            this.treeListColumn2.Name = "treeListColumn2";
            // 
            // treeListColumn3
            // 
            this.treeListColumn3.FieldName = "treeListColumn3";
            this.treeListColumn3.Name = "treeListColumn3";
            // 
            // treeListColumn4
            // 
            this.treeListColumn4.FieldName = "treeListColumn4";
            this.treeListColumn4.Name = "treeListColumn4";
            // 
            // tree
            // 
            this.tree.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("tree.ImageStream")));
            this.tree.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tips
            // 
            this.tips.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
            // 
            // buttonItem1
            // 
            this.buttonItem1.HoverImage = Gfx_ServerBrowse.Edt16Hot;
            this.buttonItem1.Image = Gfx_ServerBrowse.Edt16Not;
            this.buttonItem1.ImagePaddingHorizontal = 8;
            this.buttonItem1.Name = "buttonItem1";
            this.buttonItem1.PressedImage = Gfx_ServerBrowse.Edt16Hit;
            this.tips.SetSuperTooltip(this.buttonItem1, new DevComponents.DotNetBar.SuperTooltipInfo("", "Edit Registration", "Click to configure the SQL Server\'s registration, and to customize overrides f" +
                        "rom the default configuration.", Gfx_ServerBrowse.Edt48Not, null, DevComponents.DotNetBar.eTooltipColor.Gray));
            // 
            // btnSearch
            // 
            this.btnSearch.BeginGroup = true;
            this.btnSearch.CanCustomize = false;
            this.btnSearch.HoverImage = Gfx_ServerBrowse._24_SearchHot;
            this.btnSearch.Image = Gfx_ServerBrowse._24_SearchNot;
            this.btnSearch.ImageFixedSize = new System.Drawing.Size(16, 16);
            this.btnSearch.ImagePaddingHorizontal = 4;
            this.btnSearch.ImagePaddingVertical = 3;
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.PressedImage = Gfx_ServerBrowse._24_SearchHot;
            this.tips.SetSuperTooltip(this.btnSearch, new DevComponents.DotNetBar.SuperTooltipInfo("", "Search Registered Objects", "Search through the tree for objects you define.", Gfx_ServerBrowse._48_SearchHot, null, DevComponents.DotNetBar.eTooltipColor.Gray, false, true, new System.Drawing.Size(0, 0)));
            this.btnSearch.Visible = false;

            //
            // search
            //
            this.search.CanCustomize = false;
            this.search.Enabled = false;
            this.search.Image = Gfx_ServerBrowse.search;
            this.search.ImagePaddingHorizontal = 6;
            this.search.Name = "search";
            this.tips.SetSuperTooltip(this.search, new DevComponents.DotNetBar.SuperTooltipInfo("", "Search Now", "Click to search for the text you entered in the text box." + "  Click multiple times to cycle through matches.", Gfx_ServerBrowse.search48, null, DevComponents.DotNetBar.eTooltipColor.Gray, false, true, new System.Drawing.Size(0, 0)));
            // 
            // clearSearch
            // 
            this.clearSearch.CanCustomize = false;
            this.clearSearch.Image = Gfx_ServerBrowse.searchclear;
            this.clearSearch.ImagePaddingHorizontal = 6;
            this.clearSearch.Name = "clearSearch";
            this.tips.SetSuperTooltip(this.clearSearch, new DevComponents.DotNetBar.SuperTooltipInfo("", "Reset Search", "Clears the results of any previous search.  Use to view" + 
                " all, or perform another search.", Gfx_ServerBrowse.searchclear48, null, DevComponents.DotNetBar.eTooltipColor.Gray, false, true, new System.Drawing.Size(0, 0)));
            this.clearSearch.Text = "buttonItem1";
            // 
            // noFilter
            // 
            this.noFilter.CanCustomize = false;
            this.noFilter.Image = ((System.Drawing.Image)(resources.GetObject("noFilter.Image")));
            this.noFilter.ImagePaddingHorizontal = 2;
            this.noFilter.ImagePaddingVertical = 3;
            this.noFilter.ItemAlignment = DevComponents.DotNetBar.eItemAlignment.Far;
            this.noFilter.Name = "noFilter";
            this.tips.SetSuperTooltip(this.noFilter, new DevComponents.DotNetBar.SuperTooltipInfo("", "Clear Filters", "When the no symbol is red, you have filtered items from the tree and explorer.  Click to remove the filters.", null, null, DevComponents.DotNetBar.eTooltipColor.Gray, false, true, new System.Drawing.Size(0, 0)));
            this.noFilter.Text = "buttonItem2";
            this.noFilter.Click += new System.EventHandler(this.noFilter_Click);
            // 
            // key
            // 
            this.key.CanvasColor = System.Drawing.SystemColors.Control;
            this.key.CausesValidation = false;
            this.key.ColorScheme.ItemDesignTimeBorder = System.Drawing.Color.Black;
            this.key.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.key.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.key.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.key.Location = new System.Drawing.Point(0, 397);
            this.key.MarkupUsesStyleAlignment = true;
            this.key.Name = "key";
            this.key.Padding = new System.Windows.Forms.Padding(1);
            this.key.Size = new System.Drawing.Size(266, 25);
            this.key.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.key.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.key.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.key.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.key.Style.CornerDiameter = 2;
            this.key.Style.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.key.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.key.Style.GradientAngle = 90;
            this.key.Style.LineAlignment = System.Drawing.StringAlignment.Near;
            this.tips.SetSuperTooltip(this.key, new DevComponents.DotNetBar.SuperTooltipInfo("", "Tree Key", "The tree shows different icons to the left of the object name depending on the condition of the object.\r\n\r\nIcon Key\r\n------------\r\n\"C\" - Clustered index\r\n", null, null, DevComponents.DotNetBar.eTooltipColor.Gray, false, true, new System.Drawing.Size(0, 0)));
            this.key.TabIndex = 9;
            this.key.Text = "<span align=\'center\'><u><b>C</b></u>lustered Index</span>";
            this.key.TextDockConstrained = false;
            // 
            // bar1
            // 
            this.bar1.AntiAlias = true;
            this.bar1.CanCustomize = false;
            this.bar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.bar1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.bar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.btnSearch,
            this.noFilter});
            this.bar1.Location = new System.Drawing.Point(0, 0);
            this.bar1.Name = "bar1";
            this.bar1.Size = new System.Drawing.Size(266, 22);
            this.bar1.Stretch = true;
            this.bar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.bar1.TabIndex = 0;
            this.bar1.TabStop = false;
            // 
            // toolSearchBackground
            // 
            this.toolSearchBackground.AutoOverflowEnabled = false;
            this.toolSearchBackground.BackColor = System.Drawing.Color.White;
            this.toolSearchBackground.CausesValidation = false;
            this.toolSearchBackground.Controls.Add(this.searchText);
            this.toolSearchBackground.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolSearchBackground.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolSearchBackground.HorizontalItemAlignment = DevComponents.DotNetBar.eHorizontalItemsAlignment.Center;
            this.toolSearchBackground.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.search,
            this.clearSearch});
            this.toolSearchBackground.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
            this.toolSearchBackground.Location = new System.Drawing.Point(0, 345);
            this.toolSearchBackground.Name = "toolSearchBackground";
            this.toolSearchBackground.Size = new System.Drawing.Size(266, 52);
            this.toolSearchBackground.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.toolSearchBackground.TabIndex = 1;
            this.toolSearchBackground.Text = "Search";
            this.toolSearchBackground.VerticalItemAlignment = DevComponents.DotNetBar.eVerticalItemsAlignment.Middle;
            this.toolSearchBackground.Visible = false;
            // 
            // searchText
            // 
            this.searchText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.searchText.CausesValidation = false;
            this.searchText.FocusSelect = true;
            this.searchText.Location = new System.Drawing.Point(2, 5);
            this.searchText.Name = "searchText";
            this.searchText.PromptFont = new System.Drawing.Font("Segoe UI", 9F);
            this.searchText.PromptForeColor = System.Drawing.SystemColors.GrayText;
            this.searchText.PromptText = "Enter your search text here";
            this.searchText.Size = new System.Drawing.Size(210, 23);
            this.searchText.TabIndex = 0;
            this.searchText.WordWrap = false;
            // 
            // ServerNavigator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CausesValidation = false;
            this.Controls.Add(this.sdtiTreeListNew);
            this.Controls.Add(this.toolSearchBackground);
            this.Controls.Add(this.contextMenuBar1);
            this.Controls.Add(this.bar1);
            this.Controls.Add(this.key);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "ServerNavigator";
            this.Size = new System.Drawing.Size(266, 422);
            ((System.ComponentModel.ISupportInitialize)(this.contextMenuBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sdtiTreeListNew)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bar1)).EndInit();
            this.toolSearchBackground.ResumeLayout(false);
            this.toolSearchBackground.PerformLayout();
            this.ResumeLayout(false);

		}
	}

	// ReSharper restore InconsistentNaming
	// ReSharper restore RedundantDefaultFieldInitializer
	// ReSharper restore TooWideLocalVariableScope
}
