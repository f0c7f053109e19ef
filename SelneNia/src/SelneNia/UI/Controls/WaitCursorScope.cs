/*
 * Shows a wait cursor for the lifetime of a using block. Without a control it sets the current
 * cursor and the application-wide UseWaitCursor flag; with a control it changes only that
 * control's cursor.
 */
namespace SelneNia.UI.Controls
{
    using System;
    using System.Windows.Forms;

    public sealed class WaitCursorScope : IDisposable
    {
        readonly Control _control;

        /// <summary>
        /// Restores Cursors.Default on the same target the constructor changed, not whatever cursor
        /// was there before.
        /// </summary>
        public void Dispose()
        {
            if (_control == null)
            {
                Cursor.Current = Cursors.Default;
                Application.UseWaitCursor = false;
            }
            else
                _control.Cursor = Cursors.Default;
        }

        public WaitCursorScope()
            : this(null)
        {

        }

        public WaitCursorScope(Control control)
        {
            if (control == null)
            {
                Cursor.Current = Cursors.WaitCursor;
                Application.UseWaitCursor = true;
            }
            else
            {
                _control = control;
                control.Cursor = Cursors.WaitCursor;
            }
        }
    }
}
