/*
 * Packs SQL statements into command texts joined by ";" that stay under a size limit, then runs
 * them in order on one connection and returns the summed row counts. SubmitAsBatches chains
 * BuildBatches into SubmitBatches. The only state shared between calls is the static MaxBatchSize.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

namespace SelneNiaCore.DAL
{
	public static class SqlBatch
	{
		#region Properties and Fields


		/// <summary>
		/// The maximum size of a batch sent to the server; never higher than 64k, and lower to conserve memory. 
		/// </summary>
        private const int MAXIMUM_BATCH_SIZE = 65536;
        /// <summary>
        /// The default leaves 1024 characters of the 64k limit unused.
        /// </summary>
        private static int _maxBatchSize = MAXIMUM_BATCH_SIZE - 1024;
		public static int MaxBatchSize
		{
			get { return _maxBatchSize; }
			set 
			{
                // Larger values are capped at MAXIMUM_BATCH_SIZE. Smaller values, including zero
                // or negative ones, are taken as given.
                if (value > MAXIMUM_BATCH_SIZE)
                    _maxBatchSize = MAXIMUM_BATCH_SIZE;
                else
                    _maxBatchSize = value; 
			}
		}
		#endregion


		#region Methods
		
		public static List<String> BuildBatches(List<string> statements)
		{
			List<String> batches = new List<string>();
			StringBuilder strBuilder = new StringBuilder(_maxBatchSize);
			
			foreach (String stmt in statements)
			{
				// A statement longer than the limit aborts the whole build, and no batches are
				// returned.
				if (stmt.Length > _maxBatchSize)
					throw new Exception("Statement length is larger than allowed batch size.");
					
				// The 1 is the ";" appended after the statement. The test is strict: with a limit
				// of 100 and 60 characters held, a 38-character statement fits (99) but a
				// 39-character one (100) starts a new batch.
				if ((stmt.Length + 1 + strBuilder.Length) < _maxBatchSize)
				{
					strBuilder.AppendFormat("{0};", stmt);
				}
				else
				{
					// The check skips adding an empty batch when the very first statement already
					// fails the size test.
					if (strBuilder.Length > 0)
						batches.Add(strBuilder.ToString());
					strBuilder.Remove(0, strBuilder.Length);
					strBuilder.AppendFormat("{0};", stmt);
				}
			}
			
			// The last builder is always added, so an empty statement list yields one empty
			// string. SubmitAsBatches returns 0 before it gets here in that case.
			batches.Add(strBuilder.ToString());
			
			return batches;
		}
		
		public static int SubmitBatches(List<String> batches, string connectionString)
		{
			if (batches == null)
				throw new ArgumentNullException("batches");

			if (connectionString == null) 
				throw new ArgumentNullException("connectionString");
				
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return SqlBatch.SubmitBatches(batches, conn);
			}
		}
		
		public static int SubmitBatches(List<String> batches, SqlConnection conn)
		{
			GeneralDal.ValidateConnection(conn);

			int rowCount = 0;
			
			// One command is reused for every batch, with only CommandText replaced. No
			// transaction is opened here, so batches that already ran stay run if a later one
			// throws.
			using (SqlCommand cmd = new SqlCommand())
			{
				cmd.Connection = conn;
				cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
				
				foreach (String batch in batches)
				{
					cmd.CommandText = batch;
					// The total adds up whatever ExecuteNonQuery reports for each batch.
					rowCount += cmd.ExecuteNonQuery();
				}
			}
			
			return rowCount;
		}
		
		public static int SubmitAsBatches(List<String> statements, string connectionString)
		{
			if (statements == null)
				throw new ArgumentNullException("statements");

			if (connectionString == null) 
				throw new ArgumentNullException("connectionString");
				
			// An empty list returns 0 without opening a connection.
			if (statements.Count == 0) return 0;
			
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();
				return SqlBatch.SubmitAsBatches(statements, conn);
			}
		}
		
		public static int SubmitAsBatches(List<String> statements, SqlConnection connection)
		{
			GeneralDal.ValidateConnection(connection);
			
			if (statements == null) 
				throw new ArgumentNullException("statements");
				
			if (statements.Count == 0) 
				return 0;
			
			// Building happens in full before anything runs, so an oversized statement throws
			// before any SQL is sent.
			List<String> batches = BuildBatches(statements);
			
			return SubmitBatches(batches, connection);
		}
		
		#endregion Methods
	}
}
