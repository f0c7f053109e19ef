/*
 * Writes an exception and each of its inner exceptions to the TracerX trace log at error level,
 * one entry per exception.
 */
#region Using
using System;
using BBS.TracerX;
#endregion

namespace SelneNiaCore
{
    #region ExceptionLogger class
    public class ExceptionLogger
    {
        #region Private fields
        static Logger logX = Logger.GetLogger("SelneNiaCore.ExceptionLogger");
        #endregion

        #region Constructor
        public ExceptionLogger()
        {
        }
        #endregion

        #region Public method Log
        /// <summary>
        /// Each entry holds type, message, stack trace and source. The method then calls itself
        /// with the inner exception labelled "Inner Exception", stopping when that is null, so a
        /// null ex writes nothing.
        /// </summary>
        public static void Log(string msg, Exception ex)
        {
            // Log to file
            if( ex != null )
            {
                logX.Error(msg + String.Format(": Type={0}\n{1}\n{2}\n{3}", ex.GetType().ToString(), ex.Message, ex.StackTrace, ex.Source));
                Log("Inner Exception", ex.InnerException);
            }
        }
        #endregion
    }
    #endregion
}
