/*
 * Builds and runs index maintenance and fragmentation analysis on a monitored server. Each public
 * operation comes as a pair of overloads. One takes a caller's SqlCommand, which the caller can
 * then cancel while it runs; the other passes null so that Execute creates and disposes a command
 * itself. Execute opens a connection to the target's server and database and runs an optional
 * ALTER INDEX statement built by AlterIndex. Analyze then reads sys.dm_db_index_physical_stats in
 * the chosen mode. It turns the result into one AnalysisStateRecord per matched partition for an
 * IndexWithPartitions, and it adds a page-weighted total for the target last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// Analysis and defragmentation of one target on its monitored server: an Index, an IndexWithPartitions (the
    /// index and each of its partitions), a Partition or an IndexWithFillFactor. Each call returns the analysis
    /// states found, after the operation for a defragmentation. The ref SqlCommand forms run through the given
    /// command so that its owner can Cancel() it.
    /// </summary>
    public static class CoreActionEngine
    {
        /// <summary>
        /// The filter keeps only leaf-level (index_level 0) in-row data, so LOB and row-overflow
        /// allocation units, and the upper levels returned in DETAILED mode, never enter the
        /// totals. Analyze reads the six columns by position, so their order matters.
        /// </summary>
        private const string PhysicalStatsQuery =
            "SELECT partition_number, page_count, avg_fragmentation_in_percent, avg_page_space_used_in_percent, " +
            "avg_record_size_in_bytes, avg_fragment_size_in_pages " +
            "FROM sys.dm_db_index_physical_stats(DB_ID(), OBJECT_ID(@object), @indexId, @partition, @mode) " +
            "WHERE index_level = 0 AND alloc_unit_type_desc = 'IN_ROW_DATA'";

        public static List<AnalysisStateRecord> AnalyzeFast(Index target)
        {
            // A null command tells Execute to create the command and dispose of it itself.
            SqlCommand cmd = null;
            return AnalyzeFast(target, ref cmd);
        }

        public static List<AnalysisStateRecord> AnalyzeFast(Index target, ref SqlCommand cmd)
        {
            // A null operation means analysis only.
            return Execute(target, null, "LIMITED", ref cmd);
        }

        public static List<AnalysisStateRecord> AnalyzeThoroughSampled(Index target)
        {
            SqlCommand cmd = null;
            return AnalyzeThoroughSampled(target, ref cmd);
        }

        public static List<AnalysisStateRecord> AnalyzeThoroughSampled(Index target, ref SqlCommand cmd)
        {
            return Execute(target, null, "SAMPLED", ref cmd);
        }

        public static List<AnalysisStateRecord> AnalyzeThorough(Index target)
        {
            SqlCommand cmd = null;
            return AnalyzeThorough(target, ref cmd);
        }

        public static List<AnalysisStateRecord> AnalyzeThorough(Index target, ref SqlCommand cmd)
        {
            return Execute(target, null, "DETAILED", ref cmd);
        }

        /// <summary>Reorganizes the target, then analyzes it (DETAILED when analyzeThorough, else LIMITED).</summary>
        public static List<AnalysisStateRecord> Reorganize(Index target, bool analyzeThorough)
        {
            SqlCommand cmd = null;
            return Reorganize(target, analyzeThorough, ref cmd);
        }

        public static List<AnalysisStateRecord> Reorganize(Index target, bool analyzeThorough, ref SqlCommand cmd)
        {
            // The reorganize statement runs first, and the mode argument chooses how thoroughly
            // the result is then measured.
            return Execute(target, AlterIndex(target, "REORGANIZE", null), analyzeThorough ? "DETAILED" : "LIMITED", ref cmd);
        }

        /// <summary>Rebuilds the target (online, sorting in tempdb, with its fill factor), then analyzes it.</summary>
        public static List<AnalysisStateRecord> Rebuild(Index target, bool analyzeThorough, bool online, bool sortInTempDb)
        {
            SqlCommand cmd = null;
            return Rebuild(target, analyzeThorough, online, sortInTempDb, ref cmd);
        }

        public static List<AnalysisStateRecord> Rebuild(Index target, bool analyzeThorough, bool online, bool sortInTempDb, ref SqlCommand cmd)
        {
            List<string> options = new List<string>();
            // a single partition is rebuilt offline and keeps the index's fill factor
            if (online && !(target is Partition)) options.Add("ONLINE = ON");
            // The options are added in a fixed order. For example, an online, tempdb-sorted index
            // with FillFactor 80 and PadIndex true gives "WITH (ONLINE = ON, SORT_IN_TEMPDB = ON,
            // FILLFACTOR = 80, PAD_INDEX = ON)".
            if (sortInTempDb) options.Add("SORT_IN_TEMPDB = ON");
            IndexWithFillFactor fill = target as IndexWithFillFactor;
            if (fill != null)
            {
                options.Add("FILLFACTOR = " + fill.FillFactor);
                options.Add("PAD_INDEX = " + (fill.PadIndex ? "ON" : "OFF"));
            }
            return Execute(target, AlterIndex(target, "REBUILD", options), analyzeThorough ? "DETAILED" : "LIMITED", ref cmd);
        }

        private static string AlterIndex(Index target, string operation, List<string> options)
        {
            StringBuilder sql = new StringBuilder();
            // Each name is passed through SQLHelpers.CreateBracketedString, giving for example
            // "ALTER INDEX [IX] ON [dbo].[T] REBUILD".
            sql.AppendFormat("ALTER INDEX {0} ON {1}.{2} {3}", SQLHelpers.CreateBracketedString(target.IndexName),
                SQLHelpers.CreateBracketedString(target.SchemaName), SQLHelpers.CreateBracketedString(target.TableName), operation);
            // The PARTITION clause is appended before WITH, as ALTER INDEX requires. For partition
            // 3 the statement becomes "... REBUILD PARTITION = 3".
            if (target is Partition)
            {
                sql.Append(" PARTITION = ").Append(((Partition)target).PartitionNumber);
            }
            // A null or empty option list, as for REORGANIZE, adds no WITH clause at all.
            if (options != null && options.Count > 0)
            {
                sql.Append(" WITH (").Append(string.Join(", ", options.ToArray())).Append(")");
            }
            return sql.ToString();
        }

        /// <summary>Runs the operation (if any) and then the analysis in the target's database.</summary>
        private static List<AnalysisStateRecord> Execute(Index target, string operation, string mode, ref SqlCommand cmd)
        {
            // The method remembers whether it created the command, so that the finally block
            // disposes only a command it owns.
            bool ownCommand = cmd == null;
            if (ownCommand) cmd = new SqlCommand();
            // The connection is obtained outside the try block, so if GetConnection throws,
            // nothing is left to release.
            SqlConnection conn = SQLHelpers.GetConnection(target.ServerName, target.DatabaseName);
            try
            {
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                // A timeout of 0 lets the ALTER INDEX run without a time limit. The standard
                // timeout is restored afterwards for the analysis query.
                cmd.CommandTimeout = 0;
                // A caller's command may still hold parameters from an earlier call, and Analyze
                // adds its four parameters again, so they are cleared first.
                cmd.Parameters.Clear();
                if (operation != null)
                {
                    cmd.CommandText = operation;
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                return Analyze(target, mode, cmd);
            }
            finally
            {
                // The caller's command is detached from the connection before the connection is
                // disposed. Because cmd is passed by reference, a caller that passed null sees the
                // created command in its variable during the call and null again afterwards.
                cmd.Connection = null;
                conn.Dispose();
                if (ownCommand)
                {
                    cmd.Dispose();
                    cmd = null;
                }
            }
        }

        private static List<AnalysisStateRecord> Analyze(Index target, string mode, SqlCommand cmd)
        {
            Partition partition = target as Partition;
            cmd.CommandText = PhysicalStatsQuery;
            // DB_ID() and OBJECT_ID resolve the bracketed schema.table name within the
            // connection's database, which is the target's database.
            cmd.Parameters.Add("@object", SqlDbType.NVarChar, 520).Value =
                SQLHelpers.CreateBracketedString(target.SchemaName) + "." + SQLHelpers.CreateBracketedString(target.TableName);
            // A partition is analyzed under its index's id and its own number. Any other target
            // passes NULL as the partition, which asks the function for all partitions.
            cmd.Parameters.Add("@indexId", SqlDbType.Int).Value = partition != null ? partition.IndexSqlId : target.SqlId;
            cmd.Parameters.Add("@partition", SqlDbType.Int).Value = partition != null ? (object)partition.PartitionNumber : DBNull.Value;
            cmd.Parameters.Add("@mode", SqlDbType.NVarChar, 20).Value = mode;

            IndexWithPartitions withPartitions = target as IndexWithPartitions;
            List<AnalysisStateRecord> states = new List<AnalysisStateRecord>();
            AnalysisStateRecord total = NewState(target.Id);
            double fragSum = 0, densitySum = 0, recordSum = 0, fragmentSum = 0;
            bool hasDensity = false;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long pages = Convert.ToInt64(reader.GetValue(1));
                    // NULL statistics come back as -1. avg_page_space_used_in_percent and
                    // avg_record_size_in_bytes are NULL in LIMITED mode.
                    double frag = ToDouble(reader, 2), density = ToDouble(reader, 3), record = ToDouble(reader, 4), fragment = ToDouble(reader, 5);
                    // Partition states are built only for an IndexWithPartitions and matched by
                    // partition number. A row without a matching Partition still counts toward the
                    // total.
                    if (withPartitions != null)
                    {
                        int number = Convert.ToInt32(reader.GetValue(0));
                        Partition part = withPartitions.Partitions == null ? null : withPartitions.Partitions.Find(p => p.PartitionNumber == number);
                        if (part != null)
                        {
                            AnalysisStateRecord state = NewState(part.Id);
                            state.CountPages = pages;
                            state.AvgFragPercent = frag;
                            state.AvgPageDensity = density;
                            state.AvgRecordSize = record;
                            state.AvgPages = fragment;
                            states.Add(state);
                        }
                    }
                    total.CountPages += pages;
                    // A fragmentation of -1 counts as 0 in the sum, but its pages still count in
                    // the weight. For example, 100 pages at 10% and 300 pages at 30% give fragSum
                    // 10000 over weight 400, so the total is 25%.
                    fragSum += Math.Max(frag, 0) * pages;
                    fragmentSum += Math.Max(fragment, 0) * pages;
                    // Density and record size are summed only for rows that have them. If no row
                    // has them, the total reports -1 instead of 0.
                    if (density >= 0)
                    {
                        hasDensity = true;
                        densitySum += density * pages;
                        recordSum += record * pages;
                    }
                }
            }
            // The weight never falls below 1, so a target with no rows yields 0 fragmentation
            // instead of a division by zero.
            long weight = Math.Max(total.CountPages, 1);
            total.AvgFragPercent = fragSum / weight;
            total.AvgPages = fragmentSum / weight;
            total.AvgPageDensity = hasDensity ? densitySum / weight : -1;
            total.AvgRecordSize = hasDensity ? recordSum / weight : -1;
            // The total is always the last element, after any partition states.
            states.Add(total);
            return states;
        }

        private static AnalysisStateRecord NewState(int targetItemId)
        {
            AnalysisStateRecord state = new AnalysisStateRecord();
            state.TargetItemId = targetItemId;
            // WhenCounted is stamped in UTC when the state is created.
            state.WhenCounted = DateTime.UtcNow;
            state.CountPages = 0;
            return state;
        }

        private static double ToDouble(SqlDataReader reader, int ordinal)
        {
            // -1 stands for NULL, and callers of this helper treat negative values as "not
            // measured".
            return reader.IsDBNull(ordinal) ? -1 : Convert.ToDouble(reader.GetValue(ordinal));
        }
    }
}
