/*
 * The to-do list: indexes a policy found fragmented and left for the user, with the action it
 * recommends. AutoFixAll submits every recommended action as a job.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BBS.TracerX;
using DevExpress.XtraGrid.Views.Grid;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.DAL;
using Index = SelneNiaCore.Index;

namespace SelneNia.UI.Screens.MDIChildren
{
    public class MDIToDo : SelneNiaOffice2007MdiGridForm
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.MDIChildren.MDIToDo");
        private readonly GridView toDoView;
        private List<ToDo> _items = new List<ToDo>();

        public MDIToDo()
        {
            Name = "MDIToDo";
            Text = "To Do";
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            toDoView = GridHelper.NewGrid(this, DockStyle.Fill,
                "Problem", "Problem", "Solution", "Recommended Action", "ServerName", "Server", "DatabaseName", "Database", "TableName", "Table",
                "IndexName", "Index", "PartitionNumber", "Partition", "IsClusteredString", "Clustered", "PolicyName", "Policy", "DetectedOnLocal", "Detected On");
            Grid = toDoView;
            CoreGlobals.CentralJobManager.JobCompleted += CentralJobManager_JobCompleted;
        }

        /// <summary>A finished job may have done an item's recommended action: the list is read again.</summary>
        private void CentralJobManager_JobCompleted(object sender, JobCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<JobCompletedEventArgs>(CentralJobManager_JobCompleted), sender, e);
                return;
            }
            Fill();
        }

        protected override void Dispose(bool disposing)
        {
            CoreGlobals.CentralJobManager.JobCompleted -= CentralJobManager_JobCompleted;
            base.Dispose(disposing);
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

        public void Fill()
        {
            try
            {
                _items = CentralDal.GetToDoList(CoreGlobals.RepositoryConnectionString);
                toDoView.GridControl.DataSource = _items;
            }
            catch (Exception ex)
            {
                logX.Error("Fill", ex);
                MessageBox.Show("Unable to read the to-do list from the repository: " + ex.Message, "To Do", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Submits each item's recommended action for its index (or partition) as a job; items
        /// whose object is no longer registered are skipped. Returns the number submitted.
        /// </summary>
        public int AutoFixAll()
        {
            int submitted = 0;
            foreach (ToDo item in _items)
            {
                Index target = SDTICache.GetSDTIRecord(item.TargetItemId) as Index;
                if (target == null) continue;
                CoreGlobals.CentralJobManager.SubmitJob(item.RecommendedAction, target);
                submitted++;
            }
            logX.Info(string.Format("Auto fix all: {0} recommended action(s) submitted.", submitted));
            return submitted;
        }
    }
}
