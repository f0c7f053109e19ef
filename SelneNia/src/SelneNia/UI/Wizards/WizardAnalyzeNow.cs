/*
 * The analyze-now and defragment-now wizards: choose an action and the servers or databases to act
 * on, then submit one job per server to the central job manager, as the navigator's own commands
 * do.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Wizards
{
    /// <summary>
    /// Caption i in the list names action i in the array, so the combo index also indexes the
    /// action array.
    /// </summary>
    public class WizardAnalyzeNow : WizardActionNow
    {
        public WizardAnalyzeNow()
            : base("Analyze Now", new[] { "Fast", "Thorough - Sampled (2005 and later)", "Thorough - Detailed" },
                   new[] { ActionType.AnalyzeFast, ActionType.AnalyzeThoroughSampled, ActionType.AnalyzeThorough })
        {
        }
    }

    public class WizardDefragNow : WizardActionNow
    {
        public WizardDefragNow()
            : base("Defragment Now", new[] { "Reorganize", "Rebuild", "Rebuild (Online)" },
                   new[] { ActionType.Reorganize, ActionType.Rebuild, ActionType.RebuildOnline })
        {
        }
    }

    /// <summary>
    /// Builds its target list from the cache once, in the constructor. Run submits the checked
    /// targets, and the dialog stays open when nothing is checked.
    /// </summary>
    public class WizardActionNow : SelneNiaOffice2007Form
    {
        /// <summary>
        /// Parallel to the combo's items; SelectedAction and SelectAction rely on both having the
        /// same order.
        /// </summary>
        private readonly ActionType[] _actions;
        private readonly ComboBox _action;
        private readonly CheckedListBox _targets;

        protected WizardActionNow(string title, string[] captions, ActionType[] actions)
        {
            _actions = actions;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(420, 360);
            _action = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 12), Width = 326 };
            _action.Items.AddRange(captions);
            // Starts on the first action, so SelectedAction has a valid index before the user
            // chooses one.
            _action.SelectedIndex = 0;
            _targets = new CheckedListBox { Location = new Point(12, 66), Size = new Size(394, 240), CheckOnClick = true };
            // Each server row is followed by its database rows, which Target.ToString indents.
            foreach (Server s in SDTICache.GetServers())
            {
                _targets.Items.Add(new Target(s));
                foreach (Database d in SDTICache.GetDatabases(s.Id)) _targets.Items.Add(new Target(d));
            }
            var run = new Button { Text = "Run", Location = new Point(250, 320) };
            var cancel = new Button { Text = "Cancel", Location = new Point(332, 320), DialogResult = DialogResult.Cancel };
            run.Click += run_Click;
            Controls.AddRange(new Control[] { new Label { Text = "Action:", Location = new Point(12, 15), Width = 60 }, _action,
                new Label { Text = "Servers and databases to act on:", Location = new Point(12, 46), Width = 300 }, _targets, run, cancel });
            AcceptButton = run;
            CancelButton = cancel;
        }

        public ActionType SelectedAction
        {
            get { return _actions[_action.SelectedIndex]; }
        }

        /// <summary>Checks the target with this id (a server or database).</summary>
        public void SelectTarget(int id)
        {
            // Checks every row whose record has this id; rows that are already checked stay
            // checked.
            for (int i = 0; i < _targets.Items.Count; i++)
                if (((Target)_targets.Items[i]).Record.Id == id) _targets.SetItemChecked(i, true);
        }

        public void SelectAction(ActionType action)
        {
            // Array.IndexOf turns the action into its combo row, through the shared order of the
            // two arrays.
            _action.SelectedIndex = Array.IndexOf(_actions, action);
        }

        private void run_Click(object sender, EventArgs e)
        {
            // Submit sends the jobs first; a count of zero means nothing was checked, so the
            // warning shows and the dialog stays open.
            if (Submit() == 0)
            {
                MessageBox.Show(this, "Check at least one server or database.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// One job per server: the server itself when checked, otherwise its checked databases.
        /// Returns the number of jobs submitted.
        /// </summary>
        public int Submit()
        {
            // Maps a server id to the records of the single job for that server.
            var byServer = new Dictionary<int, List<SDTIRecord>>();
            foreach (Target t in _targets.CheckedItems)
            {
                List<SDTIRecord> list;
                if (!byServer.TryGetValue(t.Record.ServerId, out list)) byServer[t.Record.ServerId] = list = new List<SDTIRecord>();
                // A checked server replaces any databases already collected for it, and a server
                // already in the list blocks later databases. Example: database A, then server S1,
                // then database B, all on server 1, gives [A], then [S1], then stays [S1]: one job
                // for the whole server.
                if (t.Record.IsServer()) list.Clear();
                if (list.Count == 0 || !list[0].IsServer()) list.Add(t.Record);
            }
            // Submits one job for each server that has at least one checked row.
            foreach (List<SDTIRecord> list in byServer.Values)
                CoreGlobals.CentralJobManager.SubmitJob(SelectedAction, list);
            // Returns the number of servers, which is also the number of jobs; zero when nothing
            // is checked.
            return byServer.Count;
        }

        private class Target
        {
            public readonly LinkedSDTIRecord Record;
            public Target(LinkedSDTIRecord record) { Record = record; }
            public override string ToString()
            {
                // The six leading spaces indent database rows under their server in the check
                // list.
                return Record.IsServer() ? Record.Name : "      " + Record.Name;
            }
        }
    }
}
