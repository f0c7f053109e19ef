/*
 * Builds the HTML summary page a wizard shows: a heading per section and a two-column table of
 * properties and their values below it. Values may already hold HTML (bold text, line breaks).
 */
using System.Net;
using System.Text;

namespace SelneNia.UI.Controls.PolicyWizard
{
    public class WizardSummaryBuilder
    {
        private readonly StringBuilder _body = new StringBuilder(2048);
        private bool _tableOpen;

        public void AddSectionHeader(string header)
        {
            CloseTable();
            _body.AppendFormat("<h4>{0}</h4>\n", WebUtility.HtmlEncode(header));
        }

        public void AddPropertyAndValue(string property, string value)
        {
            if (!_tableOpen)
            {
                _body.Append("<table width=\"100%\">\n");
                _tableOpen = true;
            }
            _body.AppendFormat("<tr><td width=\"30%\" valign=\"top\">{0}</td><td>{1}</td></tr>\n", WebUtility.HtmlEncode(property), value);
        }

        public string GetHtmlDocumentText()
        {
            CloseTable();
            return "<html><body style=\"font-family: Tahoma; font-size: 8.25pt;\">\n" + _body + "</body></html>";
        }

        private void CloseTable()
        {
            if (_tableOpen)
                _body.Append("</table>\n");
            _tableOpen = false;
        }
    }
}
