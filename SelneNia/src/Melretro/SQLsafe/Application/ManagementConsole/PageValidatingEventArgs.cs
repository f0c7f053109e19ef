/*
 * Carries the messages a wizard page's validation handlers report. A critical message cancels the
 * page as surely as setting Cancel does.
 */
using System;
using System.Collections.ObjectModel;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    public class PageValidatingEventArgs : EventArgs
    {
        /// <summary>
        /// Silent is fixed at construction and only carried along, so each handler decides for
        /// itself whether to show anything.
        /// </summary>
        private readonly bool _silent;
        private bool _cancel;
        /// <summary>
        /// The three collections are created once and can only be read back through their
        /// properties, but handlers add their messages to them directly.
        /// </summary>
        private readonly Collection<ValidationMessage> _criticalMessages = new Collection<ValidationMessage>();
        private readonly Collection<ValidationMessage> _warningMessages = new Collection<ValidationMessage>();
        private readonly Collection<ValidationMessage> _infoMessages = new Collection<ValidationMessage>();

        public PageValidatingEventArgs(bool silent)
        {
            _silent = silent;
        }

        public bool Silent { get { return _silent; } }
        public Collection<ValidationMessage> CriticalMessages { get { return _criticalMessages; } }
        public Collection<ValidationMessage> WarningMessages { get { return _warningMessages; } }
        public Collection<ValidationMessage> InfoMessages { get { return _infoMessages; } }
        /// <summary>
        /// Cancel is true when it has been set or when any critical message exists. For example,
        /// setting Cancel to false with one critical message still reads true. Warning and info
        /// messages never affect Cancel.
        /// </summary>
        public bool Cancel { get { return _cancel || _criticalMessages.Count > 0; } set { _cancel = value; } }
    }
}
