/*
 * Formats dates as local date-and-time text, blank when unset; GetFormat returns this same object
 * so composite formatting sends each argument to Format.
 */
#region Using directives
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.Tree.Adapters;
using SelneNia;
using SelneNia.Definitions.Logic;
using SelneNia.Definitions.Logic.DBDefragmenter;
using SelneNia.IO.XML;
using SelneNiaCore.IO.XML;
using SelneNiaCore.IO.XML.Classes;
using SelneNiaCore.UI;
using SelneNiaCore.UI.Controls;
using SelneNiaCore.UI.Screens.MDIChildren;
#endregion

namespace SelneNia.UI.Screens.MDIChildren
{
    internal class DateFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type type)
        {
            return this;
        }

        public string Format(string formatString, object arg, IFormatProvider formatProvider)
        {
            DateTime dt = Convert.ToDateTime(arg);
            // Convert.ToDateTime turns a null argument into MinValue, so null also gives empty
            // text.
            if (dt == DateTime.MinValue)
            {
                return "";
            }
            // ToLocalTime treats a value of Unspecified kind as UTC before converting it.
            return dt.ToLocalTime().ToString();
        }

    }
}
