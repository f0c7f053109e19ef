/*
 * Hands out one TracerX logger per LogSources value, created on the first request and reused for
 * every later request.
 */
using System;
using System.Collections.Specialized;

namespace SelneNia.Core
{
    public static class Log
    {
        public enum LogSources
        {
            ClientStartup,
            ClientShutdown,
            ServiceStartup,
            ServiceShutdown,
            DataAccess,
            ClientsServiceAccess,
            MultithreadManagement,
        }

        static Log()
        {
            LogWriters = new HybridDictionary();
        }

        private static readonly HybridDictionary LogWriters;

        public static BBS.TracerX.Logger X(LogSources source)
        {
            // The logger is named after the enum member, so DataAccess logs under "DataAccess".
            if (!LogWriters.Contains(source))
                LogWriters.Add(source, BBS.TracerX.Logger.GetLogger(Enum.GetName(typeof(LogSources), source)));

            return (BBS.TracerX.Logger)LogWriters[source];
        }
    }
}
