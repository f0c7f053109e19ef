using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SelneNiaCore.DAL
{
    /// <summary>
    /// Writes and deletes the activity_log rows (one per action on an index or partition of a batch).
    /// </summary>
    public class ActivityLogDal
    {
        private const string INSERT_ActivityLog = "p_InsertActivityLog";
        private const string DELETE_ActivityLogsByTargetObject = "p_DeleteActivityLogsByTargetObject";

        /// <summary>
        /// Longest Details text written by the batch statement, so that one statement stays well inside
        /// SqlBatch.MaxBatchSize.
        /// </summary>
        private const int MaxDetailsLength = 8000;

        /// <summary>
        /// Builds an "exec p_InsertActivityLog ..." statement for SqlBatch. Parameters are positional in the
        /// procedure's order: BatchID, TargetItemID, ActionType, AnalysisStateStart, AnalysisStateFinish,
        /// ActualStart, ActualFinish, IsScheduled, IsEscalation, Success, Details.
        /// </summary>
        public static string BuildInsertActivityLogStatement(ActivityLogRecord item)
        {
            if (item == null) throw new ArgumentNullException("item");

            StringBuilder stmt = new StringBuilder(1024);
            stmt.Append("exec ");
            stmt.Append(INSERT_ActivityLog);
            stmt.Append(" ");
            stmt.AppendFormat("{0}", item.BatchId);
            stmt.AppendFormat(",{0}", item.TargetItemId);
            stmt.AppendFormat(",{0}", (int)item.ActionType);
            stmt.AppendFormat(",{0}", item.AnalysisStateStart);
            stmt.AppendFormat(",{0}", item.AnalysisStateFinish);
            stmt.AppendFormat(",{0}", SQLHelpers.CreateDateTimeForStoredProc(item.ActualStart));
            stmt.AppendFormat(",{0}", SQLHelpers.CreateDateTimeForStoredProc(item.ActualFinish));
            stmt.AppendFormat(",{0}", item.IsScheduled ? 1 : 0);
            stmt.AppendFormat(",{0}", item.IsEscalation ? 1 : 0);
            stmt.AppendFormat(",{0}", item.Success ? 1 : 0);
            stmt.AppendFormat(",{0}", SQLHelpers.CreateSafeString(item.Details, MaxDetailsLength));
            return stmt.ToString();
        }

        /// <summary>
        /// Deletes the activity rows of one object (an index or a partition).
        /// </summary>
        public static int DeleteActivityLogsByTargetObject(int targetItemId, SqlConnection connection)
        {
            GeneralDal.ValidateConnection(connection);

            using (SqlCommand cmd = new SqlCommand(DELETE_ActivityLogsByTargetObject, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                cmd.Parameters.Add("@TargetItemID", SqlDbType.Int).Value = targetItemId;
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
