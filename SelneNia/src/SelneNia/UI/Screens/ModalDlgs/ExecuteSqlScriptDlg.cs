/*
 * Shows a T-SQL script and, when the user clicks Execute, runs it on the given server batch by
 * batch (split at GO lines) through SQLHelpers, then reports the outcome.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Melretro.SQLsafe.Application.ManagementConsole;
using SelneNia.UI.Screens.BaseForms;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.UI.Screens.ModalDlgs
{
    /// <summary>
    /// Shows the script read-only; only the Execute button sends it to the server, and only a fully
    /// successful run closes the dialog with OK.
    /// </summary>
    public class ExecuteSqlScriptDlg : SelneNiaOffice2007Form
    {
        private readonly Server _server;
        private readonly TextBox txtScript = new TextBox();
        private readonly Button btnExecute = new Button();
        private readonly Button btnClose = new Button();

        public ExecuteSqlScriptDlg(Server server, string script)
        {
            _server = server;
            Text = "Execute Script on " + server.Name;
            ClientSize = new System.Drawing.Size(600, 400);
            txtScript.Multiline = true;
            txtScript.ReadOnly = true;
            txtScript.ScrollBars = ScrollBars.Both;
            txtScript.WordWrap = false;
            // A multiline TextBox needs CRLF to break lines. Collapsing CRLF to LF first stops the
            // second Replace from turning "\r\n" into "\r\r\n". So "a\nb" and "a\r\nb" both become
            // "a\r\nb", and a null script shows as empty.
            txtScript.Text = (script ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            txtScript.SetBounds(10, 10, 580, 340);
            txtScript.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnExecute.Text = "&Execute";
            btnExecute.SetBounds(430, 362, 75, 25);
            btnExecute.Click += btnExecute_Click;
            btnClose.Text = "&Close";
            // Close only returns Cancel and runs nothing; it is also the Escape key through
            // CancelButton.
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.SetBounds(515, 362, 75, 25);
            btnExecute.Anchor = btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.AddRange(new Control[] { txtScript, btnExecute, btnClose });
            CancelButton = btnClose;
        }

        private void btnExecute_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // The split matches a line holding only GO, in any case and with surrounding
                // whitespace; "GO 5" does not match and stays inside its batch. Batches that are
                // empty or whitespace are skipped. All batches share one connection, in script
                // order.
                using (SqlConnection conn = SQLHelpers.GetConnection(_server.Name, null))
                    foreach (string batch in Regex.Split(txtScript.Text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        if (batch.Trim().Length > 0)
                            using (SqlCommand cmd = new SqlCommand(batch, conn))
                            {
                                // Applies the console-wide command timeout to each batch
                                // separately.
                                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                                cmd.ExecuteNonQuery();
                            }
                // The first failing batch jumps to the catch and the batches after it never run.
                // Batches that already ran stay applied, because no transaction wraps them.
                Cursor = Cursors.Default;
                MessageDialog.Show(this, "The script ran successfully on " + _server.Name + ".", Text, MessageBoxType.Information);
                // Setting DialogResult on a modal form closes it, returning OK to the caller.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // The cursor is reset before the error dialog; the form stays open so the user can
                // retry or close.
                Cursor = Cursors.Default;
                ExceptionLogger.Log("ExecuteSqlScriptDlg.Execute", ex);
                MessageDialog.Show(this, new ExceptionHtmlMessageFormatter("The script failed on " + _server.Name + ".", ex), Text, MessageBoxType.Error);
            }
        }
    }
}
