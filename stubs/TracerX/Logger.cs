// Stand-in for the BBS.TracerX logging library (no registry serves it): the members the project calls.
// Each line goes to <program>.log beside the program (TRACERX_LOG names another file) and, when
// TRACERX_CONSOLE is set, to standard error.
using System;
using System.IO;
using System.Threading;

namespace BBS.TracerX
{
    /// <summary>
    /// Formats each message as one line with the time, thread id, level and logger name, and
    /// appends it under one lock shared by all instances to one file, dropping IO and access
    /// failures. InfoCall, DebugCall and VerboseCall write an opening line and return a CallEnder
    /// whose first Dispose writes the closing one.
    /// </summary>
    public class Logger
    {
        private static readonly object _sync = new object();
        private static readonly string _file = Environment.GetEnvironmentVariable("TRACERX_LOG") ??
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "") + ".log");
        private readonly string _name;

        private Logger(string name) { _name = name; }

        public static Logger GetLogger(string name) { return new Logger(name); }

        public void Error(params object[] items) { Write("ERROR", Join(items)); }
        public void Warn(params object[] items) { Write("WARN", Join(items)); }
        public void Info(params object[] items) { Write("INFO", Join(items)); }
        public void Debug(params object[] items) { Write("DEBUG", Join(items)); }
        public void Verbose(params object[] items) { Write("VERBOSE", Join(items)); }
        public void ErrorFormat(string format, params object[] args) { Write("ERROR", string.Format(format, args)); }
        public void WarnFormat(string format, params object[] args) { Write("WARN", string.Format(format, args)); }
        public void InfoFormat(string format, params object[] args) { Write("INFO", string.Format(format, args)); }
        public void VerboseFormat(string format, params object[] args) { Write("VERBOSE", string.Format(format, args)); }

        public CallEnder InfoCall(string method = null) { return Call("INFO", method); }
        public CallEnder DebugCall(string method = null) { return Call("DEBUG", method); }
        public CallEnder VerboseCall(string method = null) { return Call("VERBOSE", method); }

        private CallEnder Call(string level, string method)
        {
            string name = method ?? new System.Diagnostics.StackFrame(2).GetMethod()?.Name;
            Write(level, "{ " + name);
            return new CallEnder(() => Write(level, "} " + name));
        }

        private static string Join(object[] items)
        {
            return items == null ? "" : string.Join(" ", Array.ConvertAll(items, i => Convert.ToString(i)));
        }

        private void Write(string level, string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now,
                Thread.CurrentThread.ManagedThreadId, level, _name, text);
            lock (_sync)
            {
                try { File.AppendAllText(_file, line + Environment.NewLine); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                if (Environment.GetEnvironmentVariable("TRACERX_CONSOLE") != null) Console.Error.WriteLine(line);
            }
        }

        /// <summary>Returned by the *Call methods; disposing it logs the end of the call.</summary>
        public sealed class CallEnder : IDisposable
        {
            private Action _end;
            internal CallEnder(Action end) { _end = end; }
            public void Dispose() { _end?.Invoke(); _end = null; }
        }
    }
}
