/*
 * Writes messages to the Windows event log and to the console, filtered by one static level shared
 * by the single instance. Every Write overload ends in Write(Level, string, Severity), filling in
 * Level.Default and Informational, or Error for exception overloads. The exception overloads first
 * compose a text from the description, the error message, the exception message, and optionally
 * TargetSite and the stack trace. Both output flags start false, so nothing is written until
 * LogToEventLog or LogToConsole is set. Any failure while writing is swallowed.
 */
using System;
using System.Diagnostics;
using System.Text;
using BBS.TracerX;

namespace SelneNiaCore
{
	public class EventLogger
	{		
        // ==================================================================================
        #region Level enum
		public enum Level
		{
			/// <summary>
			/// Lower values matter more. A message is written when its level is at or below
			/// ErrorLevel; with ErrorLevel Default, Always and Default messages are written and
			/// Verbose ones are dropped.
			/// </summary>
			Always  = 0,
			Default = 1,
			Verbose = 2,
			Debug   = 3,
			UltraDebug = 4
		}
        #endregion

        // ==================================================================================
        // let (static) constructor handle eventLog creation in behalf of actual constructor;
        // this is now a singleton due to use of shared/static Level property
        #region Static block
        static EventLogger()
        {
			errorLevel = EventLogger.Level.Default;
			instance = new EventLogger();
			// "." is the local machine; the source name is the constant declared below.
			eventLog = new EventLog("", ".", EventLogSource_SelneNia);
		}

		private EventLogger() 
		{
		}
        #endregion

        // ==================================================================================
        #region Public variables
		public const string EventLogSource_SelneNia = "SQL defrag manager";
		/// <summary>
		/// Base event ID; each entry adds the level, so a Verbose entry gets 31002.
		/// </summary>
		internal const int EventId_SelneNia = 31000;

		public const string ErrorPrefix = "Error: ";
		public const string ExceptionPrefix = "Exception: ";
		public const string DetailsPrefix = "Details: ";
        #endregion

        // ==================================================================================
        #region Private variables
		static private EventLogger instance;
		static private EventLog eventLog;
        /// <summary>
        /// Static, so setting ErrorLevel through any reference changes filtering for every caller.
        /// </summary>
        static private Level errorLevel;
		private bool logToEventLog;
		private bool logToConsole;
        #endregion

        // ==================================================================================
        // we now implement EventLogger as a singleton, since we have a shared property Level
        #region Public methods and properties


        // ------------------------------------------------------------------------
        #region Instance property
		static public EventLogger Instance
		{
			get { return instance; }
		}
#endregion

        // ------------------------------------------------------------------------
        #region ErrorLevel property
        /// <summary>
        /// Error level for errors that are recorded
        /// </summary>
        public Level ErrorLevel
		{
			get { return errorLevel; }
            set { errorLevel = value; }
		}
        #endregion

        // ------------------------------------------------------------------------
        #region LogToEventLog property
        public bool LogToEventLog
		{
			get {return logToEventLog;}
			set {logToEventLog = value;}
		}
        #endregion

        // ------------------------------------------------------------------------
        #region EventLogSource property
        public string EventLogSource
		{
			get {return eventLog.Source;}
			set 
			{
				// A non-empty name that is not yet registered is registered before
				// it is assigned. Errors there, such as missing rights, are ignored. A null or
				// empty value is assigned without this step.
				if (value != null && value.Length > 0)
				{
					try
					{
						if (!EventLog.SourceExists(value))
						{
							EventLog.CreateEventSource(value, eventLog.Log);
						}
					}
					catch {}
				}
				eventLog.Source = value; 
			}
		}
        #endregion

        // ------------------------------------------------------------------------
        #region LogToConsole property
        public bool LogToConsole
		{
			get { return logToConsole; }
			set { logToConsole = value; }
		}
        #endregion

        // ------------------------------------------------------------------------
        #region Write methods
        public void Write(string errorString)
		{
			Write(Level.Default, errorString, Severity.Informational);
		}
		
		public void Write(Level level, string errorString)
		{
			Write(level, errorString, Severity.Informational);
		}

		public void Write(string errorString, Severity severity)
		{
			Write(Level.Default, errorString, severity);
		}

		public void Write(Level level, string errorString, Severity severity)
		{
			// Dropped messages return before any formatting or output.
			if (level > ErrorLevel) return;

			try
			{
				// Null and empty messages produce nothing on either output.
				if ((errorString != null) && (!errorString.Equals("")))
				{
					if (logToEventLog == true)
					{
                        // Severity picks the entry type; the event ID is the same for all three.
                        if ( severity == Severity.Informational )
                        	eventLog.WriteEntry(errorString, EventLogEntryType.Information, EventId_SelneNia + (int)level);
                        else if ( severity == Severity.Warning )
                        	eventLog.WriteEntry(errorString, EventLogEntryType.Warning, EventId_SelneNia + (int)level);
						else if ( severity == Severity.Error )
							eventLog.WriteEntry(errorString, EventLogEntryType.Error, EventId_SelneNia + (int)level);
					}
					if (logToConsole == true)
					{
						Console.WriteLine(errorString);
					}
				}
			}
			catch {}
		}
		
		//------------------------------------------
		public void Write(string description, string errorString)
		{
			Write(Level.Default, description, errorString, Severity.Informational);
		}
		
		public void Write(Level level, string description, string errorString)
		{
			Write(level, description, errorString, Severity.Informational);
		}

		public void Write(string description, string errorString, Severity severity)
		{
			Write(Level.Default, description, errorString, severity);
		}

