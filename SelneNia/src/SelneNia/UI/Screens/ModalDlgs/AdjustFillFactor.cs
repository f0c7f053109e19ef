/*
 * Rebuilds one index with a chosen fill factor (and pad index option): the rebuild is submitted
 * to the central job manager as an IndexWithFillFactor. HasErrors is set when the record is not
 * an index, and the caller then shows nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BBS.TracerX;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.DAL;
using Index = SelneNiaCore.Index;

namespace SelneNia.UI.Screens.ModalDlgs
{
    public class AdjustFillFactor : SelneNiaOffice2007Form
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNia.UI.AdjustFillFactor");
        private readonly LinkedSDTIRecord _record;
        private readonly bool _hasErrors;
        private readonly NumericUpDown _fill;
        private readonly CheckBox _pad;

        public AdjustFillFactor(LinkedSDTIRecord record)
        {
            _record = record;
            // A null record is not an Index, so it also sets the error, and partitions are refused
            // too. The message is shown here, but the dialog is still built so the caller can read
            // HasErrors afterwards.
            _hasErrors = !(record is Index) || record is Partition;
            if (_hasErrors)
            {
                MessageBox.Show("The fill factor can only be adjusted for an index.", "Adjust Fill Factor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            Text = "Adjust Fill Factor";
            Name = "AdjustFillFactor";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(340, 150);
            // ScopedName is read only when a record was passed, so a null record gives an empty
            // name and no exception.
            Controls.Add(new Label { Text = "Rebuild " + (record == null ? "" : record.ScopedName) + " with this fill factor (percent of each page to fill):", Location = new Point(12, 10), Size = new Size(316, 36) });
            _fill = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 90, Location = new Point(12, 50), Width = 70 };
            _pad = new CheckBox { Text = "Pad index (apply the fill factor to intermediate pages too)", Location = new Point(12, 80), Width = 316 };
            // With DialogResult OK, the button closes the modal dialog after ok_Click returns,
            // even when submitting failed and the error was shown. AcceptButton and CancelButton
            // bind Enter and Esc to the two buttons.
            var ok = new Button { Text = "Rebuild", Location = new Point(172, 114), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Location = new Point(254, 114), DialogResult = DialogResult.Cancel };
            ok.Click += ok_Click;
            Controls.AddRange(new Control[] { _fill, _pad, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            try
            {
                // The rebuild is queued with the central job manager rather than run here, and the
                // fill factor and pad flag travel inside the IndexWithFillFactor. Any failure in
                // building or submitting it is logged and shown over this dialog.
                var target = new IndexWithFillFactor(_record, (int)_fill.Value, _pad.Checked);
                CoreGlobals.CentralJobManager.SubmitJob(ActionType.Rebuild, target);
            }
            catch (Exception ex)
            {
                logX.Error("Adjust fill factor failed", ex);
                MessageBox.Show(this, ex.Message, "Adjust Fill Factor", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
