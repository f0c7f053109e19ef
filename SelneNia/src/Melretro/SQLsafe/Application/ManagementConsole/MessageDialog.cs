/*
 * Shows a message in a BaseMessageDialog and returns the button the user chose. A plain string is
 * shown through a DefaultHtmlMessageFormatter, so it may hold simple HTML and \n line breaks.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    /// <summary>
    /// Each overload fills in its missing arguments and calls the five-parameter Show, which builds
    /// the dialog.
    /// </summary>
    internal static class MessageDialog
    {
        public static DialogResult Show(IWin32Window owner, string message, string title, MessageBoxType type)
        {
            return Show(owner, new DefaultHtmlMessageFormatter(message), title, type, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title, MessageBoxType type, MessageBoxButtons buttons)
        {
            // This overload has no owner, so the dialog ends up being shown with the parameterless
            // ShowDialog.
            return Show(null, new DefaultHtmlMessageFormatter(message), title, type, buttons);
        }

        public static DialogResult Show(IWin32Window owner, HtmlMessageFormatter formatter, string title, MessageBoxType type)
        {
            return Show(owner, formatter, title, type, MessageBoxButtons.OK);
        }

        public static DialogResult Show(IWin32Window owner, HtmlMessageFormatter formatter, string title, MessageBoxType type, MessageBoxButtons buttons)
        {
            // The using block disposes the dialog after ShowDialog returns, and the result is
            // taken before that happens.
            using (BaseMessageDialog dialog = new BaseMessageDialog())
            {
                dialog.Title = title;
                dialog.MessageBoxType = type;
                dialog.Buttons = buttons;
                dialog.HtmlMessage = formatter.GetHtmlDocument();
                return owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            }
        }
    }

    /// <summary>
    /// Lists validation messages below a caption, one per line with a leading dash.
    /// </summary>
    internal class ValidationMessageHtmlMessageFormatter : HtmlMessageFormatter
    {
        private readonly string _caption;
        private readonly Collection<ValidationMessage> _messages;

        public ValidationMessageHtmlMessageFormatter(string caption, Collection<ValidationMessage> messages)
        {
            Indispensable.ArgumentAid.AssertNotNull(messages, "messages");
            // A null caption is stored as an empty string, while null messages are rejected
            // through ArgumentAid.AssertNotNull.
            _caption = caption ?? string.Empty;
            _messages = messages;
        }

        public override string GetHtmlDocument()
        {
            StringWriter writer = new StringWriter();
            // The body style uses DefaultFont's size in points and its family name, so the dialog
            // text matches that font.
            writer.WriteLine("<html><body style=\"font-size: {0}pt; font-family: {1};\">", DefaultFont.SizeInPoints, DefaultFont.FontFamily.Name);
            writer.WriteLine("<div>{0}</div><br />", _caption);
            // For example, a caption "Fix:" and one message "Name required" produce a line with
            // "<div>Fix:</div><br />" and then "<div>- Name required</div>". With no messages,
            // only the caption and the break appear.
            foreach (ValidationMessage message in _messages)
                writer.WriteLine("<div>- {0}</div>", message.Text);
            writer.WriteLine("</body></html>");
            return writer.ToString();
        }
    }
}
