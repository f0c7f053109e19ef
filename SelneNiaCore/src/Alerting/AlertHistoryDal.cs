/*
 * Reads and writes the repository's alert history through four stored procedures. Insert opens a
 * connection of its own from CoreGlobals.RepositoryConnectionString and writes back the new record
 * id. The select and delete methods run on a connection the caller supplies, which
 * GeneralDal.ValidateConnection checks before any command is built. SelectAlertHistory turns each
 * returned row into an AlertHistoryRecord, and DateOrNull turns its optional UTC bounds into
 * parameter values. Deletes use CoreGlobals.SqlCommandDeleteTimeout instead of the general command
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using SelneNiaCore.DAL;

namespace SelneNiaCore.Alerting
{
    /// <summary>
    /// Stores, reads and deletes the alert history (table AlertHistory) of the repository.
    /// </summary>
    public static class AlertHistoryDal
    {
        private const string INSERT_AlertHistory = "p_InsertAlertHistory";
        private const string GET_AlertHistory = "p_GetAlertHistory";
        private const string DELETE_AlertHistory = "p_DeleteAlertHistory";
        private const string DELETE_AllAlertHistory = "p_DeleteAllAlertHistory";

        /// <summary>
        /// Stores a raised alert on a connection of its own to the repository and sets its RecordID.
        /// </summary>
        public static void Insert(AlertHistoryRecord rec)
        {
            // The argument is checked before any connection is opened, so a null record costs no
            // round trip.
            if (rec == null) throw new ArgumentNullException("rec");

            using (SqlConnection connection = new SqlConnection(CoreGlobals.RepositoryConnectionString))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(INSERT_AlertHistory, connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    // The enum values are sent as their underlying ints.
                    cmd.Parameters.Add("@AlertID", SqlDbType.Int).Value = (int)rec.ID;
                    cmd.Parameters.Add("@AlertType", SqlDbType.Int).Value = (int)rec.AlertType;
                    // The two texts differ on null: a null Value is stored as an empty string, but
                    // null Details are stored as NULL.
                    cmd.Parameters.Add("@AlertValue", SqlDbType.NVarChar, 256).Value = rec.Value ?? "";
                    // A size of -1 declares the parameter as nvarchar(max), so Details are not cut
                    // to a fixed length.
                    cmd.Parameters.Add("@Details", SqlDbType.NVarChar, -1).Value =
                        rec.Details == null ? (object)DBNull.Value : rec.Details;
                    cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = rec.PolicyId;
                    cmd.Parameters.Add("@PolicyName", SqlDbType.NVarChar, 256).Value = rec.PolicyName;
                    cmd.Parameters.Add("@TargetItemID", SqlDbType.Int).Value = rec.TargetItemId;
                    cmd.Parameters.Add("@ActionType", SqlDbType.Int).Value = rec.ActionTypeId;
                    // The UTC time is stored as it is, and the reading constructor marks it as UTC
                    // again.
                    cmd.Parameters.Add("@AlertDateTime", SqlDbType.DateTime).Value = rec.DateTimeUtc;

                    object o = cmd.ExecuteScalar();
                    // RecordID is set only when the procedure's scalar result is a decimal. Any
                    // other result, or none, leaves RecordID unchanged. decimal.ToInt32 drops any
                    // fraction and throws OverflowException outside the int range.
                    if (o is decimal)
                    {
                        rec.RecordID = decimal.ToInt32((decimal)o);
                    }
                }
            }
        }

        /// <summary>
        /// The stored alerts, newest first. type: an AlertType value, or -1 for all types; from and to (UTC)
        /// bound the time the alert was raised, null for no bound.
        /// </summary>
        public static List<AlertHistoryRecord> SelectAlertHistory(SqlConnection connection, int type, DateTime? from, DateTime? to)
        {
            List<AlertHistoryRecord> result = new List<AlertHistoryRecord>();
            // The connection is validated before the command is created, so an unusable connection
            // fails before any SQL is sent.
            GeneralDal.ValidateConnection(connection);

            using (SqlCommand cmd = new SqlCommand(GET_AlertHistory, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.Parameters.Add("@AlertType", SqlDbType.Int).Value = type;
                cmd.Parameters.Add("@DateFrom", SqlDbType.DateTime).Value = DateOrNull(from);
                cmd.Parameters.Add("@DateTo", SqlDbType.DateTime).Value = DateOrNull(to);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The record's reading constructor takes the columns by position, so it
                        // depends on the column order of p_GetAlertHistory.
                        result.Add(new AlertHistoryRecord(reader));
                    }
                }
            }
            return result;
        }

        public static int DeleteAllAlertHistory(SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);

            using (SqlCommand cmd = new SqlCommand(DELETE_AllAlertHistory, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // Deleting every row can take long, so this uses the delete timeout (900 seconds
                // by default, against 300 for other commands).
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                // The result is ExecuteNonQuery's row count, returned as the procedure reports it.
                return cmd.ExecuteNonQuery();
            }
        }

        public static int DeleteAlertHistory(int recordId, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);

            using (SqlCommand cmd = new SqlCommand(DELETE_AlertHistory, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                cmd.Parameters.Add("@RecordID", SqlDbType.Int).Value = recordId;
                // Only the row with this RecordID is addressed. The count returned is again
                // ExecuteNonQuery's own.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// null stays NULL (no bound); times outside the range of a SQL datetime are clamped to it.
        /// </summary>
        private static object DateOrNull(DateTime? value)
        {
            // An absent bound becomes DBNull so that the procedure gets NULL. For example,
            // DateTime.MinValue (year 1) is below SqlDateTime.MinValue and is replaced by it,
            // which keeps the value within the range a datetime parameter can hold.
            if (!value.HasValue)
            {
                return DBNull.Value;
            }
            if (value.Value < SqlDateTime.MinValue.Value)
            {
                return SqlDateTime.MinValue.Value;
            }
            if (value.Value > SqlDateTime.MaxValue.Value)
            {
                return SqlDateTime.MaxValue.Value;
            }
            return value.Value;
        }
    }
}
