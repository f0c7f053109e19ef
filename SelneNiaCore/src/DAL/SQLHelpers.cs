/*
 * Shared static helpers for building SQL Server connection strings and SQL literal text, opening
 * connections and reading nullable columns. Connection strings for monitored servers get their
 * credentials from GetCredentials, which looks them up per server in SDTICache unless
 * StartCredentialOverride has stored one fixed set; StopCredentialOverride returns to the cache.
 * The override lives in static fields, so it applies to every caller in the process until it is
 * stopped. The reader and DataRow getters map database NULL to fixed defaults. The Create* methods
 * turn values into literals for SQL built as text, as SDTIDal does.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SelneNiaCore.DAL
{
	public class SQLHelpers
	{
        /// <summary>
        /// Selects the credential source: true reads SDTICache, false returns the three fields
        /// below for every server.
        /// </summary>
        private static bool _UseCacheLookup = true;
        private static int _AuthenticationType;
        private static string _LoginName;
        private static string _Password;

		/// <summary>
		/// From here until StopCredentialOverride, every connection string built by
		/// CreateConnectionString or CreateAsyncConnectionString uses these credentials, whatever
		/// the server.
		/// </summary>
		public static void StartCredentialOverride(int authenticationType, string loginName, string password )
		{
			_UseCacheLookup = false;
			_AuthenticationType = authenticationType;
			_LoginName = loginName;
			_Password = password;
		}

		/// <summary>
		/// Only flips the flag back; the stored credentials stay in the fields until the next
		/// override replaces them.
		/// </summary>
		public static void StopCredentialOverride()
		{
			_UseCacheLookup = true;
		}

		/// <summary>
		/// Always uses Windows integrated security and never consults the credential source.
		/// Example: server "srv" and database "my;db" give server=srv;database="my;db";Integrated
		/// Security=SSPI;... because the semicolon forces quoting.
		/// </summary>
		public static string CreateRepositoryConnectionString(string server, string database)
		{
			string dbstring = SQLHelpers.CreateSafeDatabaseNameForConnectionString(database);
			string connstring = string.Format("server={0}{1}{2};Integrated Security=SSPI;" + 
				"Connect Timeout=30;Packet Size=8000;Application Name='{3}';",
				server, 
				string.IsNullOrEmpty(dbstring)? "":";database=",
				string.IsNullOrEmpty(dbstring)? "":dbstring,
				CoreGlobals.SqlApplicationName
				);
			return connstring;
		}    
		/// <summary>
		/// An empty or null database leaves out the database key entirely, so the server's default
		/// database is used.
		/// </summary>
		public static string CreateConnectionString(string server, string database)
		{
			string dbstring = SQLHelpers.CreateSafeDatabaseNameForConnectionString(database);
            string credstring = GetCredentialsString(server);
			string connstring = string.Format("server={0}{1}{2};{3};" + 
				"Connect Timeout=30;Packet Size=8000;Application Name='{4}';",
				server, 
				string.IsNullOrEmpty(dbstring)? "":";database=",
				string.IsNullOrEmpty(dbstring)? "":dbstring,
				credstring, 
				CoreGlobals.SqlApplicationName
				);
			return connstring;
		}    
		/// <summary>
		/// Same as CreateConnectionString with Async=true appended, for connections that run
		/// asynchronous commands.
		/// </summary>
		public static string CreateAsyncConnectionString(string server, string database)
		{
			string dbstring = SQLHelpers.CreateSafeDatabaseNameForConnectionString(database);
            string credstring = GetCredentialsString(server);
			string connstring = string.Format("server={0}{1}{2};{3};" + 
				"Connect Timeout=30;Packet Size=8000;Application Name='{4}';Async=true;",
				server, 
				string.IsNullOrEmpty(dbstring)? "":";database=",
				string.IsNullOrEmpty(dbstring)? "":dbstring,
				credstring, 
				CoreGlobals.SqlApplicationName
				);
			return connstring;
		}    

        /// <summary>
        /// Authentication type 0 gives integrated security. Any other value gives a quoted User ID
        /// and Password with embedded double quotes doubled, e.g. password a"b becomes
        /// Password="a""b", and a null login or password becomes "".
        /// </summary>
        private static string GetCredentialsString(string server)
        {
            int authenticationType = 0;
            string loginName;
            string password;

            GetCredentials(server, out authenticationType, out loginName, out password);
            
            string credstring;
            if(authenticationType == 0)
            {
                credstring = "Integrated Security=SSPI";
            }
            else
            {
                credstring = string.Format("User ID=\"{0}\";Password=\"{1}\"",
                    (loginName ?? "").Replace("\"", "\"\""),
                    (password ?? "").Replace("\"", "\"\""));
            }

            return credstring;
        }

		/// <summary>
		/// Sets the out values to 0 and "" first, so they are assigned before either source fills
		/// them.
		/// </summary>
		public static void GetCredentials(string server, out int authenticationType, out string loginName, out string password)
		{
            authenticationType = 0;
            loginName = "";
            password = "";

            if(_UseCacheLookup)
            {
                SDTICache.GetCredentialsFromCache(server, out authenticationType, out loginName, out password);
            }
            else
            {
                authenticationType = _AuthenticationType;
                loginName = _LoginName;
                password = _Password;
            }
		}

		/// <summary>
		/// Returns an already opened connection; the caller owns it and must dispose it.
		/// </summary>
		public static SqlConnection GetConnection(string server, string database)
		{
			SqlConnection conn = new SqlConnection(CreateConnectionString(server, database));
			conn.Open();
			return conn;
		}

		public static SqlConnection GetAsyncConnection(string server, string database)
		{
			SqlConnection conn = new SqlConnection(CreateAsyncConnectionString(server, database));
			conn.Open();
			return conn;
		}

		/// <summary>
		/// Leaves an open connection alone, closes a broken one and reopens it, and opens a closed
		/// one. Other states, such as Connecting or Executing, are left untouched.
		/// </summary>
		public static void CheckConnection(SqlConnection conn)
		{
			if(conn.State == ConnectionState.Open)
			{
				return;
			}
			else if(conn.State == ConnectionState.Broken)
			{
				conn.Close();
			}
			if(conn.State == ConnectionState.Closed)
			{
				conn.Open();
			}
		}

		/// <summary>
		/// Opens a connection with the resolved credentials, fills a new DataSet with every result
		/// set of the query and disposes the connection before returning.
		/// </summary>
		public static DataSet QuickQuery(string server, string database, string query)
		{
			DataSet ds = new DataSet();
			using(SqlConnection conn = SQLHelpers.GetConnection(server, database))
			{
				using(SqlDataAdapter da = new SqlDataAdapter(query, conn))
				{
					da.Fill(ds);
				}
			}
			return ds;
		}

		/// <summary>
		/// NULL gives -1 here, unlike the other numeric getters, which give 0.
		/// </summary>
		public static int ByteToInt(SqlDataReader rdr, int index)
		{
			int value = -1;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetByte(index);
			}
			return value;
		}

		/// <summary>
		/// Any non-zero byte is true; NULL is false.
		/// </summary>
		public static bool ByteToBool(SqlDataReader rdr, int index)
		{
			bool value = false;
			if(!rdr.IsDBNull(index))
			{
				if(rdr.GetByte(index) != 0)
				{
					value = true;
				}
				else
				{
					value = false;
				}
			}
			return value;
		}

		/// <summary>
		/// NULL becomes "", so callers never receive null from this getter.
		/// </summary>
		public static string GetString(SqlDataReader rdr, int index)
		{
			string value;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetString(index);
			}
			else
			{
				value = "";
			}
			return value;
		}

		/// <summary>
		/// GetString never returns null, so the result is always a quoted literal and never the
		/// bare word null.
		/// </summary>
		public static string GetSafeString(SqlDataReader rdr, int index)
		{
			return CreateSafeString(GetString(rdr, index));
		}

		/// <summary>
		/// NULL becomes DateTime.MinValue, which CreateSafeDateTime and CreateDateTimeForStoredProc
		/// write back out as null.
		/// </summary>
		public static DateTime GetDateTime(SqlDataReader rdr, int index)
		{
			DateTime value;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetDateTime(index);
			}
			else
			{
				value = DateTime.MinValue;
			}
			return value;
		}

		public static double GetDouble(SqlDataReader rdr, int index)
		{
			double value;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetDouble(index);
			}
			else
			{
				value = 0.0;
			}
			return value;
		}

		public static long GetInt64(SqlDataReader rdr, int index)
		{
			long value;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetInt64(index);
			}
			else
			{
				value = 0;
			}
			return value;
		}

		public static byte GetByte(SqlDataReader rdr, int index)
		{
			if(!rdr.IsDBNull(index))
			{
				return rdr.GetByte(index);
			}
			return 0;
		}

		public static bool GetBoolean(SqlDataReader rdr, int index)
		{
			return (rdr.IsDBNull(index))? false:rdr.GetBoolean(index);
		}

		public static int GetInt32(SqlDataReader rdr, string col)
		{
			return GetInt32(rdr, rdr.GetOrdinal(col));
		}
		public static int GetInt32(SqlDataReader rdr, int index)
		{
			int value;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetInt32(index);
			}
			else
			{
				value = 0;
			}
			return value;
		}

		public static int GetInt16(SqlDataReader rdr, int index)
		{
			int value;
			if(!rdr.IsDBNull(index))
			{
				value = rdr.GetInt16(index);
			}
			else
			{
				value = 0;
			}
			return value;
		}

		/// <summary>
		/// The DataRow getters map NULL to "", 0 or DateTime.MinValue and otherwise cast the cell
		/// directly, so a column of another type throws InvalidCastException.
		/// </summary>
		public static string GetRowString(DataRow row, string colName)
		{
			if(row.IsNull(colName))
				return "";

			return (string)row[colName];
		}

		public static int GetRowInt32(DataRow row, int colNdx)
		{
			if(row.IsNull(colNdx))
				return 0;

			return (int)row[colNdx];
		}

		public static DateTime GetRowDateTime(DataRow row, int colNdx)
		{
			if(row.IsNull(colNdx))
				return DateTime.MinValue;

			return (DateTime)row[colNdx];
		}

		public static string GetRowString(DataRow row, int colNdx)
		{
			if(row.IsNull(colNdx))
				return "";

			return (string)row[colNdx];
		}

		public static int GetRowInt32(DataRow row, string colName)
		{
			if(row.IsNull(colName))
				return 0;

			return (int)row[colName];
		}

		public static DateTime GetRowDateTime(DataRow row, string colName)
		{
			if(row.IsNull(colName))
				return DateTime.MinValue;

			return (DateTime)row[colName];
		}

		/// <summary>
		/// Any failure of the query is swallowed and yields null.
		/// </summary>
		public static string GetSqlVersionString(SqlConnection conn)
		{
			string rval = null;
			try
			{
				using(SqlCommand cmd = new SqlCommand("SELECT @@VERSION", conn))
				{
					rval = (string)cmd.ExecuteScalar();
				}
			}
			catch
			{
			}
			return rval;

		}
		/// <summary>
		/// Returns 0 when the version text could not be read.
		/// </summary>
		public static int GetSqlVersion(SqlConnection conn)
		{
			string verstring = GetSqlVersionString(conn);
			if(verstring == null)
				return 0;
			return GetSqlVersion(verstring);
		}

		/// <summary>
		/// Takes the digits between the first "- " and the next "." after it: "abc - 12.3" gives
		/// 12. A missing marker, or text that does not parse as an integer, gives 0.
		/// </summary>
		public static int GetSqlVersion(string versionString)
		{
			int version = 0;
			try
			{
				version = 0;
				string value;
				int ops = versionString.IndexOf("- ");
				if(ops == -1) return 0;
				ops = ops + 2;
				int ope = versionString.IndexOf(".", ops);
				if(ope == -1) return 0;
				value = versionString.Substring(ops, ope-ops);
				version = (int.Parse(value));
			}
			catch
			{
				version = 0;
			}
			return version;
		}

		public static string CreateSafeString(string propName)
		{
			return CreateSafeString(propName, int.MaxValue);
		}
		/// <summary>
		/// Doubles single quotes and wraps the result in quotes; a null input gives the unquoted
		/// word null. The limit counts the escaped text, and when the last kept character is a
		/// quote one or two are dropped. Example: ab'cd escapes to ab''cd, and limit 4 sees a quote
		/// at index 3, then 2, so the cut keeps "ab".
		/// </summary>
		public static string CreateSafeString(string propName, int limit)
		{
			StringBuilder buf;
			if(propName == null)
			{
				buf = new StringBuilder("null");
			}
			else
			{
				buf = new StringBuilder("'");
				string tmp = propName.Replace("'", "''");
				if(tmp.Length > limit)
				{
					if(tmp[limit-1] == '\'')
					{
						limit--;
						if(tmp[limit-1] == '\'')
						{
							limit--;
						}
					}
					tmp = tmp.Remove(limit, tmp.Length-limit);
				}
				buf.Append(tmp);
				buf.Append("'");
			}
			return buf.ToString();
		}
 
		public static string CreateSafeDateTimeString(DateTime timestamp)
		{
			return CreateSafeDateTimeString(timestamp, true);
		}
		/// <summary>
		/// With includeQuotes false, the stored-procedure form is returned with its single quotes
		/// trimmed. A MinValue timestamp gives null either way.
		/// </summary>
		public static string CreateSafeDateTimeString(DateTime timestamp, bool includeQuotes)
		{
			if(!includeQuotes)
			{
				return SQLHelpers.CreateDateTimeForStoredProc(timestamp).Trim('\'');
			}
			return SQLHelpers.CreateSafeDateTime(timestamp);
		}

		/// <summary>
		/// Builds a CONVERT(DATETIME, ..., 121) expression. Only milliseconds are padded, to three
		/// digits; month 3 is written as "3", not "03".
		/// </summary>
		public static string CreateSafeDateTime(DateTime timestamp)
		{
			string buf;
			if(timestamp == DateTime.MinValue)
			{
				buf = "null";
			}
			else
			{
				buf = string.Format("CONVERT(DATETIME, '{0}-{1}-{2} {3}:{4}:{5}.{6:000}',121)",
					timestamp.Year,
					timestamp.Month,
					timestamp.Day,
					timestamp.Hour,
					timestamp.Minute,
					timestamp.Second,
					timestamp.Millisecond
					);
			}
			return buf;
		}

		/// <summary>
		/// Same text as CreateSafeDateTime, as a plain quoted literal without CONVERT.
		/// </summary>
		public static string CreateDateTimeForStoredProc(DateTime timestamp)
		{
			string buf;
			if(timestamp == DateTime.MinValue)
			{
				buf = "null";
			}
			else
			{
				buf = string.Format("'{0}-{1}-{2} {3}:{4}:{5}.{6:000}'",
					timestamp.Year,
					timestamp.Month,
					timestamp.Day,
					timestamp.Hour,
					timestamp.Minute,
					timestamp.Second,
					timestamp.Millisecond
					);
			}
			return buf;
		}

		/// <summary>
		/// Wraps the name in square brackets with each ] doubled, e.g. a]b becomes [a]]b].
		/// </summary>
		public static string CreateBracketedString(string dbName)
		{
			StringBuilder buf = new StringBuilder("[");
			buf.Append(dbName.Replace("]", "]]"));
			buf.Append("]");
			return buf.ToString();
		}

		/// <summary>
		/// Null or empty is returned unchanged, which the connection string builders read as "no
		/// database".
		/// </summary>
		public static string CreateSafeDatabaseNameForConnectionString(string dbName)
		{
			if(dbName == null || dbName.Length == 0)
			{
				return dbName;
			}
			string separator = "\"";
			bool hasStartOrEndSpaces = false;
			// The hasStartOrEndSpaces flag is also set by a semicolon anywhere in the name. In
			// those cases the name is wrapped in double quotes with embedded double quotes
			// doubled; otherwise it is returned as is.
			if(-1 != dbName.IndexOf(";") ||
				dbName[0] == ' ' ||
				dbName[dbName.Length-1] == ' ')
			{
				hasStartOrEndSpaces = true;
			}
			if(hasStartOrEndSpaces)
			{
				dbName = dbName.Replace(separator, @"""""");
				dbName = separator + dbName + separator;
			}

			return dbName;
		}
	}
}
