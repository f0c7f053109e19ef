/*
 * Writes and clears per-target analysis measurements in SQL Server through two stored procedures.
 * Each operation has a connection-string overload that opens a connection, hands it to the
 * SqlConnection overload, and disposes the connection when that call returns. An insert can run at
 * once as a typed stored-procedure call, or BuildInsertAnalysisStateStatement can render it as
 * exec text for a caller to run later.
 */
namespace SelneNiaCore.DAL
{
	using System;
	using System.Text;
	using System.Data;
	using System.Data.SqlClient;
	using System.Globalization;


	public class AnalysisStateDal
	{
		const string INSERT_AnalysisState = "p_InsertAnalysisState";
		const string DELETE_AnalysisStates = "p_DeleteAnalysisStates";


		/// <summary>
		/// Renders the insert as literal text, e.g. "exec p_InsertAnalysisState
		/// 5,7,&lt;date&gt;,12.35,..."; no parameter names are written, so the argument order must
		/// match the procedure's parameter order.
		/// </summary>
		public static string BuildInsertAnalysisStateStatement(AnalysisStateRecord item)
		{
			StringBuilder insertItem = new StringBuilder(2048);
			if (item == null) { throw new ArgumentNullException("item"); }

			insertItem.Append("exec ");
			insertItem.Append(INSERT_AnalysisState);
			insertItem.Append(" ");

			insertItem.AppendFormat("{0}", item.Id);
			insertItem.AppendFormat(",{0}", item.TargetItemId);
			insertItem.AppendFormat(",{0}", SQLHelpers.CreateDateTimeForStoredProc(item.WhenCounted));
			// Doubles are rounded to two places and printed with the invariant culture, so the
			// decimal separator is '.' whatever the thread culture; Math.Round rounds half to even
			// by default, so 0.125 becomes 0.12 and 12.3456 becomes 12.35.
			insertItem.AppendFormat(",{0}", Math.Round(item.AvgFragPercent, 2).ToString(CultureInfo.InvariantCulture));
			insertItem.AppendFormat(",{0}", Math.Round(item.AvgPages, 2).ToString(CultureInfo.InvariantCulture));
			insertItem.AppendFormat(",{0}", Math.Round(item.AvgPageDensity, 2).ToString(CultureInfo.InvariantCulture));
			insertItem.AppendFormat(",{0}", Math.Round(item.AvgRecordSize, 2).ToString(CultureInfo.InvariantCulture));
			insertItem.AppendFormat(",{0}", item.CountPages);

			return insertItem.ToString();
		}

		public static bool InsertAnalysisState(AnalysisStateRecord item, string connectionString)
			{
			if (item == null) { throw new ArgumentNullException("item"); }
			if (connectionString == null) throw new ArgumentNullException("connectionString");

			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();

				return InsertAnalysisState(item, conn);
			}
		}

		/// <summary>
		/// Unlike the text builder, this path sends the doubles unrounded as Float parameters.
		/// </summary>
		public static bool InsertAnalysisState(AnalysisStateRecord item, SqlConnection connection)
		{
			if (item == null) { throw new ArgumentNullException("item"); }
			GeneralDal.ValidateConnection(connection);

			using (SqlCommand cmnd = new SqlCommand(INSERT_AnalysisState, connection))
			{
				// No CommandTimeout is set, so the SqlCommand default of 30 seconds applies,
				// unlike the delete below.
				cmnd.CommandType = CommandType.StoredProcedure;

				cmnd.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = item.Id;
				cmnd.Parameters.Add("@TargetItemID", System.Data.SqlDbType.Int).Value = item.TargetItemId;
				cmnd.Parameters.Add("@WhenCounted", System.Data.SqlDbType.DateTime).Value = item.WhenCounted;
				cmnd.Parameters.Add("@AvgFragPercent", System.Data.SqlDbType.Float).Value = item.AvgFragPercent;
				cmnd.Parameters.Add("@AvgPages", System.Data.SqlDbType.Float).Value = item.AvgPages;
				cmnd.Parameters.Add("@AvgPageDensity", System.Data.SqlDbType.Float).Value = item.AvgPageDensity;
				cmnd.Parameters.Add("@AvgRecordSize", System.Data.SqlDbType.Float).Value = item.AvgRecordSize;
				cmnd.Parameters.Add("@CountPages", System.Data.SqlDbType.BigInt).Value = item.CountPages;

				// The scalar result is discarded, and the method returns true whenever execution
				// completes; any failure surfaces as an exception rather than as false.
				cmnd.ExecuteScalar();			

				return true;
			}
		}

		public static int DeleteAnalysisStates(int targetItemId, string connectionString)
		{
			if (connectionString == null) throw new ArgumentNullException("connectionString");
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();

				return DeleteAnalysisStates(targetItemId, conn);
			}
		}

		public static int DeleteAnalysisStates(int targetItemId, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);

			using (SqlCommand cmnd = new SqlCommand(DELETE_AnalysisStates, connection))
			{
				cmnd.CommandType = CommandType.StoredProcedure;
				cmnd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
				cmnd.Parameters.Add("@TargetItemID", System.Data.SqlDbType.Int).Value = targetItemId;

				// Returns the rows-affected count reported by the server, which ADO.NET gives as
				// -1 when the procedure runs with SET NOCOUNT ON.
				return cmnd.ExecuteNonQuery();
			}
		}

	}
}
