/*
 * Groups the application's exception types inside the static Err class. ErrException and the
 * service exceptions under it only pass their arguments to Exception. The analysis-and-defrag
 * family logs an error line through TracerX as each instance is created with a message.
 * CheckAndAddReturn shapes each logged part so that empty parts vanish and the others end in a
 * line break.
 */
using System;
using System.Runtime.Serialization;
using BBS.TracerX;

namespace SelneNia.Core {
    /// <summary>
    /// Specialized exceptions for handling situations in the SelneNiaCore domain.
    /// </summary>
    public static class Err {

        #region "Helpers"
        /// <summary>
        /// Null or whitespace-only text becomes empty, and anything else is trimmed and gets CRLF;
        /// for example, "  timeout " becomes "timeout\r\n".
        /// </summary>
        private static string CheckAndAddReturn(string toCheck) {
            if (null == toCheck) { return string.Empty; }

            toCheck = toCheck.Trim(); 
            if (0 == toCheck.Length) { return string.Empty; }

            return string.Format("{0}\r\n", toCheck);
        }
        #endregion

        private static readonly Logger logX = Logger.GetLogger("SelneNia.Core.Err");

        /// <summary>
        /// Provides a general exception base for the application's exceptions.
        /// </summary>
        [Serializable]
        public class ErrException : Exception {
            /// <summary>
            /// These constructors only forward to Exception, so nothing is logged for this type or
            /// for the service exceptions derived from it.
            /// </summary>
            public ErrException() { }
            public ErrException(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
            public ErrException(String message)
                : base(message) { }
            public ErrException(String message, Exception innerException)
                : base(message, innerException) { }
        }

        #region "Analysis & Defrag Exceptions"

        /// <summary>
        /// Provides a general exception for analysis and defrag failures
        /// </summary>    
        [Serializable]
        public class AnalysisDefragException : Exception {
            /// <summary>
            /// Logging happens at construction, not when the exception is thrown, so an instance
            /// that is created but never thrown is still logged. StackTrace is null until the
            /// exception is thrown, so that part is always empty here.
            /// </summary>
            public AnalysisDefragException(String message)
                : base(message) {
                logX.Error(string.Format("AnalysisDefragException: {0}{1}{2}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source)));
            }

            public AnalysisDefragException(String message, Exception inner)
                : base(message, inner) {
                // With an inner exception, its message, stack trace and source are appended; the
                // inner stack trace is present only if that exception was already thrown. The
                // parts run together, each ending with its own CRLF.
                logX.Error(string.Format("AnalysisDefragException: {0}{1}{2}{3}{4}{5}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Message),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.StackTrace),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Source)));
            }

            /// <summary>
            /// Instances rebuilt from serialized data are not logged.
            /// </summary>
            protected AnalysisDefragException(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        /// <summary>
        /// Provides a general exception for specifically sql failure
        /// </summary>
        public class AnalysisDefragSqlFailureException : AnalysisDefragException {
            /// <summary>
            /// The base constructor has already logged a line headed AnalysisDefragException, so
            /// each instance is logged twice: that line and this one.
            /// </summary>
            public AnalysisDefragSqlFailureException(String message)
                : base(message) {
                // Parts here are joined with \n on top of the CRLF that each non-empty part
                // carries, so empty parts leave blank lines.
                logX.Error(string.Format("AnalysisDefragSqlFailureException: {0}\n{1}\n{2}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source)));
            }

            public AnalysisDefragSqlFailureException(String message, Exception inner)
                : base(message, inner) {
                logX.Error(string.Format("AnalysisDefragSqlFailureException: {0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Message),
                    (null == inner) ? string.Empty :CheckAndAddReturn(inner.StackTrace),
                    (null == inner) ? string.Empty :CheckAndAddReturn(inner.Source)));
            }

            protected AnalysisDefragSqlFailureException(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        /// <summary>
        /// Provides a general exception for smo failure
        /// </summary>
        public class AnalysisDefragSmoFailureException : AnalysisDefragException {
            /// <summary>
            /// This type is logged twice, like the SQL failure type, with this type's name as the
            /// heading.
            /// </summary>
            public AnalysisDefragSmoFailureException(String message)
                : base(message) {
                logX.Error(string.Format("AnalysisDefragSmoFailureException: {0}\n{1}\n{2}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source)));
            }

            public AnalysisDefragSmoFailureException(String message, Exception inner)
                : base(message, inner) {
                logX.Error(string.Format("AnalysisDefragSmoFailureException: {0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Message),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.StackTrace),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Source)));
            }

            protected AnalysisDefragSmoFailureException(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }


        /// <summary>
        /// Provides a general exception for restrictions of execution window
        /// </summary>
        public class AnalysisDefragOutsideValidWindowException : AnalysisDefragException {
            /// <summary>
            /// This type is also logged twice, first by the base constructor and then here; only
            /// the heading differs.
            /// </summary>
            public AnalysisDefragOutsideValidWindowException(String message)
                : base(message) {
                logX.Error(string.Format("AnalysisDefragOutsideValidWindowException: {0}\n{1}\n{2}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source)));
            }

            public AnalysisDefragOutsideValidWindowException(String message, Exception inner)
                : base(message, inner) {
                logX.Error(string.Format("AnalysisDefragOutsideValidWindowException: {0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                    CheckAndAddReturn(message), CheckAndAddReturn(StackTrace), CheckAndAddReturn(Source),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Message),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.StackTrace),
                    (null == inner) ? string.Empty : CheckAndAddReturn(inner.Source)));
            }

            protected AnalysisDefragOutsideValidWindowException(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }


        #endregion "Analysis & Defrag Exceptions"


        #region "Service Exceptions"

        /// <summary>
        /// This static holder groups the service exceptions. They derive from ErrException, not
        /// AnalysisDefragException, so they log nothing.
        /// </summary>
        public static class ServiceExceptions {
            /// <summary>
            /// Provides a general exception for all service related exceptions.
            /// </summary>
            public class ErrServiceException : ErrException {
                public ErrServiceException(String message) : base(message) { }
                public ErrServiceException(String message, Exception innerException) : base(message, innerException) { }
                public ErrServiceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
                public ErrServiceException() : base() { }
            }

            /// <summary>
            /// Provides a specialize exception to mark that a ServiceController is now in invalid state.
            /// </summary>
            public class ServiceControllerInvalidException : ErrServiceException {
                /// <summary>
                /// ServiceControllerInvalidException adds no members; its type alone separates it
                /// from other ErrServiceException cases in a catch.
                /// </summary>
                public ServiceControllerInvalidException(String message, Exception innerException) : base(message, innerException) { }
                public ServiceControllerInvalidException() : base() { }
                public ServiceControllerInvalidException(SerializationInfo info, StreamingContext context) : base(info, context) { }
                public ServiceControllerInvalidException(String message) : base(message) { }
            }
        }
        #endregion "Service Exceptions"
    }
}
