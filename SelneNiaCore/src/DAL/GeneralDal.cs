/*
 * Shared data-access helpers. ValidateConnection is the precondition check each SqlConnection
 * overload in these DAL classes calls. The other methods use stored procedures to read the single
 * configuration row, update its server value, read the schema version and reserve ID blocks. As
 * elsewhere, each connection-string overload opens a connection, delegates and disposes it, and
 * the SqlConnection overload needs an already open connection. The two ID-block overloads that
 * take a connection are private, so callers reach them only with a connection string.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
	public class GeneralDal
	{
		#region Proc Constants
	
		private const string SELECT_Configuration = "p_SelectConfiguration";
		private const string SELECT_SchemaVersion = "p_SelectSchemaVersion";
		private const string ProcGetSDTIIDBlock = "p_GetSDTIIDBlock";
		private const string ProcGetAnalysisStateIDBlock = "p_GetAnalysisStateIDBlock";
		private const string UPDATE_Configuration = "p_UpdateConfigurationServer";

		#endregion Proc Constants


        #region Helpers

        /// <summary>
        /// Throws ArgumentNullException for null and a plain Exception for any state other than
        /// Open, such as Closed, Connecting or Broken. It never opens the connection itself.
        /// </summary>
        internal static void ValidateConnection(SqlConnection connection)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (connection.State != ConnectionState.Open) throw new Exception("SqlConnection object is not opened.");
        }

        #endregion Helpers

		#region Methods

		public static SelneNiaConfiguration SelectConfiguration(string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return GeneralDal.SelectConfiguration(conn);
			}
		}
		
		/// <summary>
		/// Returns null when the procedure yields no row; only the first row is read, and any later
		/// rows are ignored.
		/// </summary>
		public static SelneNiaConfiguration SelectConfiguration(SqlConnection connection)
		{
			SelneNiaConfiguration rc = null;
			ValidateConnection(connection);
			
			using (SqlCommand cmd = new SqlCommand(GeneralDal.SELECT_Configuration, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						rc = new SelneNiaConfiguration();
							
						// Columns are read by position, 0 to 7, so this order must match the
						// procedure's select list exactly; adding a column in the middle shifts
						// every later field.
						int index = 0;
						rc.LastModified = SQLHelpers.GetDateTime(reader, index++);
						rc.ServerPort = SQLHelpers.GetInt32(reader, index++);
                        rc.Server = SQLHelpers.GetString(reader, index++);
						rc.SchemaVersion = SQLHelpers.GetInt32(reader, index++);
						rc.LicenseKey = SQLHelpers.GetString(reader, index++);
						rc.SDTIWatermark = SQLHelpers.GetInt32(reader, index++);
						rc.AnalysisStateWatermark = SQLHelpers.GetInt32(reader, index++);
                        rc.AutoDiscover = SQLHelpers.GetDateTime(reader, index++);
					}
				}
			}
			
			return rc;
		}

        public static int UpdateConfigurationServer(string server, string connectionString)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return UpdateConfigurationServer(server, conn);
            }
        }
        public static int UpdateConfigurationServer(string server, SqlConnection connection)
        {
            ValidateConnection(connection);

            using (SqlCommand cmd = new SqlCommand(GeneralDal.UPDATE_Configuration, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;

                cmd.Parameters.Add("@Server", SqlDbType.NVarChar).Value = server;
                return  cmd.ExecuteNonQuery();
            }
        }

		public static int SelectSchemaVersion(string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return GeneralDal.SelectSchemaVersion(conn);
			}
		}
		
		public static int SelectSchemaVersion(SqlConnection connection)
		{
			ValidateConnection(connection);
			
			using (SqlCommand cmd = new SqlCommand(GeneralDal.SELECT_SchemaVersion, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				
				// The unboxing cast works only for a boxed int. A null scalar throws
				// NullReferenceException, and any other type, even another numeric one, throws
				// InvalidCastException.
				return (int)cmd.ExecuteScalar();
			}
		}
		/// <summary>
		/// Returns the int the procedure yields for a request of numIds ids; how that int relates
		/// to the reserved block is decided by the procedure.
		/// </summary>
		public static int GetSdtiIdBlock(uint numIds, string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return GetSdtiIdBlock(numIds, conn);
			}
		}
		
		private static int GetSdtiIdBlock(uint numIds, SqlConnection connection)
		{
			ValidateConnection(connection);
			
			using (SqlCommand cmd = new SqlCommand(ProcGetSDTIIDBlock, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				
				// The uint-to-int cast is unchecked by default, so values above int.MaxValue wrap
				// negative; for example, 3000000000 is sent as -1294967296.
				cmd.Parameters.Add("@NumIDs", SqlDbType.Int).Value = (int)numIds;
				
				object o = cmd.ExecuteScalar();
				// Anything but a boxed int, including null or DBNull, counts as failure and throws
				// instead of returning a default.
				if (o is int)
					return (int)o;
				
				throw new Exception("Unable to obtain SDTI ID block");
			}
		}

		public static int GetAnalysisStateIdBlock(uint numIds, string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return GetAnalysisStateIdBlock(numIds, conn);
			}
		}
		
		/// <summary>
		/// Same pattern as GetSdtiIdBlock, with its own procedure and error message; only the int
		/// result is accepted.
		/// </summary>
		private static int GetAnalysisStateIdBlock(uint numIds, SqlConnection connection)
		{
			ValidateConnection(connection);
			
			using (SqlCommand cmd = new SqlCommand(ProcGetAnalysisStateIDBlock, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				
				cmd.Parameters.Add("@NumIDs", SqlDbType.Int).Value = (int)numIds;
				
				object o = cmd.ExecuteScalar();
				if (o is int)
					return (int)o;
				
				throw new Exception("Unable to obtain AnslysisState ID block");
			}
		}

        #endregion Methods

	}
}
