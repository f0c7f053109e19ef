/*
 * Gives MDI grid screens a shared way to export and print whatever GridView a derived form assigns
 * to Grid. Export sends each format to its own routine. Each routine asks for a target path with
 * ShowSaveFileDialog, writes the file only if the user did not cancel, and then OpenFile offers to
 * launch it. HTML, text and spreadsheet output go straight through the view's own export calls.
 * XML goes through ExportTo, which drives an export link and repaints the form while it runs. Grid
 * must be assigned before any export or print, because every path dereferences it.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Export;
using DevExpress.XtraExport;

namespace SelneNia.UI.Screens.BaseForms
{
    public class SelneNiaOffice2007MdiGridForm : SelneNiaOffice2007MdiForm, IExport, IMail, IPrint
    {
        // **** fields *********
        private GridView grid;
        private System.ComponentModel.IContainer components;
        /// <summary>Asks for the export file (title, filter) and whether to open it; tests replace them.</summary>
        internal static Func<string, string, string> AskFileName = ShowSaveFileDialog;
        internal static Func<bool> AskOpen = () => MessageBox.Show("Do you want to open the exported file?", "Export To...", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        // **** properties *********

        public DevExpress.XtraGrid.Views.Grid.GridView Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        // **** methods *********
 
        public void Export(ExportFormat format)
        {
            // Any format not listed here falls through with no action and no message.
            switch (format)
            {
                case ExportFormat.Html:
                    FileExportHtml();
                    break;
                case ExportFormat.Txt:
                    FileExportText();
                    break;
                case ExportFormat.Xls:
                    FileExportXls();
                    break;
                case ExportFormat.Xml:
                    FileExportXml();
                    break;
            }
        }

        // File Menu commands

        void FileExportHtml()
        {
            string tempFileName = AskFileName("HTML Document", "HTML Documents|*.html");
            // An empty string means the dialog was cancelled, so nothing is written and no open
            // prompt appears.
            if (tempFileName.Length > 0)
            {
                Grid.ExportToHtml(tempFileName);
                OpenFile(tempFileName);
            }
        }

        void FileExportXml()
        {
            string tempFileName = AskFileName("XML Document", "XML Documents|*.xml");
            if (tempFileName.Length > 0)
            {
                ExportTo(new ExportXmlProvider(tempFileName));
                OpenFile(tempFileName);
            }
        }

        void FileExportXls()
        {
            string tempFileName = AskFileName("Microsoft Excel Document", "Microsoft Excel|*.xls");
            if (tempFileName.Length > 0)
            {
                Grid.ExportToXls(tempFileName, true);
                OpenFile(tempFileName);
            }
        }

        void FileExportText()
        {
            string tempFileName = AskFileName("Text Document", "Text Files|*.txt");
            if (tempFileName.Length > 0)
            {
                Grid.ExportToText(tempFileName);
                OpenFile(tempFileName);
            }
        }

        void OpenFile(string fileName)
        {
            // Asked after every successful save. Choosing No leaves the file on disk without
            // starting anything.
            if (AskOpen())
            {
                // Launches the file through its shell association with the Open verb. Any failure
                // to start is caught and reported in a message box instead of propagating.
                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = fileName;
                        process.StartInfo.Verb = "Open";
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        process.Start();
                    }
                }
                catch
                {
                    MessageBox.Show(this, "Cannot find an application on your system suitable for openning the file with exported data.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        void ExportTo(IExportProvider provider)
        {
            // The cast yields null when the provider does not produce a GridViewExportLink. The
            // export is then skipped without a message, but the provider is still disposed below.
            try
            {
                GridViewExportLink link = grid.CreateExportLink(provider) as GridViewExportLink;
                if (link != null)
                {
                    link.ExpandAll = false;
                    // ExportAll and ExportDetails include all rows and their detail data, and cells
                    // are written as their display text rather than their raw values.
                    link.ExportAll = true;
                    link.ExportDetails = true;
                    link.ExportCellsAsDisplayText = true;
                    // The handler is attached only for this one export and removed afterwards.
                    // Removing it with a new delegate works because delegates to the same method on
                    // the same instance compare equal.
                    link.Progress += new ProgressEventHandler(Export_Progress);
                    link.ExportTo(true);
                    link.Progress -= new ProgressEventHandler(Export_Progress);
                }
            }
            finally
            {
                provider.Dispose();
            }
        }

       
        static string ShowSaveFileDialog(string title, string filter)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            
            string name = Application.ProductName;
            // Keeps only the text after the last dot of the product name as the default file name.
            // For example, "Alpha.Beta" gives index 6 and "Beta". With no dot, LastIndexOf returns
            // -1, index becomes 0 and the whole name is kept.
            int index = name.LastIndexOf(".") + 1;
            if (index > 0)
                name = name.Substring(index, name.Length - index);
            dialog.Title = "Export To " + title;
            dialog.FileName = name;
            dialog.Filter = filter;
            // The dialog is shown with the open form named "Shell" as owner. Any answer other than
            // OK returns the empty string that callers treat as cancel.
            if (dialog.ShowDialog(Application.OpenForms["Shell"]) == DialogResult.OK)
                return dialog.FileName;
            return string.Empty;
        }

        void Export_Progress(object sender, ProgressEventArgs e)
        {
            // Repaints the form only in the link phase, so the window is redrawn while the export
            // is in progress.
            if (e.Phase == ExportPhase.Link) 
                Update();
        }

        public void Send(ExportFormat format)
        {
            // Mailing is not offered by this screen. Callers through IMail receive
            // NotSupportedException for every format.
            throw new NotSupportedException();
        }

        public void Print()
        {
            try
            {
                // Any exception from opening the preview is shown as an information message rather
                // than thrown.
                Grid.GridControl.ShowPrintPreview();
            }
            catch
            {
                MessageBox.Show("Printing is not available.", "Print Form", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        protected override void Dispose( bool disposing )
        {
            // Releases the designer container only on explicit disposal. On the finalizer path
            // control goes straight to the base.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
            GC.SuppressFinalize(this);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "SelneNiaOffice2007MdiGridForm";

		}
        #endregion

    }
}