		public void Write(Level level, string description, string errorString, Severity severity)
		{
			// Produces "Error: ", a newline, the description, a newline, then the error text. For
			// example, ("Backup", "disk full") gives "Error: \nBackup\ndisk full".
			string errorMsg = string.Format("{0}\n{1}\n{2}", ErrorPrefix, description, errorString);
			Write(level, errorMsg, severity);
		}

		//------------------------------------------
		public void Write(Exception exception)
		{
			// Exception overloads without a severity default to Severity.Error and an empty
			// description.
			Write(Level.Default, "", exception, Severity.Error);
		}
		
		public void Write(Level level, Exception exception)
		{
			Write(level, "", exception, Severity.Error);
		}

		public void Write(Exception exception, Severity severity)
		{
			Write(Level.Default, "", exception, severity);
		}

		public void Write(Level level, Exception exception, Severity severity)
		{
			Write(level, "", exception, severity);
		}

		//------------------------------------------
		public void Write(Exception exception, bool showStackTrace)
		{
			Write(Level.Default, exception, showStackTrace);
		}

		public void Write(Level level, Exception exception, bool showStackTrace)
		{
			StringBuilder errorMsg = new StringBuilder();
			// This form leaves out description and error text and writes only "Exception message:
			// " plus the message, with the stack trace optional.
			errorMsg.Append("Exception message: " + exception.Message);

			if (showStackTrace == true)
			{
				errorMsg.Append("\nStack Trace:\n" + exception.StackTrace);
			}
			Write(level, errorMsg.ToString(), Severity.Error);
		}

		//------------------------------------------
		public void Write(string errorMsg, Exception exception)
		{
			Write(Level.Default, "", errorMsg, exception, Severity.Error, false);
		}
		
		public void Write(Level level, string errorMsg, Exception exception)
		{
			Write(level, "", errorMsg, exception, Severity.Error, false);
		}

		public void Write(string errorMsg, Exception exception, Severity severity)
		{
			Write(Level.Default, "", errorMsg, exception, severity, false);
		}

		public void Write(Level level, string errorMsg, Exception exception, Severity severity)
		{
			Write(level, "", errorMsg, exception, severity, false);
		}

		//------------------------------------------
		public void Write(string description, string errorMsg, Exception exception)
		{
			Write(Level.Default, description, errorMsg, exception, Severity.Error, false);
		}
		
		public void Write(Level level, string description, string errorMsg, Exception exception)
		{
			Write(level, description, errorMsg, exception, Severity.Error, false);
		}

		public void Write(string description, string errorMsg, Exception exception, Severity severity)
		{
			Write(Level.Default, description, errorMsg, exception, severity, false);
		}

		public void Write(Level level, string description, string errorMsg, Exception exception, Severity severity)
		{
			Write(level, description, errorMsg, exception, severity, false);
		}

		//------------------------------------------
		public void Write(string errorMsg, Exception exception, bool showStackTrace)
		{
			Write(Level.Default, "", errorMsg, exception, Severity.Error, showStackTrace);
		}

		public void Write(Level level, string errorMsg, Exception exception, bool showStackTrace)
		{
			Write(level, "", errorMsg, exception, Severity.Error, showStackTrace);
		}

		public void Write(string errorMsg, Exception exception, Severity severity, bool showStackTrace)
		{
			Write(Level.Default, "", errorMsg, exception, severity, showStackTrace);
		}

		public void Write(Level level, string errorMsg, Exception exception, Severity severity, bool showStackTrace)
		{
			Write(level, "", errorMsg, exception, severity, showStackTrace);
		}

		//------------------------------------------
		public void Write(string description, string errorMsg, Exception exception, bool showStackTrace)
		{
			Write(Level.Default, description, errorMsg, exception, Severity.Error, showStackTrace);
		}

		public void Write(Level level, string description, string errorMsg, Exception exception, bool showStackTrace)
		{
			Write(level, description, errorMsg, exception, Severity.Error, showStackTrace);
		}

		public void Write(string description, string errorMsg, Exception exception, Severity severity, bool showStackTrace)
		{
			Write(Level.Default, description, errorMsg, exception, severity, showStackTrace);
		}

		public void Write(Level level, string description, string errorMsg, Exception exception, Severity severity, bool showStackTrace)
		{
			// The level is tested before building the text so that filtered calls do no work.
			if (level > ErrorLevel) return;

			StringBuilder errorInfo = new StringBuilder();
			errorInfo.Append(description);
			// Only the empty string skips this line; any other value, null included, adds an
			// "Error: " line.
			if (errorMsg != "")
			{
				errorInfo.AppendFormat("\n{0}{1}", ErrorPrefix, errorMsg);
			}
			errorInfo.AppendFormat("\n{0}{1}", ExceptionPrefix, exception.Message);

			// TargetSite is added only at Verbose and above. For example, ("Job", "Failed",
			// exception "Timeout") at Default gives "Job\nError: Failed\nException: Timeout".
			if (level > Level.Default)
			{
				if (exception.TargetSite != null)
				{
					errorInfo.AppendFormat("\n{0}{1}", DetailsPrefix, exception.TargetSite);
				}
			}

			if (showStackTrace == true)
			{
				errorInfo.Append("\nStack Trace:\n" + exception.StackTrace);
			}

			Write(level, errorInfo.ToString(), severity);
		}
        #endregion
        #endregion
		
        /// <summary>
        /// Maps to event log entry types Information, Warning and Error in the core Write.
        /// </summary>
        public enum Severity
		{
			Informational = 0,
			Warning,
            Error
		}
	}
}
