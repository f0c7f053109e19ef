// Stand-in for DevExpress XtraGrid export (GridView.ExportToHtml/Xls/Text, CreateExportLink,
// Export.GridViewExportLink) and DevExpress.XtraExport (IExportProvider, ExportXmlProvider, progress
// events): writes the shown columns and rows of a grid view as HTML, tab-separated text, an HTML
// table spreadsheet programs open as .xls, or XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using DevExpress.XtraExport;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Export;

namespace DevExpress.XtraExport
{
    public enum ExportPhase { None, Link, Export }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(ExportPhase phase, int position) { Phase = phase; Position = position; }
        public ExportPhase Phase { get; private set; }
        /// <summary>Percent done.</summary>
        public int Position { get; private set; }
    }

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>A target an export link writes to.</summary>
    public interface IExportProvider : IDisposable
    {
    }

    /// <summary>Writes the exported rows to an XML file: one Row element per row, one element per column.</summary>
    public class ExportXmlProvider : IExportProvider
    {
        private readonly string _fileName;

        public ExportXmlProvider(string fileName) { _fileName = fileName; }

        internal void Write(IList<string> names, IList<string> captions, IEnumerable<IList<string>> rows)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter w = XmlWriter.Create(_fileName, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("Grid");
                w.WriteStartElement("Columns");
                for (int i = 0; i < names.Count; i++)
                {
                    w.WriteStartElement("Column");
                    w.WriteAttributeString("Name", names[i]);
                    w.WriteAttributeString("Caption", captions[i]);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                foreach (IList<string> row in rows)
                {
                    w.WriteStartElement("Row");
                    for (int i = 0; i < names.Count; i++) w.WriteElementString(XmlConvert.EncodeLocalName(names[i]), row[i]);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        public void Dispose() { }
    }
}

namespace DevExpress.XtraGrid.Export
{
    /// <summary>Sends a grid view's rows to an export provider.</summary>
    public class GridViewExportLink
    {
        private readonly Views.Grid.GridView _view;
        private readonly IExportProvider _provider;

        internal GridViewExportLink(Views.Grid.GridView view, IExportProvider provider) { _view = view; _provider = provider; }

        public bool ExpandAll { get; set; }
        public bool ExportAll { get; set; }
        public bool ExportDetails { get; set; }
        public bool ExportCellsAsDisplayText { get; set; }
        public event ProgressEventHandler Progress;

        /// <summary>
        /// In this stub, refresh, ExpandAll, ExportAll and ExportDetails are ignored, and rows are
        /// written only when the provider is an ExportXmlProvider. Any other provider receives
        /// nothing, though progress still reports 100.
        /// </summary>
        public void ExportTo(bool refresh)
        {
            Raise(ExportPhase.Link, 0);
            var table = new GridTable(_view, ExportCellsAsDisplayText);
            Raise(ExportPhase.Link, 100);
            var xml = _provider as ExportXmlProvider;
            if (xml != null) xml.Write(table.Names, table.Captions, table.Rows);
            Raise(ExportPhase.Export, 100);
        }

        private void Raise(ExportPhase phase, int position)
        {
            if (Progress != null) Progress(this, new ProgressEventArgs(phase, position));
        }
    }

    /// <summary>The shown columns and rows of a view as text.</summary>
    internal sealed class GridTable
    {
        public readonly List<string> Names = new List<string>();
        public readonly List<string> Captions = new List<string>();
        public readonly List<IList<string>> Rows = new List<IList<string>>();

        public GridTable(Views.Grid.GridView view, bool displayText)
        {
            IList<GridColumn> columns = view.ShownColumns;
            foreach (GridColumn c in columns)
            {
                Names.Add(string.IsNullOrEmpty(c.FieldName) ? "Column" : c.FieldName);
                Captions.Add(c.DisplayCaption);
            }
            for (int r = 0; r < view.RowCount; r++)
            {
                var cells = new List<string>();
                foreach (GridColumn c in columns)
                    cells.Add(displayText ? view.GetDisplayText(r, c) : Convert.ToString(view.GetValue(view.GetRow(r), c)) ?? "");
                Rows.Add(cells);
            }
        }

        public string ToHtml(bool spreadsheet)
        {
            var sb = new StringBuilder();
            sb.Append(spreadsheet
                ? "<html xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns=\"http://www.w3.org/TR/REC-html40\">\r\n"
                : "<!DOCTYPE html>\r\n<html>\r\n");
            sb.Append("<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><title>Export</title></head>\r\n<body>\r\n");
            sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">\r\n<tr>");
            foreach (string c in Captions) sb.Append("<th>").Append(WebUtility.HtmlEncode(c)).Append("</th>");
            sb.Append("</tr>\r\n");
            foreach (IList<string> row in Rows)
            {
                sb.Append("<tr>");
                foreach (string cell in row)
                    sb.Append("<td>").Append(WebUtility.HtmlEncode(cell).Replace("\r\n", "<br>").Replace("\n", "<br>")).Append("</td>");
                sb.Append("</tr>\r\n");
            }
            sb.Append("</table>\r\n</body>\r\n</html>\r\n");
            return sb.ToString();
        }

        public string ToText()
        {
            var sb = new StringBuilder();
            sb.Append(string.Join("\t", Captions.ToArray())).Append("\r\n");
            foreach (IList<string> row in Rows)
            {
                var clean = new List<string>();
                foreach (string cell in row) clean.Add(cell.Replace("\t", " ").Replace("\r\n", " ").Replace("\n", " "));
                sb.Append(string.Join("\t", clean.ToArray())).Append("\r\n");
            }
            return sb.ToString();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView
    {
        /// <summary>Writes the shown rows as an HTML table.</summary>
        public void ExportToHtml(string fileName)
        {
            File.WriteAllText(fileName, new GridTable(this, true).ToHtml(false), Encoding.UTF8);
        }

        /// <summary>Writes the shown rows as an HTML table that spreadsheet programs open as a workbook.</summary>
        public void ExportToXls(string fileName, bool useNativeFormat)
        {
            // useNativeFormat is ignored and the file is HTML markup, whereas DevExpress's
            // ExportToXls writes a binary Excel workbook.
            File.WriteAllText(fileName, new GridTable(this, true).ToHtml(true), Encoding.UTF8);
        }

        /// <summary>Writes the shown rows as tab-separated text with a caption line.</summary>
        public void ExportToText(string fileName)
        {
            File.WriteAllText(fileName, new GridTable(this, true).ToText(), Encoding.UTF8);
        }

        public object CreateExportLink(IExportProvider provider)
        {
            return new GridViewExportLink(this, provider);
        }
    }
}
