/*
 * One entry of the SelectionTabControl: its text, enabled, visible and marked state, and the
 * rectangle the control last laid it out in. Any change of the shown state raises Changed, so the
 * control repaints. AddBinderFactory lets a DispatchController drive items bound to its commands.
 */
using System;
using System.Drawing;
using Indispensable.Mvc;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    public delegate bool ActivationPredicate();

    public class SelectionItem
    {
        private string _text;
        private bool _enabled = true;
        private bool _visible = true;
        private bool _marked;
        private Rectangle _rectangle;

        public event EventHandler Changed;

        public SelectionItem(string text)
        {
            _text = text;
        }

        /// <summary>Makes items bound to a DispatchController&lt;T&gt; command follow its text and state.</summary>
        public static void AddBinderFactory<T>()
        {
            DispatchController<T>.AddBinder(typeof(SelectionItem), delegate(object o, DispatchCommand<T> command)
            {
                SelectionItem item = (SelectionItem)o;
                if (command.Text != null)
                    item.Text = command.Text;
                item.Enabled = command.Enabled;
                item.Visible = command.Visible;
            });
        }

        public string Text { get { return _text; } set { if (_text != value) { _text = value; OnChanged(); } } }
        public bool Enabled { get { return _enabled; } set { if (_enabled != value) { _enabled = value; OnChanged(); } } }
        public bool Visible { get { return _visible; } set { if (_visible != value) { _visible = value; OnChanged(); } } }
        public bool Marked { get { return _marked; } set { if (_marked != value) { _marked = value; OnChanged(); } } }
        public Rectangle Rectangle { get { return _rectangle; } set { _rectangle = value; } }

        public override string ToString()
        {
            return _text;
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    public class SelectedIndexChangedEventArgs : EventArgs
    {
        private readonly int _index;
        private bool _cancel;

        public SelectedIndexChangedEventArgs(int index)
        {
            _index = index;
        }

        public int Index { get { return _index; } }
        public bool Cancel { get { return _cancel; } set { _cancel = value; } }
    }

    /// <summary>A label used for the wizard's title and subtitle.</summary>
    public class ShadowLabel : System.Windows.Forms.Label
    {
    }
}
