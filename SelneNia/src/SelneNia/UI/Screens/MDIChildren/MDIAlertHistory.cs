/*
 * Shows alert history records in a read-only, multi-select grid and lets the user filter, reload
 * and delete them. Three filter values (type, from date, to date) are kept on the form. Each
 * filter setter stores its value and calls Fill, which opens a connection, asks the data layer for
 * matching records and binds the result as the grid's data source. ClearAll and ClearSome delete
 * through the same data layer and then call Fill, so the grid is reloaded after a change or a
 * failure. Repository errors are logged and shown in a message box rather than thrown.
 */
using System.Drawing;
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Threading;
using BBS.TracerX;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore.Alerting;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Screens.MDIChildren
{
    public class MDIAlertHistory : SelneNiaOffice2007MdiGridForm, 
        IJumpToScheduled, IClearAll, IClearSome
    {

        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.MDIChildren.MDIAlertHistory");

        private IContainer components;
        private GridControl alertHistoryGrid;
        private GridView alertHistoryView;
        private GridColumn colDescription;
        private GridColumn colServer;
        private GridColumn colPolicy;
        private GridColumn colDatabase;
        private GridColumn colTable;
        private GridColumn colIndex;
        private GridColumn colAction;
        private GridColumn colDateTime;
        private GridColumn colDetails;
        private GridColumn colAlertType;
        private RepositoryItemImageComboBox comboAlertType;
        private GridColumn colPartition;

        /// <summary>
        /// Current filter values, passed unchanged to every Fill. Until a setter is called, Fill
        /// sends null dates and type -1.
        /// </summary>
        private DateTime? _dateFrom = null;
        private DateTime? _dateTo = null;
        private int _type = -1;

        public MDIAlertHistory()
        {
            InitializeComponent();

            // Registers the view with the base form. Without this, the inherited export and print
            // commands have no grid to act on.
            Grid = alertHistoryView;

            // Images are added in the order info, warning, error, so their positions 0, 1 and 2
            // match the image indexes given to the combo items below. The combo then draws an icon
            // for each AlertType value in the type column.
            var imageCollection = new DevExpress.Utils.ImageCollection();
            imageCollection.AddImage(imgInfo);
            imageCollection.AddImage(imgCaution);
            imageCollection.AddImage(imgError);
            comboAlertType.SmallImages = imageCollection;
            comboAlertType.Items.Add(
                new ImageComboBoxItem("Info", AlertType.Info, 0));
            comboAlertType.Items.Add(
                new ImageComboBoxItem("Warning", AlertType.Caution, 1));
            comboAlertType.Items.Add(
                new ImageComboBoxItem("Error", AlertType.Error, 2));
            comboAlertType.GlyphAlignment = DevExpress.Utils.HorzAlignment.Center;
        }

        public void Fill()
        {
            Thread.Sleep(0);

            SuspendLayout();
            // Layout and grid updates are suspended around the reload. EndUpdate and ResumeLayout
            // come after the catch, so they run on success and on a caught failure alike, keeping
            // the begin and end calls paired.
            alertHistoryGrid.BeginUpdate();

            try
            {
                using (SqlConnection cnn = Sql.Conn.New())
                {
                    // If the query throws, this assignment never happens and the grid keeps
                    // showing the last successful result.
                    alertHistoryGrid.DataSource = AlertHistoryDal.SelectAlertHistory(cnn, 
                        _type, _dateFrom, _dateTo);
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("MDIAlertHistory.Fill()", ex);
                MessageBox.Show(
                    "Error occurred when accessing the repository.\n" +
                    "Alert history can not be displayed.\n\n" +
                    "Additional Info: " + ex.Message,
                    "Repository failure!", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            }

            alertHistoryGrid.EndUpdate();
            ResumeLayout();

            Thread.Sleep(0);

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

        public void ClearAll()
        {
            // Nothing is asked or deleted when the view shows no rows.
            if (alertHistoryView.RowCount == 0)
                return;

            // The No button is the default, so pressing Enter cancels the deletion.
            if (MessageBox.Show(
                "This will remove all items from the Alert History list.  Are you sure you wish to do this?",
                "Confirm Delete",
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) == DialogResult.No)
                return;

            try
            {
                using (SqlConnection cnn = Sql.Conn.New())
                {
                    // The call receives no filter values, so the current type and date filters do
                    // not narrow it.
                    AlertHistoryDal.DeleteAllAlertHistory(cnn);
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("MDIAlertHistory.ClearAll()", ex);
                MessageBox.Show(
                    "Error occurred when accessing the repository.\n" +
                    "Alert history can not be cleared.\n\n" +
                    "Additional Info: " + ex.Message,
                    "Repository failure!",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            // Reloads even after a failed delete, so the grid shows what remains.
            Fill();
        }

        /// <summary>
        /// Deletes the selected rows one call at a time, with no confirmation prompt.
        /// </summary>
        public void ClearSome()
        {
            SuspendLayout();
            alertHistoryGrid.BeginUpdate();

            try
            {
                using (SqlConnection cnn = Sql.Conn.New())
                {
                    // All deletes share one connection. An exception stops the loop, so rows
                    // before the failing one stay deleted and the later ones are left.
                    foreach (int index in alertHistoryView.GetSelectedRows())
                    {
                        // A row that is not an AlertHistoryRecord makes the cast throw, which
                        // lands in the catch below. A null row is skipped.
                        var item = (AlertHistoryRecord)alertHistoryView.GetRow(index);
                        if (item != null)
                        {
                            AlertHistoryDal.DeleteAlertHistory(item.RecordID, cnn);
                        }
                    }
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("MDIAlertHistory.ClearSome()", ex);
                MessageBox.Show(
                    "Error occurred when accessing the repository.\n" +
                    "Alert history can not be deleted.\n\n" +
                    "Additional Info: " + ex.Message,
                    "Repository failure!",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            // Updates are ended before Fill, which starts and ends its own update pair.
            alertHistoryGrid.EndUpdate();
            ResumeLayout();

            Fill();
        }

        /// <summary>
        /// Each filter setter changes one value and reloads at once. The other filters keep their
        /// values, so all three combine in the next query.
        /// </summary>
        internal void FilterTypeChanged(int p)
        {
            _type = p;
            Fill();
        }

        internal void FilterDateFromChanged(DateTime? dateTime)
        {
            _dateFrom = dateTime;
            Fill();
        }

        internal void FilterDateToChanged(DateTime? dateTime)
        {
            _dateTo = dateTime;
            Fill();
        }

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, then hands off to the
            // base.
            if (disposing && (components != null)) 
                components.Dispose();
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the grid, the view and the columns. The view is not editable and allows
        /// multi-select, which is what lets ClearSome act on several rows. The type column draws
        /// its value through the image combo. Visible order follows VisibleIndex, from 0 for the
        /// type icon to 10 for Date Time.
        /// </summary>
        private void InitializeComponent()
        {
            this.alertHistoryGrid = new DevExpress.XtraGrid.GridControl();
            this.alertHistoryView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colAlertType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.comboAlertType = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.colDescription = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDetails = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colAction = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colPolicy = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colServer = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDatabase = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colTable = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colIndex = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDateTime = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colPartition = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.alertHistoryGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.alertHistoryView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboAlertType)).BeginInit();
            this.SuspendLayout();
            // 
            // alertHistoryGrid
            // 
            this.alertHistoryGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.alertHistoryGrid.EmbeddedNavigator.Name = "";
            this.alertHistoryGrid.Location = new System.Drawing.Point(0, 0);
            this.alertHistoryGrid.MainView = this.alertHistoryView;
            this.alertHistoryGrid.Name = "alertHistoryGrid";
            this.alertHistoryGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.comboAlertType});
            this.alertHistoryGrid.ShowOnlyPredefinedDetails = true;
            this.alertHistoryGrid.Size = new System.Drawing.Size(873, 581);
            this.alertHistoryGrid.TabIndex = 13;
            this.alertHistoryGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.alertHistoryView});
            // 
            // alertHistoryView
            // 
            this.alertHistoryView.Appearance.ColumnFilterButton.Options.UseFont = true;
            this.alertHistoryView.Appearance.Empty.BackColor = System.Drawing.Color.WhiteSmoke;
            this.alertHistoryView.Appearance.Empty.BackColor2 = System.Drawing.Color.White;
            this.alertHistoryView.Appearance.Empty.Options.UseBackColor = true;
            this.alertHistoryView.Appearance.EvenRow.BackColor = System.Drawing.Color.White;
            this.alertHistoryView.Appearance.EvenRow.Options.UseBackColor = true;
            this.alertHistoryView.Appearance.FocusedRow.BackColor = System.Drawing.Color.SteelBlue;
            this.alertHistoryView.Appearance.FocusedRow.Options.UseBackColor = true;
            this.alertHistoryView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.Gainsboro;
            this.alertHistoryView.Appearance.HeaderPanel.BackColor2 = System.Drawing.Color.WhiteSmoke;
            this.alertHistoryView.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.alertHistoryView.Appearance.HeaderPanel.Options.UseBackColor = true;
            this.alertHistoryView.Appearance.HeaderPanel.Options.UseFont = true;
            this.alertHistoryView.Appearance.OddRow.BackColor = System.Drawing.Color.WhiteSmoke;
            this.alertHistoryView.Appearance.OddRow.Options.UseBackColor = true;
            this.alertHistoryView.Appearance.Row.Options.UseFont = true;
            this.alertHistoryView.Appearance.SelectedRow.BackColor = System.Drawing.Color.LightSteelBlue;
            this.alertHistoryView.Appearance.SelectedRow.Options.UseBackColor = true;
            this.alertHistoryView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colAlertType,
            this.colDescription,
            this.colDetails,
            this.colAction,
            this.colPolicy,
            this.colServer,
            this.colDatabase,
            this.colTable,
            this.colIndex,
            this.colPartition,
            this.colDateTime});
            this.alertHistoryView.GridControl = this.alertHistoryGrid;
            this.alertHistoryView.Name = "alertHistoryView";
            this.alertHistoryView.OptionsBehavior.Editable = false;
            this.alertHistoryView.OptionsDetail.ShowDetailTabs = false;
            this.alertHistoryView.OptionsDetail.SmartDetailExpandButtonMode = DevExpress.XtraGrid.Views.Grid.DetailExpandButtonMode.CheckAllDetails;
            this.alertHistoryView.OptionsPrint.EnableAppearanceEvenRow = true;
            this.alertHistoryView.OptionsPrint.EnableAppearanceOddRow = true;
            this.alertHistoryView.OptionsPrint.PrintDetails = true;
            this.alertHistoryView.OptionsPrint.PrintFooter = false;
            this.alertHistoryView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.alertHistoryView.OptionsSelection.MultiSelect = true;
            this.alertHistoryView.OptionsView.EnableAppearanceEvenRow = true;
            this.alertHistoryView.OptionsView.EnableAppearanceOddRow = true;
            this.alertHistoryView.PaintStyleName = "UltraFlat";
            // 
            // colAlertType
            // 
            this.colAlertType.ColumnEdit = this.comboAlertType;
            this.colAlertType.FieldName = "AlertType";
            this.colAlertType.Name = "colAlertType";
            this.colAlertType.OptionsColumn.FixedWidth = true;
            this.colAlertType.OptionsColumn.ShowCaption = false;
            this.colAlertType.Visible = true;
            this.colAlertType.VisibleIndex = 0;
            this.colAlertType.Width = 31;
            // 
            // comboAlertType
            // 
            this.comboAlertType.AutoHeight = false;
            this.comboAlertType.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboAlertType.Name = "comboAlertType";
            // 
            // colDescription
            // 
            this.colDescription.Caption = "Description";
            this.colDescription.FieldName = "Description";
            this.colDescription.Name = "colDescription";
            this.colDescription.OptionsColumn.AllowEdit = false;
            this.colDescription.OptionsColumn.ReadOnly = true;
            this.colDescription.ToolTip = "Description of the Safety Valve";
            this.colDescription.Visible = true;
            this.colDescription.VisibleIndex = 1;
            this.colDescription.Width = 179;
            // 
            // colDetails
            // 
            this.colDetails.Caption = "Details";
            this.colDetails.FieldName = "DetailsStripNewLine";
            this.colDetails.Name = "colDetails";
            this.colDetails.Visible = true;
            this.colDetails.VisibleIndex = 2;
            this.colDetails.Width = 124;
            // 
            // colAction
            // 
            this.colAction.Caption = "Action";
            this.colAction.FieldName = "ActionType";
            this.colAction.Name = "colAction";
            this.colAction.Visible = true;
            this.colAction.VisibleIndex = 3;
            this.colAction.Width = 82;
            // 
            // colPolicy
            // 
            this.colPolicy.Caption = "Policy";
            this.colPolicy.FieldName = "PolicyName";
            this.colPolicy.Name = "colPolicy";
            this.colPolicy.Visible = true;
            this.colPolicy.VisibleIndex = 4;
            this.colPolicy.Width = 71;
            // 
            // colServer
            // 
            this.colServer.Caption = "Server";
            this.colServer.FieldName = "ServerName";
            this.colServer.Name = "colServer";
            this.colServer.OptionsColumn.AllowEdit = false;
            this.colServer.OptionsColumn.ReadOnly = true;
            this.colServer.ToolTip = "Name of the Server";
            this.colServer.Visible = true;
            this.colServer.VisibleIndex = 5;
            this.colServer.Width = 85;
            // 
            // colDatabase
            // 
            this.colDatabase.Caption = "Database";
            this.colDatabase.FieldName = "DatabaseName";
            this.colDatabase.Name = "colDatabase";
            this.colDatabase.Visible = true;
            this.colDatabase.VisibleIndex = 6;
            this.colDatabase.Width = 66;
            // 
            // colTable
            // 
            this.colTable.Caption = "Table";
            this.colTable.FieldName = "TableName";
            this.colTable.Name = "colTable";
            this.colTable.Visible = true;
            this.colTable.VisibleIndex = 7;
            this.colTable.Width = 66;
            // 
            // colIndex
            // 
            this.colIndex.Caption = "Index";
            this.colIndex.FieldName = "IndexName";
            this.colIndex.Name = "colIndex";
            this.colIndex.Visible = true;
            this.colIndex.VisibleIndex = 8;
            this.colIndex.Width = 66;
            // 
            // colDateTime
            // 
            this.colDateTime.Caption = "Date Time";
            this.colDateTime.DisplayFormat.FormatString = "dt";
            this.colDateTime.FieldName = "DateTime";
            this.colDateTime.Name = "colDateTime";
            this.colDateTime.Visible = true;
            this.colDateTime.VisibleIndex = 10;
            this.colDateTime.Width = 88;
            // 
            // colPartition
            // 
            this.colPartition.Caption = "Partition";
            this.colPartition.FieldName = "PartitionNumber";
            this.colPartition.Name = "colPartition";
            this.colPartition.Visible = true;
            this.colPartition.VisibleIndex = 9;
            // 
            // MDIAlertHistory
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.CaptionAntiAlias = false;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(873, 581);
            this.ControlBox = false;
            this.Controls.Add(this.alertHistoryGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MDIAlertHistory";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Alert History";
            ((System.ComponentModel.ISupportInitialize)(this.alertHistoryGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.alertHistoryView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboAlertType)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Static images are initialized before any instance constructor runs, so the constructor
        /// can add them to the image collection.
        /// </summary>
        private static readonly System.Drawing.Image imgInfo =
            SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_information");

        private static readonly System.Drawing.Image imgCaution =
            SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_warning");

        private static readonly System.Drawing.Image imgError =
            SelneNia.Core.Res.GetImage(typeof(Gfx_Shell), "_16_error");

    }
}
