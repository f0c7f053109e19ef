/*
 * Reads, deletes and inserts the rows that link a policy to target items, each operation a call to
 * a SQL Server stored procedure. Most operations come as a pair of overloads. The overload taking
 * a connection string rejects null, opens its own connection, passes it to the overload taking a
 * SqlConnection, and disposes it when that returns or throws. The SqlConnection overload checks
 * the connection with GeneralDal.ValidateConnection and runs the procedure, so callers can share
 * one open connection across several calls. Rows map to and from PolicyToSDTIRecord, with the two
 * flags stored as tinyint 0 or 1.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;

namespace SelneNiaCore.DAL
{
    public class PolicyToSDTIDal
    {

        #region constant 

        /// <summary>
        /// Stored procedure names run by the methods below as CommandType.StoredProcedure;
        /// BuildInsertPolicyToSDTIStatement also embeds INSERT_PolicyToSDTI in an exec text.
        /// </summary>
        private const string DELETE_PolicyToSDTIByPolicyId = "p_DeletePolicyToSDTIByPolicyId";

        private const string DELETE_PolicyToSDTIByServerID = "p_DeletePolicyToSDTIByServerID";

        private const string DELETE_PolicyToSDTIByDatabaseID = "p_DeletePolicyToSDTIByDatabaseID";

        private const string DELETE_PolicyToSDTIByTableID = "p_DeletePolicyToSDTIByTableID";

        private const string DELETE_PolicyToSDTIByIndexID = "p_DeletePolicyToSDTIByIndexID";

        private const string INSERT_PolicyToSDTI = "p_InsertPolicyToSDTI";

        private const string GET_PolicyToSDTI = "p_GetPolicyToSDTI";

        /// <summary>
        /// The append procedure differs in name from the insert one; AppendPolicyRule runs it and
        /// sends no rule index.
        /// </summary>
        private const string APPEND_PolicyToSDTI = "p_AppendPolicyRule";

        #endregion

        #region read

        /// <summary>
        /// Reads the current row by column ordinal, not by name, so the result set of the get
        /// procedure must list policy, target item, excluded flag, final flag and rule index in
        /// that order; the two flags are read through SQLHelpers.ByteToBool.
        /// </summary>
        internal static void ReadPolicyToSDTI(PolicyToSDTIRecord item, SqlDataReader reader)
        {
            int i = 0;

            item.idPolicy = SQLHelpers.GetInt32(reader, i++);
            item.idTargetItem = SQLHelpers.GetInt32(reader, i++);
            item.IsExcluded = SQLHelpers.ByteToBool(reader, i++);
            item.IsFinal = SQLHelpers.ByteToBool(reader, i++);
			// Last column, so i is not advanced.
			item.RuleIndex = SQLHelpers.GetInt32(reader, i);
		}


        /// <summary>
        /// Opens a short-lived connection for one read; the using block closes it even when the
        /// reader throws.
        /// </summary>
        public static List<PolicyToSDTIRecord> GetPolicyToSDTI(int policyId, string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return GetPolicyToSDTI(policyId, conn);
            }
        }

        /// <summary>
        /// Returns one record per row the procedure yields for policyId, in reader order, or an
        /// empty list when there are no rows.
        /// </summary>
        public static List<PolicyToSDTIRecord> GetPolicyToSDTI(int policyId, SqlConnection connection)
        {
            List<PolicyToSDTIRecord> list = new List<PolicyToSDTIRecord>();

            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(GET_PolicyToSDTI, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = policyId;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A new record per row, since ReadPolicyToSDTI overwrites every property
                        // of the object it is given.
                        PolicyToSDTIRecord item = new PolicyToSDTIRecord();
                        ReadPolicyToSDTI(item, reader);
                        list.Add(item);
                    }
                }
            }
            return list;
        }
        #endregion

        #region delete

        /// <summary>
        /// The delete overloads all follow one pattern; this one removes the rows for one policy
        /// and returns the count from ExecuteNonQuery.
        /// </summary>
        public static int DeletePolicyToSDTIByPolicyId(int idPolicy, string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return DeletePolicyToSDTIByPolicyId(idPolicy, conn);
            }
        }

        public static int DeletePolicyToSDTIByPolicyId(int idPolicy, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(DELETE_PolicyToSDTIByPolicyId, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // Deletes use the separate delete timeout rather than SqlCommandTimeout.
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = idPolicy;
                // The count is whatever SQL Server reports for the procedure, passed straight to
                // the caller.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes rows by server; the string overload only opens a connection and forwards.
        /// </summary>
        public static int DeletePolicyToSDTIByServerID(int ServerID, string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return DeletePolicyToSDTIByServerID(ServerID, conn);
            }
        }

        public static int DeletePolicyToSDTIByServerID(int ServerID, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(DELETE_PolicyToSDTIByServerID, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                // The name @ServerID must match the procedure's declared parameter, as with the
                // other delete procedures.
                cmd.Parameters.Add("@ServerID", SqlDbType.Int).Value = ServerID;
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same shape as the server delete, keyed on a database ID.
        /// </summary>
        public static int DeletePolicyToSDTIByDatabaseID(int DatabaseID, string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return DeletePolicyToSDTIByDatabaseID(DatabaseID, conn);
            }
        }

        public static int DeletePolicyToSDTIByDatabaseID(int DatabaseID, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(DELETE_PolicyToSDTIByDatabaseID, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                cmd.Parameters.Add("@DatabaseID", SqlDbType.Int).Value = DatabaseID;
                return cmd.ExecuteNonQuery();
            }
        }

        public static int DeletePolicyToSDTIByTableID(int TableID, string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return DeletePolicyToSDTIByTableID(TableID, conn);
            }
        }

        public static int DeletePolicyToSDTIByTableID(int TableID, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(DELETE_PolicyToSDTIByTableID, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                cmd.Parameters.Add("@TableID", SqlDbType.Int).Value = TableID;
                return cmd.ExecuteNonQuery();
            }
        }

        public static int DeletePolicyToSDTIByIndexID(int IndexID, string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return DeletePolicyToSDTIByIndexID(IndexID, conn);
            }
        }

        public static int DeletePolicyToSDTIByIndexID(int IndexID, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(DELETE_PolicyToSDTIByIndexID, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                cmd.Parameters.Add("@IndexID", SqlDbType.Int).Value = IndexID;
                return cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region insert

        /// <summary>
        /// Returns an exec text for the insert procedure with the five values as positional
        /// arguments, and executes nothing. A record with policy 5, target 12, excluded true, final
        /// false and rule index 3 yields "exec p_InsertPolicyToSDTI 5,12,1,0,3". Every value is an
        /// integer, so nothing is quoted.
        /// </summary>
        public static string BuildInsertPolicyToSDTIStatement(PolicyToSDTIRecord item)
        {
            StringBuilder sql = new StringBuilder(2048);
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Positional arguments bind in the procedure's declared parameter order, so this order
            // must match the one InsertPolicyToSDTI names: policy, target item, excluded, final,
            // rule index.
            sql.AppendFormat("exec {0} ", INSERT_PolicyToSDTI);
            sql.AppendFormat("{0}", item.idPolicy);
            sql.AppendFormat(",{0}", item.idTargetItem);
            sql.AppendFormat(",{0}", item.IsExcluded?1:0);
            sql.AppendFormat(",{0}", item.IsFinal?1:0);
            sql.AppendFormat(",{0}", item.RuleIndex);
            return sql.ToString();
        }

        /// <summary>
        /// The null checks come before the connection is opened, so a null argument never opens a
        /// connection.
        /// </summary>
        public static bool InsertPolicyToSDTI(PolicyToSDTIRecord item, string connectionString)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return InsertPolicyToSDTI(item, conn);
            }
        }

        /// <summary>
        /// Returns true whenever ExecuteNonQuery completes; a failure surfaces as an exception, not
        /// as false.
        /// </summary>
        public static bool InsertPolicyToSDTI(PolicyToSDTIRecord item, SqlConnection connection)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(INSERT_PolicyToSDTI, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = item.idPolicy;
                // The record's target item goes to the procedure as @idSDTI.
                cmd.Parameters.Add("@idSDTI", SqlDbType.Int).Value = item.idTargetItem;
                // The flags are sent as tinyint 1 or 0, the form ReadPolicyToSDTI reads back.
                cmd.Parameters.Add("@IsExcluded", SqlDbType.TinyInt).Value = item.IsExcluded ? 1 : 0;
                cmd.Parameters.Add("@IsFinal", SqlDbType.TinyInt).Value = item.IsFinal ? 1 : 0;
                cmd.Parameters.Add("@RuleIndex", SqlDbType.Int).Value = item.RuleIndex;
                cmd.ExecuteNonQuery();
            }
            return true;
        }
        #endregion

        #region append

        /// <summary>
        /// Same connection-string wrapper as the insert; it forwards to the overload below.
        /// </summary>
        public static bool AppendPolicyRule(PolicyToSDTIRecord item, string connectionString)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return AppendPolicyRule(item, conn);
            }
        }

        /// <summary>
        /// Sends the same fields as InsertPolicyToSDTI except RuleIndex, and runs the append
        /// procedure instead; the record's RuleIndex is not passed to the database.
        /// </summary>
        public static bool AppendPolicyRule(PolicyToSDTIRecord item, SqlConnection connection)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            GeneralDal.ValidateConnection(connection);
            using (SqlCommand cmd = new SqlCommand(APPEND_PolicyToSDTI, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = item.idPolicy;
                cmd.Parameters.Add("@idSDTI", SqlDbType.Int).Value = item.idTargetItem;
                cmd.Parameters.Add("@IsExcluded", SqlDbType.TinyInt).Value = item.IsExcluded ? 1 : 0;
                cmd.Parameters.Add("@IsFinal", SqlDbType.TinyInt).Value = item.IsFinal ? 1 : 0;
                // As with the insert, the affected-row count is ignored and true is returned once
                // the call completes.
                cmd.ExecuteNonQuery();
            }
            return true;
        }
		#endregion
	}
}
