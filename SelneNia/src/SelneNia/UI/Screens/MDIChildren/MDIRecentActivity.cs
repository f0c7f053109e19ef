/*
 * Recent activity: the batches (jobs) run by hand or by policies, newest first, and below them the
 * index actions of the focused batch. The Shell's ribbon sets the type (-1 all, 0 manual, 1
 * policy), policy, result and action filters; each change reloads through the repository
 * procedures, which apply the filters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BBS.TracerX;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Screens.MDIChildren
{
    public class MDIRecentActivity : SelneNiaOffice2007MdiGridForm
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.MDIChildren.MDIRecentActivity");

        /// <summary>Action filter values in the order of the Shell's action list ("All" first).</summary>
        private static readonly int[] actionCodes = { -1, (int)ActionType.AnalyzeFast, (int)ActionType.AnalyzeThoroughSampled,
            (int)ActionType.AnalyzeThorough, (int)ActionType.Reorganize, (int)ActionType.Rebuild, (int)ActionType.RebuildOnline };

        private readonly GridView batchView;
        private readonly GridView activityView;
        private int _type = -1;
        private int _policy = -2000000001;
        private int _result = -1;
        private int _action = -1;
        private int _shownBatch = -2000000001;

        public MDIRecentActivity()
        {
            Name = "MDIRecentActivity";
            Text = "Recent Activity";
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            activityView = GridHelper.NewGrid(this, DockStyle.Bottom,
                "ActionType", "Action", "ServerName", "Server", "DatabaseName", "Database", "TableName", "Table", "IndexName", "Index",
                "PartitionNumber", "Partition", "Result", "Result", "FragPercentBefore", "Frag % Before", "FragPercentAfter", "Frag % After",
                "CountPagesBefore", "Pages Before", "CountPagesAfter", "Pages After", "ActualStartLocal", "Start", "ActualFinishLocal", "Finish", "Details", "Details");
            activityView.GridControl.Height = 200;
            batchView = GridHelper.NewGrid(this, DockStyle.Fill,
                "Description", "Description", "ActionType", "Action", "PolicyName", "Policy", "ServerName", "Server", "DatabaseName", "Database",
                "TableName", "Table", "IndexName", "Index", "IndexCount", "Indexes", "Success", "Success", "BatchStartLocal", "Start",
                "BatchFinishLocal", "Finish", "Details", "Details");
            batchView.GridControl.BringToFront();
            Grid = batchView;
            GridHelper.OnFocusedRowChanged(batchView, FillActivity);
        }

        public override void InitializeForRepository()
        {
            base.InitializeForRepository();
            Fill();
        }

        public override void RefreshView()
        {
            Fill();
        }

        public void PolicyFilterChanged(int idPolicy)
        {
            _policy = idPolicy;
        }

        /// <summary>-1 all batches, 0 manual ones, 1 those run by policies (see PolicyFilterChanged).</summary>
        public void TypeFilterChanged(int type)
        {
            _type = type;
            if (type != 1) _policy = -2000000001;
            Fill();
        }

        /// <summary>Index into the Shell's result list (0 all, 1 success, 2 failure) less one: the procedures read -1 any, 0 success, 1 failure.</summary>
        public void ResultFilterChanged(int index)
        {
            _result = index - 1;
            Fill();
        }

        /// <summary>Index into the Shell's action list: 0 all, then the six actions in its order.</summary>
        public void ActionFilterChanged(int index)
        {
            _action = index > 0 && index < actionCodes.Length ? actionCodes[index] : -1;
            Fill();
        }

        public void Fill()
        {
            try
            {
                batchView.GridControl.DataSource = CentralDal.GetRecentBatchActivity(_result, _action, _type, _policy, CoreGlobals.RepositoryConnectionString);
                _shownBatch = -2000000001;
                FillActivity();
            }
            catch (Exception ex)
            {
                logX.Error("Fill", ex);
                MessageBox.Show("Unable to read the recent activity from the repository: " + ex.Message, "Recent Activity", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void FillActivity()
        {
            var batch = batchView.RowCount > 0 && batchView.FocusedRowHandle >= 0 ? batchView.GetRow(batchView.FocusedRowHandle) as JobActivity : null;
            int id = batch == null ? -2000000001 : batch.Id;
            if (id == _shownBatch) return;
            _shownBatch = id;
            activityView.GridControl.DataSource = batch == null ? new List<ActivityLog>()
                : CentralDal.GetRecentActivityForBatchID(batch.Id, _result, _action, _type, CoreGlobals.RepositoryConnectionString);
        }
    }

    /// <summary>Builds the read-only grids of the console's grid screens.</summary>
    internal static class GridHelper
    {
        /// <summary>columns: field name, caption, field name, caption, ...</summary>
        public static GridView NewGrid(Control parent, DockStyle dock, params string[] columns)
        {
            var control = new GridControl { Dock = dock };
            var view = new GridView();
            for (int i = 0; i + 1 < columns.Length; i += 2)
                view.Columns.Add(new GridColumn { FieldName = columns[i], Caption = columns[i + 1], Name = "col" + columns[i], Visible = true, VisibleIndex = i / 2 });
            view.OptionsBehavior.Editable = false;
            view.OptionsSelection.MultiSelect = true;
            control.MainView = view;
            parent.Controls.Add(control);
            return view;
        }

        /// <summary>
        /// The grid stand-in raises no focused-row event; its table (the grid's only child
        /// control) reports selection changes instead.
        /// </summary>
        public static void OnFocusedRowChanged(GridView view, System.Action handler)
        {
            var table = view.GridControl.Controls.Count > 0 ? view.GridControl.Controls[0] as DataGridView : null;
            if (table != null) table.SelectionChanged += (s, e) => handler();
        }
    }
}
