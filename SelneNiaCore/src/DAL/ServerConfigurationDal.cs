/*
 * Keeps, per SDTI id, the result of an automation test query run against that id's server, caching
 * results in a static list backed by a repository table. The first IsAutomationSupported or
 * GetAutomationTestResult call loads every stored row into _configRecs. A lookup that misses runs
 * the test query through BuildConfigRecord, adds the outcome to the cache and inserts it into the
 * repository. Delete removes an entry from both places, which ReTestAutmoation uses to force a new
 * test; ServerConfigurationRecords is the cached list and ServerConfigurationRecord one id/result
 * pair.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using SelneNiaCore;

namespace SelneNiaCore.DAL
{
	public class ServerConfigurationDal
	{
		
		#region Procedure Name Contants
		
		private const string GET_AllServerConfiguration = "p_GetAllServerConfiguration";
		private const string INSERT_ServerConfiguration = "p_InsertServerConfiguration";
		private const string DELETE_ServerConfiguration = "p_DeleteServerConfiguration";
		
		#endregion Procedure Name Contants
		
		

		#region Methods

		/// <summary>
		/// Null until the first lookup loads it, then shared by all callers and changed only by
		/// BuildConfigRecord and Delete. Nothing here reloads it, so repository rows written
		/// elsewhere after loading are not seen.
		/// </summary>
		private static ServerConfigurationRecords _configRecs;

		/// <summary>
		/// Returns true only when the cached or freshly tested result equals "success" exactly,
		/// using an ordinal, case-sensitive comparison. A server that cannot be tested, or any
		/// exception (which is logged), gives false.
		/// </summary>
		public static bool IsAutomationSupported(int idSDTI)
		{
			try
			{
				// do we have this result in cache?
				ServerConfigurationRecord configRec = null;
				if (_configRecs == null)
					_configRecs = GetAllServerConfiguration();	// first time access

				configRec = _configRecs.Get(idSDTI);
				if (configRec == null)
				{
					// determine state
					configRec = BuildConfigRecord(idSDTI);
					if (configRec == null)
						return false;
				}

				return "success" == configRec.AutomationTestResult;
			}
			catch (Exception ex)
			{
				ExceptionLogger.Log("IsAutomationSupported", ex);
			}
			return false;
		}

		/// <summary>
		/// Follows the same cache-then-test path as IsAutomationSupported but returns the raw
		/// result string; a failed test or a logged exception gives an empty string.
		/// </summary>
		public static string GetAutomationTestResult(int idSDTI)
		{
			try
			{
				// do we have this result in cache?
				ServerConfigurationRecord configRec = null;
				if (_configRecs == null)
					_configRecs = GetAllServerConfiguration();	// first time access

				configRec = _configRecs.Get(idSDTI);
				if (configRec == null)
				{
					// determine state
					configRec = BuildConfigRecord(idSDTI);
					if (configRec == null)
						return "";
				}

				return configRec.AutomationTestResult;
			}
			catch (Exception ex)
			{
				ExceptionLogger.Log("GetAutomationTestResult", ex);
			}
			return "";
		}

        /// <summary>
        /// Delete clears both the cache entry and the repository row, so the following lookup
        /// misses and runs a new test. Delete is outside any try, so its exceptions reach the
        /// caller.
        /// </summary>
        public static bool ReTestAutmoation(int idSDTI)
        {
            // we have to remove it from the cache so a re-test can occur. Within
            // IsAutomationSupported it calls GetAllServerConfiguration if null.
            Delete(idSDTI);
            return IsAutomationSupported(idSDTI);
        }

        /// <summary>
        /// server.Name is used for the test; any non-string scalar, such as null after a logged
        /// failure, DBNull or a number, becomes string.Empty.
        /// </summary>
        public static string GetAutomationTestResult(Server server)
        {
            object result = GetAutomationTestResult(server.Name);
            if (result is string)
                return (string)result;
            return string.Empty;
        }

        /// <summary>
        /// Runs the TestAutomation resource text as a plain-text command against the named server
        /// and returns the first column of the first row. On any exception it logs the error with
        /// the server name and returns null.
        /// </summary>
        private static object GetAutomationTestResult(string server)
        {
            try
            {
                using (SqlConnection cnn = SQLHelpers.GetConnection(server, null))
                {
                    using (SqlCommand cmd = new SqlCommand(Properties.Resources.TestAutomation, cnn))
                    {
                        cmd.CommandType = CommandType.Text;	//ok
                        cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                        return cmd.ExecuteScalar();
                    }
                }
            } catch (Exception ex){ ExceptionLogger.Log(string.Format("GetAutomationTestResult({0}) ",server), ex);	}

            return null;
        }

		/// <summary>
		/// Only a string result produces a record; null, DBNull or other types return null, and
		/// nothing is cached or stored.
		/// </summary>
		public static ServerConfigurationRecord BuildConfigRecord(int idSDTI)
		{
			ServerConfigurationRecord serverConfig = null;
            object result = GetAutomationTestResult(SDTICache.GetServerName(idSDTI));
            if (result is string)
                serverConfig = new ServerConfigurationRecord(idSDTI, (string)result);
			if (serverConfig != null)
			{
				// user any chance to cache
				try
				{
					// Adds to the cache only if it is already loaded; otherwise the row inserted
					// next is picked up when the cache is first loaded. If Insert throws after the
					// Add, the cache holds the record but the repository does not; the failure is
					// logged and the record is still returned.
					if (_configRecs != null)
						_configRecs.Add(serverConfig);
					Insert(serverConfig);       // have to do plain insert no repository up.
				} catch (Exception ex){ ExceptionLogger.Log("Insert(rec)", ex);	}
			}

			return serverConfig;
		}

		/// <summary>
		/// Writes to the repository named by CoreGlobals.RepositoryConnectionString; a null value
		/// there throws ArgumentNullException in the next overload.
		/// </summary>
		public static int Insert(ServerConfigurationRecord rec)
		{
			return ServerConfigurationDal.Insert(rec, CoreGlobals.RepositoryConnectionString);
		}

        public static int Insert(ServerConfigurationRecord rec, string connectionString)
        {
			if (connectionString == null) 
				throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return ServerConfigurationDal.Insert(rec, conn);
			}
		}

		public static int Insert(ServerConfigurationRecord rec, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);
			
			using (SqlCommand cmd = new SqlCommand(INSERT_ServerConfiguration, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
			
				rec.BuildInsertParms(cmd);
				
				return cmd.ExecuteNonQuery();
			}
		}
		
        public static int Delete(int idSDTI)
        {
            return ServerConfigurationDal.Delete(idSDTI, CoreGlobals.RepositoryConnectionString);			
		}
		
        public static int Delete(int idSDTI, string connectionString)
        {
			if (connectionString == null) 
				throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return ServerConfigurationDal.Delete(idSDTI, conn);
			}
		}
		
        public static int Delete(int idSDTI, SqlConnection connection)
        {
			GeneralDal.ValidateConnection(connection);

			// The cache entry is removed before the procedure runs, so it is gone even if the
			// delete command then fails, and the next lookup tests the server again.
			if (_configRecs != null)
				_configRecs.Remove(idSDTI);
				
			using (SqlCommand cmd = new SqlCommand(DELETE_ServerConfiguration, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
			
				cmd.Parameters.Add("@idSDTI", SqlDbType.Int).Value = idSDTI;

				return cmd.ExecuteNonQuery();
			}
		}

		#region GetAll Methods

        public static ServerConfigurationRecords GetAllServerConfiguration()
        {
			// Also rejects an empty repository string, unlike the other overloads, which reject
			// only null; the exception is named connectionString although no parameter has that
			// name.
			if (String.IsNullOrEmpty(CoreGlobals.RepositoryConnectionString)) 
				throw new ArgumentNullException("connectionString");

            using (SqlConnection conn = new SqlConnection(CoreGlobals.RepositoryConnectionString))
			{
				conn.Open();
				return GetAllServerConfiguration(conn);
			}
		}

		public static ServerConfigurationRecords GetAllServerConfiguration(SqlConnection connection)
		{
			// Builds a new list on every call, with one record per row, each read by
			// ServerConfigurationRecord's reader constructor.
			ServerConfigurationRecords rc = new ServerConfigurationRecords();
			GeneralDal.ValidateConnection(connection);
			
			using (SqlCommand cmd = new SqlCommand(ServerConfigurationDal.GET_AllServerConfiguration, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						rc.Add(new ServerConfigurationRecord(reader));
				}
			}
			
			return rc;
		}
		#endregion GetAll Methods
		#endregion Methods
	}

	/// <summary>
	/// Lookups scan the list linearly and match on SDTI. The list itself allows duplicates, but
	/// Get, Remove and Contains act on the first match only.
	/// </summary>
	public class ServerConfigurationRecords : List<ServerConfigurationRecord>
	{
		public ServerConfigurationRecord Get(int idSDTI)
		{
			foreach (ServerConfigurationRecord rec in this)
			{
				if (idSDTI == rec.SDTI)
					return rec;
			}
			return null;
		}


		public bool Remove(int idSDTI)
		{
			foreach (ServerConfigurationRecord rec in this)
			{
				if (idSDTI == rec.SDTI)
				{
					// Resolves to List<T>.Remove(T). Returning right away matters, because moving
					// the foreach on after changing the list would throw
					// InvalidOperationException.
					Remove(rec);
					return true;
				}
			}
			return false;
		}

		public bool Contains(int idSDTI)
		{
			foreach (ServerConfigurationRecord rec in this)
			{
				if (idSDTI == rec.SDTI)
					return true;
			}
			return false;
		}

    }

	public class ServerConfigurationRecord
	{
		private int _idSDTI;
        private string _automationTestResult;

        /// <summary>
        /// Being private, it leaves records to be made only from an id and result or from a reader
        /// row.
        /// </summary>
        private ServerConfigurationRecord() {}

        public ServerConfigurationRecord(int idSDTI, string automationTestResult)
		{
			_idSDTI = idSDTI;
			_automationTestResult = automationTestResult;
		}

		/// <summary>
		/// Reads column 0 as the id and column 1 as the result, so the get-all procedure's first
		/// two columns must come in that order.
		/// </summary>
		public ServerConfigurationRecord(SqlDataReader reader)
		{
			int index = 0;

			_idSDTI = SQLHelpers.GetInt32(reader, index++);
			_automationTestResult = SQLHelpers.GetString(reader, index++);
		}

		public void BuildInsertParms(SqlCommand command)
		{
			command.Parameters.Add("@idSDTI", SqlDbType.Int).Value = _idSDTI;
			command.Parameters.Add("@automationTestResult", SqlDbType.NVarChar).Value = _automationTestResult;
		}

		#region Properties

		public string AutomationTestResult
		{
			get { return _automationTestResult; }
			set { _automationTestResult = value; }
		}

		/// <summary>
		/// Read-only, so a record's id cannot change while it sits in the cached list that Get,
		/// Remove and Contains search by id.
		/// </summary>
		public int SDTI
		{
			get { return _idSDTI; }
		}

		#endregion
	}

}
