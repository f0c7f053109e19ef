/*
 * Builds small HTML pages for showing a message or an exception. The abstract base holds a static
 * default font, which each formatter copies when constructed and falls back to when its Font is
 * set to null. Each concrete formatter writes its page once with a StringWriter and keeps the
 * string in htmlDocument. Every setter clears that cache when given a different value, so the next
 * GetHtmlDocument call rebuilds the page with the current text, font or exception.
 */
using System;
using System.Drawing;
using System.IO;
using Indispensable;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    /// <summary>
    /// The base class for classes generating HTML content for display in an <see cref="InfoPanel"/>.
    /// </summary>
    internal abstract class HtmlMessageFormatter
    {
        /// <summary>
        /// Shared by all formatters; replacing it affects formatters created later, not the font an
        /// existing one has already copied.
        /// </summary>
        private static Font defaultFont = new Font("Tahoma", 8.25f);

        /// <summary>
        /// Gets or sets the default <see cref="Font"/> that is used by instances of
        /// <see cref="HtmlMessageFormatter"/>. This font is used when the <see cref="Font"/>
        /// is not explicitly set for an instance of this class.
        /// </summary>
        public static Font DefaultFont
        {
            get { return defaultFont; }
            set
            {
                // Null restores a fresh 8.25-point Tahoma, so DefaultFont is never null.
                defaultFont = value ?? new Font("Tahoma", 8.25f);
            }
        }

        /// <summary>
        /// Gets the HTML document.
        /// </summary>
        /// <returns>The HTML document.</returns>
        public abstract string GetHtmlDocument();
    }

    /// <summary>
    /// Generates a simple HTML document for display in an <see cref="InfoPanel"/>.
    /// </summary>
    internal class DefaultHtmlMessageFormatter : HtmlMessageFormatter
    {
        private string text;
        private string htmlDocument;
        private Font font;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultHtmlMessageFormatter"/> class.
        /// </summary>
        public DefaultHtmlMessageFormatter() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultHtmlMessageFormatter"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        public DefaultHtmlMessageFormatter(string text)
        {
            this.text = text;
            // Goes through the Font property, which stores the DefaultFont current at construction
            // time.
            this.Font = DefaultFont;
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return text; }
            set
            {
                // The comparison runs before null is turned into an empty string. Setting the same
                // text keeps the cached page, and any other value forces a rebuild.
                if (text != value)
                {
                    this.htmlDocument = null;
                }

                text = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public Font Font
        {
            get { return font; }
            set
            {
                if (font != value)
                {
                    this.htmlDocument = null;
                }

                // A null font falls back to DefaultFont, so GetHtmlDocument always has a font to
                // read the size and family from.
                font = value ?? DefaultFont;
            }
        }

        /// <summary>
        /// Gets the HTML document.
        /// </summary>
        /// <returns>The HTML document.</returns>
        public override string GetHtmlDocument()
        {
            // Built on the first call and after any change through a setter; later calls return
            // the same string.
            if (htmlDocument == null)
            {
                StringWriter writer = new StringWriter();

                writer.WriteLine("<html>");
                writer.WriteLine("\t<head>");
                writer.WriteLine("\t<title>Message</title>");
                writer.WriteLine("\t</head>");
                // For an 8.25-point Tahoma font, this writes font-size: 8.25pt; font-family:
                // Tahoma; into the body style, followed by an extra newline from the \n in the
                // format.
                writer.WriteLine("\t<body style=\"font-size: {0}pt; font-family: {1};\">\n",
                    font.SizeInPoints, font.FontFamily.Name);
                // Each \n becomes <br />, so Line one\nLine two is written as Line one<br />Line
                // two.
                writer.WriteLine(text.Replace("\n", "<br />"));
                writer.WriteLine("\n\t</body>");
                writer.WriteLine("</html>");
                writer.Flush();

                htmlDocument = writer.ToString();
            }

            return htmlDocument;
        }
    }

    /// <summary>
    /// Generates a simple HTML document for display in an <see cref="InfoPanel"/>.
    /// </summary>
    internal class ExceptionHtmlMessageFormatter : HtmlMessageFormatter
    {
        /// <summary>
        /// Caption and exception are set once by the constructor and later only through the
        /// properties, which replace null with an empty string or a new Exception.
        /// </summary>
        private string caption;
        private Exception e;

        private string htmlDocument;
        private Font font;

        /// <summary>
        /// Constructor, Initializes a new instance of the <see cref="ExceptionHtmlMessageFormatter"/> class.
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="e">The exception.</param>
        public ExceptionHtmlMessageFormatter(string caption, Exception e)
        {
            // Null caption or exception is checked for here, before anything is stored.
            ArgumentAid.AssertNotNull(caption, "caption");
            ArgumentAid.AssertNotNull(e, "e");

            this.caption = caption;
            this.e = e;

            // With htmlDocument null, the first GetHtmlDocument call builds the page.
            htmlDocument = null;
            this.Font = DefaultFont;
        }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception
        {
            get { return e; }
            set
            {
                if (this.e != value)
                {
                    this.htmlDocument = null;
                }

                // A null exception becomes a new Exception, whose default Message still gives the
                // page text to show.
                this.e = value ?? new Exception();
            }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public Font Font
        {
            get { return font; }
            set
            {
                if (font != value)
                {
                    this.htmlDocument = null;
                }

                font = value ?? DefaultFont;
            }
        }

        /// <summary>
        /// Gets or sets text shown above exception information.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            get { return caption; }
            set
            {
                if (caption != value)
                {
                    this.htmlDocument = null;
                }

                caption = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the HTML document.
        /// </summary>
        /// <returns>The HTML document.</returns>
        public override string GetHtmlDocument()
        {
            if (htmlDocument == null)
            {
                StringWriter writer = new StringWriter();

                writer.WriteLine("<html>");
                writer.WriteLine("\t<head>");
                writer.WriteLine("\t<title>Message</title>");
                writer.WriteLine("\t</head>");
                writer.WriteLine("\t<body style=\"font-size: {0}pt; font-family: {1};\">\n",
                    font.SizeInPoints, font.FontFamily.Name);
                // The page shows the caption, a fixed More Information: line, then only e.Message
                // in a div indented 10 pixels; inner exceptions and the stack trace are not
                // written.
                writer.WriteLine("\t\t<div>{0}</div>", caption);
                writer.WriteLine("\t\t<br />More Information:");
                writer.WriteLine("\t\t<div style=\"margin-top:10px;margin-left:10px;\">{0}</div>", System.Net.WebUtility.HtmlEncode(e.Message));
                writer.WriteLine("\n\t</body>");
                writer.WriteLine("</html>");
                writer.Flush();

                htmlDocument = writer.ToString();
            }

            return htmlDocument;
        }
    }
}
