/*
 * Routes commands, named by an ID of type T, from the controls bound to them to the captured
 * command targets. Targets are asked newest first: the first whose Execute or QueryStatus returns
 * true handles the command. QueryStatus copies each command's text, enabled and visible state onto
 * its bound objects: controls directly, other types through binders registered with AddBinder.
 * A command no target reports on takes the state of CommandDefault. Clicking a bound button runs
 * Execute for its command and then refreshes every command's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace Indispensable.Mvc
{
    /// <summary>
    /// Returning true from either method means the target handled the command, which stops the
    /// controller from asking any older target.
    /// </summary>
    public interface IDispatchCommandTarget<T>
    {
        bool Execute(DispatchCommand<T> command);
        bool QueryStatus(DispatchCommand<T> command);
    }

    public class DispatchCommand<T>
    {
        private readonly T _id;
        private string _text;
        private bool _enabled = true;
        private bool _visible = true;
        /// <summary>
        /// BindCommand appends to this list and nothing here removes from it, so binding the same
        /// object twice leaves it listed twice.
        /// </summary>
        internal readonly List<object> Bound = new List<object>();

        public DispatchCommand(T id)
        {
            _id = id;
        }

        public T ID { get { return _id; } }
        public string Text { get { return _text; } set { _text = value; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public bool Visible { get { return _visible; } set { _visible = value; } }
    }

    public class DispatchCommandEventArgs<T> : EventArgs
    {
        private readonly DispatchCommand<T> _command;

        public DispatchCommandEventArgs(DispatchCommand<T> command)
        {
            _command = command;
        }

        public DispatchCommand<T> Command { get { return _command; } }
    }

    public class DispatchController<T>
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type, so each type argument T
        /// has its own default controller.
        /// </summary>
        private static readonly DispatchController<T> _defaultInstance = new DispatchController<T>();
        /// <summary>
        /// Being static, the binders are shared by every controller with the same T. They are
        /// looked up by the object's exact runtime type, so a binder for a base type is not used
        /// for a subclass.
        /// </summary>
        private static readonly Dictionary<Type, Action<object, DispatchCommand<T>>> _binders = new Dictionary<Type, Action<object, DispatchCommand<T>>>();

        private readonly Dictionary<T, DispatchCommand<T>> _commands = new Dictionary<T, DispatchCommand<T>>();
        private readonly List<IDispatchCommandTarget<T>> _targets = new List<IDispatchCommandTarget<T>>();
        /// <summary>
        /// The default command's ID is default(T). Its Enabled and Visible start as true, so an
        /// unhandled command stays enabled and visible unless a caller changes CommandDefault.
        /// </summary>
        private readonly DispatchCommand<T> _commandDefault = new DispatchCommand<T>(default(T));
        private ResourceManager _textResourceManager;

        public event EventHandler<DispatchCommandEventArgs<T>> AfterQueryStatus;

        public static DispatchController<T> DefaultInstance { get { return _defaultInstance; } }

        public ResourceManager TextResourceManager
        {
            get { return _textResourceManager; }
            set { _textResourceManager = value; }
        }

        /// <summary>The state given to a command that no target reports on.</summary>
        public DispatchCommand<T> CommandDefault { get { return _commandDefault; } }

        /// <summary>Lets objects of type bound (other than controls) follow a command's state.</summary>
        public static void AddBinder(Type bound, Action<object, DispatchCommand<T>> apply)
        {
            // Writes to the shared binder table are serialized by locking the dictionary itself.
            lock (_binders)
                _binders[bound] = apply;
        }

        public DispatchCommand<T> BindCommand(T id, object[] bound)
        {
            // The resource name is the ID's ToString(). When no resource manager is set, the text
            // is null, and the overload below then leaves any existing text unchanged.
            string text = _textResourceManager == null ? null : _textResourceManager.GetString(id.ToString());
            return BindCommand(id, text, bound);
        }

        public DispatchCommand<T> BindCommand(T id, string text, object[] bound)
        {
            DispatchCommand<T> command;
            // A repeated ID reuses the existing command, so successive calls add their objects to
            // the same Bound list.
            if (!_commands.TryGetValue(id, out command))
            {
                command = new DispatchCommand<T>(id);
                _commands.Add(id, command);
            }
            if (text != null)
                command.Text = text;
            foreach (object o in bound)
            {
                command.Bound.Add(o);
                // Every call subscribes a new Click handler, so a button bound twice runs Execute
                // twice for each click.
                if (o is ButtonBase)
                    ((ButtonBase)o).Click += delegate { Execute(command); };
            }
            return command;
        }

        public void CaptureTarget(IDispatchCommandTarget<T> target)
        {
            // Removing and then adding moves an already captured target to the end, making it the
            // newest, and keeps each target in the list only once.
            _targets.Remove(target);
            _targets.Add(target);
        }

        public void ReleaseTarget(IDispatchCommandTarget<T> target)
        {
            _targets.Remove(target);
        }

        public bool Execute(DispatchCommand<T> command)
        {
            bool handled = false;
            // The snapshot lets a target capture or release targets during the loop, and Reverse
            // asks the newest target first.
            foreach (IDispatchCommandTarget<T> target in _targets.ToArray().Reverse())
                if (target.Execute(command))
                {
                    handled = true;
                    break;
                }
            // Every command's state is refreshed after execution, whether or not a target handled
            // it.
            QueryStatus();
            return handled;
        }

        public void QueryStatus()
        {
            // The values are copied first, so BindCommand adding a command during the refresh does
            // not break the enumeration.
            foreach (DispatchCommand<T> command in new List<DispatchCommand<T>>(_commands.Values))
                QueryStatus(command);
        }

        public void QueryStatus(DispatchCommand<T> command)
        {
            // The reset lets a target set only the fields it cares about. Text is not reset, so it
            // keeps its last value.
            command.Enabled = true;
            command.Visible = true;
            bool handled = false;
            foreach (IDispatchCommandTarget<T> target in _targets.ToArray().Reverse())
                if (target.QueryStatus(command))
                {
                    handled = true;
                    break;
                }
            if (!handled)
            {
                // The fallback copies only Enabled and Visible from CommandDefault, never Text.
                command.Enabled = _commandDefault.Enabled;
                command.Visible = _commandDefault.Visible;
            }
            foreach (object o in command.Bound)
            {
                // Any object that is a Control is updated directly and never goes through a
                // binder. A null Text leaves the control's existing text as it is.
                Control control = o as Control;
                Action<object, DispatchCommand<T>> apply;
                if (control != null)
                {
                    if (command.Text != null)
                        control.Text = command.Text;
                    control.Enabled = command.Enabled;
                    control.Visible = command.Visible;
                }
                else if (o != null && _binders.TryGetValue(o.GetType(), out apply))
                    apply(o, command);
            }
            // Raised once per command, after all of its bound objects have been updated.
            if (AfterQueryStatus != null)
                AfterQueryStatus(this, new DispatchCommandEventArgs<T>(command));
        }
    }
}
