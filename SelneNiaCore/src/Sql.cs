/*
 * Gathers SQL Server helpers: a level enum with text conversions, script text from resources, row
 * copying, identifier quoting, and two nested static classes. Validation checks the repository's
 * schema version and the caller's sysadmin role, leaving a readable reason in LastError. Conn
 * opens connections, by default against CoreGlobals.RepositoryConnectionString, and parses server
 * names out of connection strings. Callers own and must dispose every connection that New returns.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;
using BBS.TracerX;
using System;

namespace SelneNiaCore
{
    /// <summary>
    /// Specifics to interface with a Microsoft SQL Server
    /// </summary>
    public static class Sql
    {
        static Logger logX = Logger.GetLogger("SelneNia.Core.Sql");

        /// <summary>
        /// Values grow with depth, in steps of five from Server to Partition; None is set apart at
        /// 100.
        /// </summary>
        public enum Level : int
        {
            Server = 1,
            Database = 6,
            Table = 11,
            Index = 16,
            Partition = 21,
            None = 100,
        }

        /// <summary>
        /// Converts the SQL Level Number into a level name (Server, Database, Table etc)
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static string LevelToText(Level level)
        {
            // Enum.GetName returns null for a number with no member, such as (Level)2.
            return Enum.GetName(typeof(Level), level);
        }

        public static string GetOleDiagScript()
        {
            return SelneNiaCore.Properties.Resources.OleDiagnostic;
        }

        public static string GetEnableOleAutomationScript()
        {
            return SelneNiaCore.Properties.Resources.EnableOleAutomation;
        }

        /// <summary>
        /// Converts the SQL Level Name into a level number (Server.Level=1, Database.Level=6, Table.Level=11 etc)
        /// </summary>
        /// <param name="level">SQL Level to convert to a number</param>
        /// <returns>SQL Level Depth numeric value</returns>
        public static Level TextToLevel(string level)
        {
            // Short forms are matched case-insensitively, but Enum.Parse below is case-sensitive.
            // "DBS" therefore becomes Database, which is 6, while "database" throws
            // ArgumentException. A null level throws before parsing.
            if (level.ToLower() == "svr") level = "Server";
            if (level.ToLower() == "db" || level.ToLower() == "dbs") level = "Database";
            if (level.ToLower() == "tbl") level = "Table";
            if (level.ToLower() == "idx") level = "Index";

            Level enumLevel = (Level)Enum.Parse(typeof(Level), level);
            return enumLevel;
        }

        /// <summary>
        /// Copies all column values except the first one from the source row into the destination row.
        /// </summary>
        public static void CloneRow(DataRow source, DataRow destination)
        {
            // Column 0 is skipped; the destination must have at least as many columns as the
            // source.
            object[] values = (object[])source.ItemArray.Clone();
            for (int i = 1; i < values.Length; i++)
            {
                try
                {
                    // A constraint violation on one column is logged and that column is left
                    // unchanged, so the remaining columns are still copied.
                    destination[i] = values[i];
                }
                catch (InvalidConstraintException ex)
                {
                    logX.Warn(string.Format("SelneNia.Core.Sql.CloneRow: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source));
                }
            }
        }

        /// <summary>
        /// Wraps a database name in brackets, escaping any closing brackets it contains.
        /// </summary>
        public static string CreateSafeDatabaseName(string dbName)
        {
            StringBuilder safeName = new StringBuilder("[");
            // Closing brackets are doubled: "a]b" becomes "[a]]b]". A null name throws.
            safeName.Append(dbName.Replace("]", "]]"));
            safeName.Append("]");
            return safeName.ToString();
        }

        public static class Validation
        {
            static Logger logX = Logger.GetLogger("SelneNia.Core.Validation");

            /// <summary>
            /// Shared by every caller and overwritten by each CheckSchemaVersion call: empty after
            /// success, otherwise the reason for the last failure.
            /// </summary>
            public static string LastError = string.Empty;

            public static bool CheckSQLPrivileges()
            {
                using (logX.InfoCall())
                {
                    if (!IsCurrentUserSysadmin())
                    {
                        // The exception is built only to log its message and is not thrown; the
                        // caller just receives false.
                        Exception ex = new Exception("User is not a system administrator.");
                        logX.Error(string.Format("SelneNia.Core.Validation.CheckSQLPrivileges: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source));
                        return false;
                    }
                    else
                    {
                        logX.Info("SelneNia.Core.Validation.CheckSQLPrivileges: Succeeded.");
                    }
                }
                return true;
            }

            /// <summary>
            /// Queries IS_SRVROLEMEMBER on the repository connection, which returns 1, 0 or NULL;
            /// only 1 gives true. NULL is treated as 0. Any error, such as a failed connection or
            /// cast, is logged as "not a sysadmin" and yields false.
            /// </summary>
            public static bool IsCurrentUserSysadmin()
            {
                bool result = false;

                try
                {
                    using (SqlConnection cnn = Sql.Conn.New())
                    {
                        String sql = "SELECT IS_SRVROLEMEMBER ('sysadmin')";
                        logX.Info("SelneNia.Core.Validation.IsCurrentUserSysadmin: Attempt Connection to Repository using: ", cnn.DataSource);

                        using (SqlCommand cmd = new SqlCommand(sql, cnn))
                        {
                            logX.Info("SelneNia.Core.Validation.IsCurrentUserSysadmin: Connected to Repository");

                            int sa;
                            Object returnValue = cmd.ExecuteScalar();
                            if (returnValue is System.DBNull)
                            {
                                sa = 0;
                            }
                            else
                            {
                                sa = (int)returnValue;
                            }
                            if (sa == 1) result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string WarnMessage = string.Format("SelneNia.Core.Validation.IsCurrentUserSysadmin: User {0}\\{1} is not a sysadmin.", Environment.UserDomainName, Environment.UserName);
                    logX.Warn(WarnMessage);
                    logX.Error("SelneNia.Core.Validation.IsCurrentUserSysadmin: Error: ", ex.Message);
                }
                return result;
            }

            public static bool CheckSchemaVersion(string instance)
            {
                string cs;
                int SchemaVersion;
                try
                {
                    // Builds its own connection string for the given instance and the
                    // SelneNiaRepository database, so the check does not depend on
                    // CoreGlobals.RepositoryConnectionString.
                    cs = SelneNiaCore.DAL.SQLHelpers.CreateRepositoryConnectionString(
                        instance, "SelneNiaRepository");
                    logX.Debug("Connection: " + instance);

                    SchemaVersion = SelneNiaCore.DAL.GeneralDal.SelectSchemaVersion(cs);
                    logX.Debug(string.Format("Schema Version: CC {0}  Rep {1}",
                            310,
                            SchemaVersion));
                    // Only version 310 is accepted; older and newer repositories get different
                    // messages in LastError.
                    if (SchemaVersion == 310)
                    {
                        LastError = string.Empty;
                        return true;
                    }
                    else
                    {
                        if (SchemaVersion < 310)
                        {
                            LastError = "The specified SelneNia Repository is from an older version of SQL defrag manager. To manage this Repository, you will need a Management Console from the same release that created the Repository database to manage the specified Repository.";
                        }
                        else
                        {
                            LastError = "The specified SelneNia Repository is from a newer version of SQL defrag manager. You will need an updated version of the Console to manage this Repository.";
                        }
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                    // The inner message is appended directly, with no separator.
                    if (ex.InnerException != null) msg += ex.InnerException.Message;
                    logX.Debug("Failed openingConnection: " + msg);
                    LastError = msg;
                    return false;
                }
            }
        }

        public static class Conn
        {
            static Logger logX;
            /// <summary>
            /// Changed only through IsConnected or the handler below; New does not update it.
            /// </summary>
            static bool isConnected = false;

            static Conn()
            {
                logX = Logger.GetLogger("SelneNia.Core.Conn");
            }

            private static void Evt_RepositoryConnected_Received(bool connected)
            {
                IsConnected = connected;
            }

            public static bool IsConnected
            {
                get { return isConnected; }
                set { isConnected = value; }
            }

            public static void CreateConn()
            {
            }

            /// <summary>
            /// Opens before returning, so failures surface here; the caller must close or dispose
            /// the result.
            /// </summary>
            public static SqlConnection New()
            {
                return New(CoreGlobals.RepositoryConnectionString);
            }

            public static SqlConnection New(string connectionString)
            {
                SqlConnection _cnn = new SqlConnection(connectionString);
                _cnn.Open();

                return _cnn;
            }

            public static void Close(SqlConnection toClose)
            {
                // Closing happens only from the Open state; other states are left untouched.
                if (toClose.State == ConnectionState.Open)
                    toClose.Close();
            }

            /// <summary>
            /// Returns the host part of the first "Data Source" or "server" entry: "Data
            /// Source=HOST\INST;Initial Catalog=x" gives "HOST". Matching is by prefix, so
            /// "Server=" is also accepted. Spaces are not trimmed, so "Data Source = HOST" gives "
            /// HOST". A matching entry with no '=' throws. When no entry matches, it returns an
            /// empty string.
            /// </summary>
            public static string GetServerName(string fromConnectionString)
            {
                string Source = fromConnectionString;
                char splitter = ';';
                string[] items = Source.Split(splitter);
                foreach (string item in items)
                {
                    if (item.StartsWith("Data Source", StringComparison.OrdinalIgnoreCase) || item.StartsWith("server", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] serverParts = item.Split('=');
                        string serverName = serverParts[1];
                        if (serverName.Contains("\\"))
                        {
                            string[] serverNameParts = serverName.Split('\\');
                            serverName = serverNameParts[0];
                        }
                        return serverName;
                    }
                }
                logX.Warn(string.Format("SelneNia.Core.Conn.GetServerName: Could not parse server name from '{0}'.", fromConnectionString));
                return string.Empty;
            }
        }
    }
}
