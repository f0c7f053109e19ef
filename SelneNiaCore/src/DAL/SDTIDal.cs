/*
 * Builds and runs the repository commands for SDTIRecord rows: one static method only builds the
 * text of an exec p_InsertSDTI call for the caller to run, and the others run stored procedures
 * that delete rows or set an analysis state. The insert text quotes strings with
 * SQLHelpers.CreateSafeString and passes a server's password through
 * EncryptionHelper.QuickEncrypt. Each delete or update comes as two overloads: the one taking a
 * connection string opens a connection, passes it to the one taking an SqlConnection and disposes
 * it afterwards. The SqlConnection overload checks the connection with
 * GeneralDal.ValidateConnection first. The class keeps no state beyond its procedure name
 * constants.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
	public class SDTIDal
	{
		/// <summary>
		/// Stored procedure names used as command text; each command sets
		/// CommandType.StoredProcedure, so the text is run as a procedure call rather than parsed
		/// as a batch.
		/// </summary>
		private const string DELETE_SDTI = "p_DeleteSDTI";
		private const string UPDATE_SDTIAnalysisState = "p_UpdateSDTIAnalysisState";
		private const string DELETE_SDTIByServerId = "p_DeleteSDTIByServerId";
		private const string DELETE_SDTIByDatabaseId = "p_DeleteSDTIByDatabaseId";
		private const string DELETE_SDTIByTableId = "p_DeleteSDTIByTableId";

		/// <summary>
		/// Returns the statement as a string and does not execute it. The arguments are positional,
		/// so their order must match the parameter order of p_InsertSDTI.
		/// </summary>
		public static string BuildInsertSDTIStatement(SDTIRecord item)
		{
			StringBuilder stmt = new StringBuilder(2048);
			if(item == null)
			{
				throw new ArgumentNullException("item");
			}

			// Each value follows with a leading comma, e.g. Id 5, ServerId 5, DatabaseId 7 start
			// the text as "exec p_InsertSDTI 5,5,7".
			stmt.Append("exec p_InsertSDTI ");
			stmt.AppendFormat("{0}", item.Id);
			stmt.AppendFormat(",{0}", item.ServerId);
			stmt.AppendFormat(",{0}", item.DatabaseId);
			stmt.AppendFormat(",{0}", item.TableId);
			stmt.AppendFormat(",{0}", item.IndexId);
			stmt.AppendFormat(",{0}", item.PartitionId);
			stmt.AppendFormat(",{0}", item.SqlId);
			// The enums are cast so that their numeric value is written rather than their member
			// name.
			stmt.AppendFormat(",{0}", (int)item.ServerVersion);
			stmt.AppendFormat(",{0}", (int)item.EngineEdition);
			// CreateSafeString wraps the text in single quotes with embedded quotes doubled, or
			// writes the bare word null for a null name.
			stmt.AppendFormat(",{0}", SQLHelpers.CreateSafeString(item.Name));
			stmt.AppendFormat(",{0}", SQLHelpers.CreateSafeString(item.SchemaName));
			// Booleans are written as 1 or 0 for the procedure's numeric arguments.
			stmt.AppendFormat(",{0}", item.IsSystem? 1:0);
			stmt.AppendFormat(",{0}", item.IsClustered? 1:0);
			stmt.AppendFormat(",{0}", item.IsAutomated? 1:0);
			stmt.AppendFormat(",{0}", item.AnalysisState);
			// Only a record whose Id equals its ServerId carries credentials. For every other
			// record the three credential arguments are still supplied, as NULLs, to keep the
			// argument count fixed.
			if(item.IsServer())
			{
				stmt.AppendFormat(",{0}", item.AuthenticationType);
				stmt.AppendFormat(",{0}", SQLHelpers.CreateSafeString(item.LoginName));
				// A non-empty password is passed to EncryptionHelper.QuickEncrypt before quoting.
				// An empty one is quoted as it is, giving ''.
				string tmp = item.Password;
				if(tmp != "")
				{
					tmp = EncryptionHelper.QuickEncrypt(tmp);
				}
				stmt.AppendFormat(",{0}", SQLHelpers.CreateSafeString(tmp));
			}
			else
			{
				stmt.AppendFormat(",NULL,NULL,NULL");
			}
			return stmt.ToString();
		}

		/// <summary>
		/// Opens its own connection and disposes it when the call returns, so the caller needs only
		/// the connection string. A null string throws ArgumentNullException before any connection
		/// is made.
		/// </summary>
		public static int DeleteSDTI(int id, string connectionString)
		{
			if(connectionString == null)
			{
				throw new ArgumentNullException("connectionString");
			}

			using(SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteSDTI(id, conn);
			}
		}

		/// <summary>
		/// Runs p_DeleteSDTI on an already open connection the caller owns. The return value is
		/// ExecuteNonQuery's affected row count as reported by the procedure.
		/// </summary>
		public static int DeleteSDTI(int id, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using(SqlCommand cmd = new SqlCommand(DELETE_SDTI, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				// Deletes use CoreGlobals.SqlCommandDeleteTimeout, while the state update below
				// uses the general SqlCommandTimeout.
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmd.Parameters.Add("@ID", SqlDbType.Int).Value = id;
				return cmd.ExecuteNonQuery();
			}
		}

		public static int UpdateSDTIAnalysisState(int id, int analysisStateId, string connectionString)
		{
			if(connectionString == null)
			{
				throw new ArgumentNullException("connectionString");
			}

			using(SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return UpdateSDTIAnalysisState(id, analysisStateId, conn);
			}
		}

		public static int UpdateSDTIAnalysisState(int id, int analysisStateId, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using(SqlCommand cmd = new SqlCommand(UPDATE_SDTIAnalysisState, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				cmd.Parameters.Add("@ID", SqlDbType.Int).Value = id;
				cmd.Parameters.Add("@AnalysisState", SqlDbType.Int).Value = analysisStateId;
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Removes the rows for one server through p_DeleteSDTIByServerId. Which dependent rows go
		/// with them is decided by the procedure.
		/// </summary>
		public static int DeleteSDTIByServerId(int serverId, string connectionString)
		{
			if(connectionString == null)
			{
				throw new ArgumentNullException("connectionString");
			}

			using(SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteSDTIByServerId(serverId, conn);
			}
		}

		public static int DeleteSDTIByServerId(int serverId, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using(SqlCommand cmd = new SqlCommand(DELETE_SDTIByServerId, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmd.Parameters.Add("@ServerID", SqlDbType.Int).Value = serverId;
				return cmd.ExecuteNonQuery();
			}
		}

		public static int DeleteSDTIByDatabaseId(int databaseId, string connectionString)
		{
			if(connectionString == null)
			{
				throw new ArgumentNullException("connectionString");
			}

			using(SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteSDTIByDatabaseId(databaseId, conn);
			}
		}

		public static int DeleteSDTIByDatabaseId(int databaseId, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using(SqlCommand cmd = new SqlCommand(DELETE_SDTIByDatabaseId, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmd.Parameters.Add("@DatabaseID", SqlDbType.Int).Value = databaseId;
				return cmd.ExecuteNonQuery();
			}
		}

		public static int DeleteSDTIByTableId(int tableId, string connectionString)
		{
			if(connectionString == null)
			{
				throw new ArgumentNullException("connectionString");
			}

			using(SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return DeleteSDTIByTableId(tableId, conn);
			}
		}

		public static int DeleteSDTIByTableId(int tableId, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using(SqlCommand cmd = new SqlCommand(DELETE_SDTIByTableId, connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmd.Parameters.Add("@TableID", SqlDbType.Int).Value = tableId;
				return cmd.ExecuteNonQuery();
			}
		}
	}
}
