/*
 * Reports: pick one of the repository's report procedures (rs_*), set its filters and run it; the
 * rows it returns fill the grid, which the Shell can export or print. InitFilters puts the
 * filters back to their defaults.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using BBS.TracerX;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using SelneNia.Core.Util;
using SelneNia.UI.Controls;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;

namespace SelneNia.UI.Screens.MDIChildren
{
    public class MDIReports : SelneNiaOffice2007MdiGridForm
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.MDIChildren.MDIReports");

        /// <summary>Report id (as CentralDal.GetReportDS passes its filters), title and procedure.</summary>
        private static readonly object[][] reports =
        {
            new object[] { 1, "All Registered Objects", "rs_GetAllRegisteredObjects" },
            new object[] { 2, "Fragmentation History", "rs_GetFragmentationHistory" },
            new object[] { 3, "Servers", "rs_GetLinkedServers" },
            new object[] { 4, "Databases", "rs_GetDatabaseProperties" },
            new object[] { 5, "Tables", "rs_GetTableProperties" },
            new object[] { 6, "Indexes", "rs_GetIndexProperties" },
            new object[] { 7, "Partitions", "rs_GetPartitionProperties" },
            new object[] { 8, "Avg Page Density", "rs_GetAvgPageDensity" },
            new object[] { 9, "Tables with Row Forwarding", "rs_GetRowForwardingTablesOnly" },
        };

        /// <summary>
        /// Its columns are rebuilt by RunReport from each result, because the reports return
        /// different columns.
        /// </summary>
        private readonly GridView reportView;
        private readonly ComboBox report;
        private readonly ComboBox server;
        private readonly TextBox database;
        private readonly TextBox table;
        private readonly DateTimePicker from;
        private readonly DateTimePicker to;
        private readonly NumericUpDown minPages;
        private readonly CheckBox clustered;

        public MDIReports()
        {
            Name = "MDIReports";
            Text = "Reports";
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            // The grid is created with no columns. The filter panel is added after this Fill grid,
            // so WinForms docks the panel first at the top and the grid takes the space below.
            reportView = GridHelper.NewGrid(this, DockStyle.Fill);
            var filters = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64, Padding = new Padding(4) };
            report = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 190 };
            // Items follow the order of reports, and RunReport maps SelectedIndex straight back
            // into that array, so the two must stay in step.
            foreach (object[] r in reports) report.Items.Add(r[1]);
            server = new ComboBox { Width = 150 };
            database = new TextBox { Width = 110 };
            table = new TextBox { Width = 110 };
            from = new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short };
            to = new DateTimePicker { Width = 110, Format = DateTimePickerFormat.Short };
            // A maximum of int.MaxValue keeps the later (int) cast of Value in range.
            minPages = new NumericUpDown { Width = 70, Maximum = int.MaxValue };
            clustered = new CheckBox { Text = "Clustered indexes (unticked: nonclustered)", AutoSize = true };
            filters.Controls.AddRange(new Control[] { Caption("Report"), report, Caption("Server"), server, Caption("Database"), database,
                Caption("Table"), table, Caption("From"), from, Caption("To"), to, Caption("Min pages"), minPages, clustered });
            Controls.Add(filters);
            Grid = reportView;
            // This gives every filter a value before InitializeForRepository calls InitFilters
            // again with the repository's servers.
            InitFilters();
        }

        private static Label Caption(string text)
        {
            // The 6-pixel top padding lowers the text so it sits level with the input beside it in
            // the flow panel.
            return new Label { Text = text, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        }

        public override void InitializeForRepository()
        {
            base.InitializeForRepository();
            InitFilters();
        }

        /// <summary>First report, no server, database or table, the last 30 days, no minimum size.</summary>
        public void InitFilters()
        {
            report.SelectedIndex = 0;
            server.Items.Clear();
            // The blank first entry clears the server filter; the combo box is editable, so a name
            // that is not in the list can also be typed.
            server.Items.Add("");
            try
            {
                foreach (Server s in SDTICache.GetServers()) server.Items.Add(s.Name);
            }
            catch (Exception ex)
            {
                // If the servers cannot be read, the failure is only logged and the list keeps
                // just the blank entry.
                logX.Warn("InitFilters: servers not read", ex);
            }
            server.Text = "";
            database.Text = table.Text = "";
            // To is set to tomorrow at midnight, so the range runs past the end of today; together
            // with from, it spans 31 days.
            to.Value = DateTime.Today.AddDays(1);
            from.Value = DateTime.Today.AddDays(-30);
            minPages.Value = 0;
            clustered.Checked = false;
        }

        /// <summary>Runs the chosen report with the current filters and shows its rows.</summary>
        public DataTable RunReport()
        {
            // With no selection (SelectedIndex -1), the first report is run.
            object[] chosen = reports[Math.Max(report.SelectedIndex, 0)];
            var r = new SelneNiaReport();
            r.Id = (int)chosen[0];
            r.StoredProc = (string)chosen[2];
            r.Filter.ServerName = server.Text.Trim();
            r.Filter.DatabaseName = database.Text.Trim();
            r.Filter.TableName = table.Text.Trim();
            // The pickers hold local dates and are sent as UTC, so local midnight at UTC+1 becomes
            // 23:00 on the day before.
            r.Filter.StartingDate = from.Value.ToUniversalTime();
            r.Filter.EndingDate = to.Value.ToUniversalTime();
            Windowing.TakeTypedNumber(minPages);
            r.Filter.MinPageCount = (int)minPages.Value;
            r.Filter.IsClustered = clustered.Checked;
            try
            {
                using (new WaitCursorScope())
                {
                    DataSet ds = CentralDal.GetReportDS(r);
                    // A result with no tables gives an empty table, which clears the grid.
                    DataTable rows = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
                    reportView.Columns.Clear();
                    // The columns follow the result's column order (Ordinal) and use the column
                    // names as captions.
                    foreach (DataColumn c in rows.Columns)
                        reportView.Columns.Add(new GridColumn { FieldName = c.ColumnName, Caption = c.ColumnName, Name = "col" + c.ColumnName, Visible = true, VisibleIndex = c.Ordinal });
                    reportView.GridControl.DataSource = rows;
                    Text = "Reports - " + chosen[1];
                    return rows;
                }
            }
            catch (Exception ex)
            {
                logX.Error("RunReport", ex);
                MessageBox.Show("The report could not be run: " + ex.Message, "Reports", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Callers get null on failure; when the repository call throws, the grid and the
                // title keep the previous report's rows.
                return null;
            }
        }
    }
}
