/*
 * Pairs a validation message with the control that failed. Both are fixed at construction, so a
 * caller can show the text and then move focus to the failing field.
 */
using System.Windows.Forms;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    /// <summary>
    /// An immutable class that holds information about a validation 
    /// message, including:
    /// 
    /// 1. The validation message text
    /// 2. The control which failed the validation.
    /// </summary>
    public sealed class ValidationMessage
    {
        private readonly string _text;
        private readonly Control _target;

        public ValidationMessage(string text, Control target)
        {
            _text = text;
            _target = target;
        }

        /// <summary>
        /// For messages tied to no control; Target is then null and TargetSetFocus returns false.
        /// </summary>
        public ValidationMessage(string text)
            : this (text, null)
        {}

        public string Text
        {
            get
            {
                return _text;
            }
        }

        public Control Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Sets focus to the target control.
        /// </summary>
        /// <returns>If the method succeeds, it returns true.</returns>
        public bool TargetSetFocus()
        {
            // With no target there is nothing to focus; otherwise the result is whatever
            // Control.Focus reports.
            if (_target == null)
                return false;
            return _target.Focus();
        }
    }
}
