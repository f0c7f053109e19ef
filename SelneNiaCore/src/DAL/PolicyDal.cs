/*
 * Moves policy rows between the repository and the program through stored procedures. ReadPolicy
 * copies one result row into a PolicyRecord by advancing a shared column ordinal. InsertPolicy and
 * UpdatePolicy stamp the times, save the alert addresses, then send every writable column through
 * AddPolicyParameters. Run times are written only by UpdatePolicyRunTimes. UpdateSucess folds a
 * run's jobs into a single outcome, raises the matching alert, records the outcome and may add a
 * "not run in X days" alert. The helpers Flag, TextOrNull and DateOrNull turn bools, null text and
 * unset times into the values sent as parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace SelneNiaCore.DAL
{
    /// <summary>
    /// Reads and writes the Policy rows of the repository. The rules, resource checks and alerts of a policy are
    /// stored by their own DALs (PolicyToSDTIDal, PolicyToResourceCheckDal, PolicyToAlertDal), which
    /// CentralDal.InsertPolicy and CentralDal.UpdatePolicy call after the policy row is written.
    /// Times are UTC; DateTime.MinValue is stored as NULL and read back as DateTime.MinValue.
    /// </summary>
    public static class PolicyDal
    {
        /// <summary>
        /// Each of these names is used as CommandText with CommandType.StoredProcedure, so it must
        /// match the procedure's name exactly.
        /// </summary>
        private const string INSERT_Policy = "p_InsertPolicy";
        private const string UPDATE_Policy = "p_UpdatePolicy";
        private const string DELETE_PolicyAndTargets = "p_DeletePolicyAndTargets";
        private const string UPDATE_PolicyRunTimes = "p_UpdatePolicyRunTimes";
        private const string UPDATE_PolicyOutcome = "p_UpdatePolicyOutcome";

        /// <summary>
        /// Only the catch block of UpdateSucess writes to this logger.
        /// </summary>
        private static BBS.TracerX.Logger logX = BBS.TracerX.Logger.GetLogger("SelneNiaCore.DAL.PolicyDal");

        #region Read

        /// <summary>
        /// Reads one POLICY_ROW (the column order of p_GetAllPolicies, p_GetPolicy and p_GetEnabledPolicies),
        /// starting at the given ordinal; on return the ordinal is past the last policy column.
        /// </summary>
        public static void ReadPolicy(PolicyRecord item, SqlDataReader reader, ref int ordinal)
        {
            // The reader is not advanced here: the caller must already have called Read and
            // positioned it on the row.
            if (item == null) throw new ArgumentNullException("item");
            if (reader == null) throw new ArgumentNullException("reader");

            // Each read takes the current ordinal and then increments it, so these lines must
            // follow the procedures' column order exactly. Adding a column in the middle shifts
            // every read after it.
            item.idPolicy = SQLHelpers.GetInt32(reader, ordinal++);
            item.Name = SQLHelpers.GetString(reader, ordinal++);
            item.Description = SQLHelpers.GetString(reader, ordinal++);
            // Created and LastModified come back as written by InsertPolicy and UpdatePolicy, and
            // those methods stamp them in UTC.
            item.Created = SQLHelpers.GetDateTime(reader, ordinal++);
            item.LastModified = SQLHelpers.GetDateTime(reader, ordinal++);
            // Flags are tinyint columns written as 1 or 0 by Flag, and ByteToBool turns them back
            // into bools.
            item.IsEnabled = SQLHelpers.ByteToBool(reader, ordinal++);
            // Casting an int to an enum never checks the value, so a number the enum does not
            // define is kept as that bare number.
            item.SeverityLevel = (SeverityLevel)SQLHelpers.GetInt32(reader, ordinal++);
            item.IsToDo = SQLHelpers.ByteToBool(reader, ordinal++);
            item.ResponseType = (ResponseType)SQLHelpers.GetInt32(reader, ordinal++);
            item.AnalyzeType = (AnalyzeType)SQLHelpers.GetInt32(reader, ordinal++);
            item.AnalyzeFrequencyType = (AnalyzeFrequencyType)SQLHelpers.GetInt32(reader, ordinal++);
            item.AnalyzeFrequencyEvery = SQLHelpers.GetInt32(reader, ordinal++);
            item.IsFragmentation = SQLHelpers.ByteToBool(reader, ordinal++);
            item.FragmentationThreshold = SQLHelpers.GetDouble(reader, ordinal++);
            item.IsScanDensity = SQLHelpers.ByteToBool(reader, ordinal++);
            item.ScanDensityThreshold = SQLHelpers.GetDouble(reader, ordinal++);
            item.IsMinPageCount = SQLHelpers.ByteToBool(reader, ordinal++);
            item.MinPageCount = SQLHelpers.GetInt64(reader, ordinal++);
            item.IsMaxPageCount = SQLHelpers.ByteToBool(reader, ordinal++);
            item.MaxPageCount = SQLHelpers.GetInt64(reader, ordinal++);
            item.IndexType = (IndexType)SQLHelpers.GetInt32(reader, ordinal++);
            item.IndexPriorityType = (IndexPriorityType)SQLHelpers.GetInt32(reader, ordinal++);
            item.OptimizeScope = (OptimizeScope)SQLHelpers.GetInt32(reader, ordinal++);
            item.OptimizeTopX = SQLHelpers.GetInt32(reader, ordinal++);
            item.OptimizeTopPercent = SQLHelpers.GetInt32(reader, ordinal++);
            item.IsRebuildOnline = SQLHelpers.ByteToBool(reader, ordinal++);
            item.IsRebuildSortInTemp = SQLHelpers.ByteToBool(reader, ordinal++);
            item.PartitionResponse = (PartitionResponse)SQLHelpers.GetInt32(reader, ordinal++);
            item.RevertResponse = (RevertResponse)SQLHelpers.GetInt32(reader, ordinal++);
            item.UpdateStatistics = (UpdateStatistics)SQLHelpers.GetInt32(reader, ordinal++);
            item.UpdateStatisticsWith = (UpdateStatisticsWith)SQLHelpers.GetInt32(reader, ordinal++);
            item.UpdateStatisticsNumber = SQLHelpers.GetInt32(reader, ordinal++);
            item.UpdateStatisticsAutoRecompute = SQLHelpers.ByteToBool(reader, ordinal++);
            item.ScheduleType = (ScheduleType)SQLHelpers.GetInt32(reader, ordinal++);
            item.StartTime = SQLHelpers.GetDateTime(reader, ordinal++);
            item.IntervalMinutes = SQLHelpers.GetInt32(reader, ordinal++);
            item.OnSunday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.OnMonday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.OnTuesday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.OnWednesday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.OnThursday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.OnFriday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.OnSaturday = SQLHelpers.ByteToBool(reader, ordinal++);
            item.IsRestrictedToWindow = SQLHelpers.ByteToBool(reader, ordinal++);
            item.WindowStart = SQLHelpers.GetDateTime(reader, ordinal++);
            item.WindowEnd = SQLHelpers.GetDateTime(reader, ordinal++);
            item.IsForceStop = SQLHelpers.ByteToBool(reader, ordinal++);
            item.IsScheduled = SQLHelpers.ByteToBool(reader, ordinal++);
            // LastAutoRun and NextAutoRun are read here, but AddPolicyParameters never writes
            // them. Only UpdatePolicyRunTimes changes them.
            item.LastAutoRun = SQLHelpers.GetDateTime(reader, ordinal++);
            item.NextAutoRun = SQLHelpers.GetDateTime(reader, ordinal++);
            item.CancelRCKAfterDelayDuration = SQLHelpers.GetInt32(reader, ordinal++);
            item.CancelRCKAfterDelayFreq = (DelayFrequencyType)SQLHelpers.GetInt32(reader, ordinal++);
            item.EmailDefaultRecipient = SQLHelpers.ByteToBool(reader, ordinal++);
            item.SendEmailAlerts = SQLHelpers.ByteToBool(reader, ordinal++);
            // This is the last policy column. The caller can go on reading any columns that follow
            // from the ordinal left here.
            item.AlertEmailAddresses = SQLHelpers.GetString(reader, ordinal++);
        }

        #endregion

        #region Insert, update, delete

        /// <summary>
        /// Inserts the policy row and returns its new id (the caller stores it in policy.idPolicy).
        /// Created (when not set) and LastModified are set to now; its alert addresses join the stored address list.
        /// </summary>
        public static int InsertPolicy(Policy policy, string connectionString)
        {
            // A null connection string is rejected here, before any work starts.
            if (policy == null) throw new ArgumentNullException("policy");
            if (connectionString == null) throw new ArgumentNullException("connectionString");

            // One value of now is taken, so a new policy gets Created equal to LastModified.
            DateTime now = DateTime.UtcNow;
            // A Created value that is already set is kept. Only the unset value DateTime.MinValue
            // is replaced.
            if (policy.Created == DateTime.MinValue)
            {
                policy.Created = now;
            }
            policy.LastModified = now;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The addresses are saved first, on the same open connection and before the insert
                // command runs.
                EmailHelper.SaveEmailAddress(connection, policy.AlertEmailAddresses);
                using (SqlCommand cmd = new SqlCommand(INSERT_Policy, connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    AddPolicyParameters(cmd, policy);

                    // Only a decimal result counts as the new id. A null, a DBNull or any other
                    // type falls through to the exception below.
                    object o = cmd.ExecuteScalar();
                    if (o is decimal)
                    {
                        // decimal.ToInt32 drops any fraction and throws OverflowException if the
                        // value is outside the int range.
                        return decimal.ToInt32((decimal)o);
                    }
                }
            }
            // This is reached only when the scalar was not a decimal.
            throw new Exception(string.Format("Unable to insert the policy '{0}'.", policy.Name));
        }

        /// <summary>
        /// Updates the policy row (not its run times: see UpdatePolicyRunTimes). LastModified is set to now; its alert
        /// addresses join the stored address list.
        /// </summary>
        public static void UpdatePolicy(Policy policy, string connectionString)
        {
            if (policy == null) throw new ArgumentNullException("policy");
            if (connectionString == null) throw new ArgumentNullException("connectionString");

            // LastModified is changed on the object before the call, so it stays changed even if
            // the update throws.
            policy.LastModified = DateTime.UtcNow;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EmailHelper.SaveEmailAddress(connection, policy.AlertEmailAddresses);
                using (SqlCommand cmd = new SqlCommand(UPDATE_Policy, connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    // SqlClient binds stored-procedure parameters by name, so adding @idPolicy
                    // before the shared list is not an ordering requirement.
                    cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = policy.idPolicy;
                    AddPolicyParameters(cmd, policy);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the policy with its rules (PolicyToSDTI), resource checks and alerts.
        /// </summary>
        public static int DeletePolicyAndTargets(int idPolicy, string connectionString)
        {
            // The id is not checked. An id with no row gives whatever count the procedure reports.
            if (connectionString == null) throw new ArgumentNullException("connectionString");

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(DELETE_PolicyAndTargets, connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Deletes use the separate delete timeout, because they also remove the
                    // policy's rule, resource-check and alert rows.
                    cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                    cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = idPolicy;
                    // The returned value is the affected-row count reported by ExecuteNonQuery for
                    // the whole procedure, not only the policy row.
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Run times

        /// <summary>
        /// Stores the last and next automatic run times (UTC) of a policy; DateTime.MinValue is stored as NULL.
        /// </summary>
        public static int UpdatePolicyRunTimes(int idPolicy, DateTime lastAutoRun, DateTime nextAutoRun, string connectionString)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // This overload owns its connection: it opens it and disposes it when the call
                // returns.
                return UpdatePolicyRunTimes(idPolicy, lastAutoRun, nextAutoRun, connection);
            }
        }

        /// <summary>
        /// Stores the last and next automatic run times (UTC) of a policy; DateTime.MinValue is stored as NULL.
        /// </summary>
        public static int UpdatePolicyRunTimes(int idPolicy, DateTime lastAutoRun, DateTime nextAutoRun, SqlConnection connection)
        {
            // This overload leaves opening and closing to the caller, so several updates can share
            // one connection.
            GeneralDal.ValidateConnection(connection);

            using (SqlCommand cmd = new SqlCommand(UPDATE_PolicyRunTimes, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = idPolicy;
                // DateOrNull turns an unset time into NULL, so passing DateTime.MinValue clears
                // the stored run time.
                cmd.Parameters.Add("@LastAutoRun", SqlDbType.DateTime).Value = DateOrNull(lastAutoRun);
                cmd.Parameters.Add("@NextAutoRun", SqlDbType.DateTime).Value = DateOrNull(nextAutoRun);
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Records the outcome of a policy run and raises its alert: cancelled by a resource check, time expired
        /// (because of a resource check delay or not), failed (an action failed) or completed; when the run did not
        /// succeed and the last success is older than the policy's "not completed in X days" value, that alert too.
        /// Runs on a job thread, so it logs instead of throwing.
        /// </summary>
        public static void UpdateSucess(Policy policy)
        {
            // Everything below sits inside this try, both the alerts and the database write. A
            // failure in either is logged and never reaches the job thread.
            try
            {
                // The flags are OR-ed across all jobs, so a single job that expired or was
                // cancelled marks the whole run.
                bool timeExpired = false, delayed = false, cancelled = false;
                foreach (Chronos.ScheduledBatchJob job in policy.JobsProcessed)
                {
                    timeExpired |= job.TimeExpired;
                    delayed |= job.DelayedDueToResourceCheck;
                    cancelled |= job.CancelDueToResourceCheck;
                }
                // Being delayed by a resource check does not by itself make a run unsuccessful.
                // Only expiry, cancellation or a failed index does.
                bool success = !timeExpired && !cancelled && policy.FailedIndexes.Count == 0;
                // Exactly one outcome alert is raised, in this order of priority. For example, if
                // one job was cancelled and another expired, only PolicyCancelledDueToResChk is
                // generated.
                if (cancelled)
                    Alerting.Alert.Generate(Alerting.AlertId.PolicyCancelledDueToResChk, "", "", policy);
                else if (timeExpired)
                    Alerting.Alert.Generate(delayed ? Alerting.AlertId.PolicyTimeExpiredDueToResChk : Alerting.AlertId.PolicyTimeExpired, "", "", policy);
                else if (!success)
                {
                    // The alert text gets one line per failed index, in the form
                    // server.database.table.index.
                    System.Text.StringBuilder failed = new System.Text.StringBuilder("Failed indexes:");
                    foreach (Index index in policy.FailedIndexes.Values)
                        failed.AppendFormat("\n{0}.{1}.{2}.{3}", index.ServerName, index.DatabaseName, index.TableName, index.IndexName);
                    Alerting.Alert.Generate(Alerting.AlertId.PolicyFailed, "", failed.ToString(), policy);
                }
                else
                    Alerting.Alert.Generate(Alerting.AlertId.PolicyCompleted, "", "", policy);

                // This holds the scalar that p_UpdatePolicyOutcome returns. It is used below as
                // the last successful run only when it is a DateTime.
                object lastSuccess;
                using (SqlConnection connection = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                using (SqlCommand cmd = new SqlCommand(UPDATE_PolicyOutcome, connection))
                {
                    connection.Open();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    cmd.Parameters.Add("@idPolicy", SqlDbType.Int).Value = policy.idPolicy;
                    cmd.Parameters.Add("@Success", SqlDbType.TinyInt).Value = Flag(success);
                    // The finish time sent is the policy's LastAutoRun as it stands now. An unset
                    // value is stored as NULL.
                    cmd.Parameters.Add("@RunFinish", SqlDbType.DateTime).Value = DateOrNull(policy.LastAutoRun);
                    lastSuccess = cmd.ExecuteScalar();
                }
                int days;
                // The days check runs only after an unsuccessful run, and only when the policy's
                // alert value parses as an integer. A missing or non-numeric value skips it.
                if (!success && int.TryParse(policy.AlertPolicyValue(Alerting.AlertId.PolicyDidNotRunInXDays), out days))
                {
                    // When no DateTime came back, for example a DBNull, the policy's Created time
                    // is used instead.
                    DateTime since = lastSuccess is DateTime ? (DateTime)lastSuccess : policy.Created;
                    // For example, with days = 3 and the last success 5 days ago, 5 > 3 and the
                    // alert fires. If that time is unset, no alert is raised. The comparison is
                    // strict, so exactly 3 days does not trigger it.
                    if (since != DateTime.MinValue && DateTime.UtcNow - since > TimeSpan.FromDays(days))
                        Alerting.Alert.Generate(Alerting.AlertId.PolicyDidNotRunInXDays, days.ToString(), "", policy);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the policy's name and then swallowed, so callers
                // cannot tell that the outcome was not recorded.
                logX.Error("UpdateSucess(" + policy.Name + ")", ex);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The writable columns of p_InsertPolicy and p_UpdatePolicy (all but the id and the run times).
        /// </summary>
        private static void AddPolicyParameters(SqlCommand cmd, PolicyRecord p)
        {
            // A null Name is sent as an empty string, unlike Description and AlertEmailAddresses,
            // which send NULL for null.
            cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = p.Name ?? "";
            // A size of -1 declares nvarchar(max), so the length of the text is not limited by the
            // parameter.
            cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = TextOrNull(p.Description);
            // Dates go through DateOrNull, so an unset time is stored as NULL and a time out of
            // range is clamped.
            cmd.Parameters.Add("@Created", SqlDbType.DateTime).Value = DateOrNull(p.Created);
            cmd.Parameters.Add("@LastModified", SqlDbType.DateTime).Value = DateOrNull(p.LastModified);
            // Each bool becomes a tinyint 1 or 0 through Flag, matching the ByteToBool reads in
            // ReadPolicy.
            cmd.Parameters.Add("@IsEnabled", SqlDbType.TinyInt).Value = Flag(p.IsEnabled);
            cmd.Parameters.Add("@SeverityLevel", SqlDbType.Int).Value = (int)p.SeverityLevel;
            cmd.Parameters.Add("@IsToDo", SqlDbType.TinyInt).Value = Flag(p.IsToDo);
            cmd.Parameters.Add("@ResponseType", SqlDbType.Int).Value = (int)p.ResponseType;
            cmd.Parameters.Add("@AnalyzeType", SqlDbType.Int).Value = (int)p.AnalyzeType;
            cmd.Parameters.Add("@AnalyzeFrequencyType", SqlDbType.Int).Value = (int)p.AnalyzeFrequencyType;
            cmd.Parameters.Add("@AnalyzeFrequencyEvery", SqlDbType.Int).Value = p.AnalyzeFrequencyEvery;
            cmd.Parameters.Add("@IsFragmentation", SqlDbType.TinyInt).Value = Flag(p.IsFragmentation);
            // SqlDbType.Float is SQL's 8-byte float, which matches the double threshold fields.
            cmd.Parameters.Add("@FragmentationThreshold", SqlDbType.Float).Value = p.FragmentationThreshold;
            cmd.Parameters.Add("@IsScanDensity", SqlDbType.TinyInt).Value = Flag(p.IsScanDensity);
            cmd.Parameters.Add("@ScanDensityThreshold", SqlDbType.Float).Value = p.ScanDensityThreshold;
            cmd.Parameters.Add("@IsMinPageCount", SqlDbType.TinyInt).Value = Flag(p.IsMinPageCount);
            // The page counts are long, so they are sent as BigInt.
            cmd.Parameters.Add("@MinPageCount", SqlDbType.BigInt).Value = p.MinPageCount;
            cmd.Parameters.Add("@IsMaxPageCount", SqlDbType.TinyInt).Value = Flag(p.IsMaxPageCount);
            cmd.Parameters.Add("@MaxPageCount", SqlDbType.BigInt).Value = p.MaxPageCount;
            cmd.Parameters.Add("@IndexType", SqlDbType.Int).Value = (int)p.IndexType;
            cmd.Parameters.Add("@IndexPriorityType", SqlDbType.Int).Value = (int)p.IndexPriorityType;
            cmd.Parameters.Add("@OptimizeScope", SqlDbType.Int).Value = (int)p.OptimizeScope;
            cmd.Parameters.Add("@OptimizeTopX", SqlDbType.Int).Value = p.OptimizeTopX;
            cmd.Parameters.Add("@OptimizeTopPercent", SqlDbType.Int).Value = p.OptimizeTopPercent;
            cmd.Parameters.Add("@IsRebuildOnline", SqlDbType.TinyInt).Value = Flag(p.IsRebuildOnline);
            cmd.Parameters.Add("@IsRebuildSortInTemp", SqlDbType.TinyInt).Value = Flag(p.IsRebuildSortInTemp);
            cmd.Parameters.Add("@PartitionResponse", SqlDbType.Int).Value = (int)p.PartitionResponse;
            cmd.Parameters.Add("@RevertResponse", SqlDbType.Int).Value = (int)p.RevertResponse;
            cmd.Parameters.Add("@UpdateStatistics", SqlDbType.Int).Value = (int)p.UpdateStatistics;
            cmd.Parameters.Add("@UpdateStatisticsWith", SqlDbType.Int).Value = (int)p.UpdateStatisticsWith;
            cmd.Parameters.Add("@UpdateStatisticsNumber", SqlDbType.Int).Value = p.UpdateStatisticsNumber;
            cmd.Parameters.Add("@UpdateStatisticsAutoRecompute", SqlDbType.TinyInt).Value = Flag(p.UpdateStatisticsAutoRecompute);
            cmd.Parameters.Add("@ScheduleType", SqlDbType.Int).Value = (int)p.ScheduleType;
            cmd.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = DateOrNull(p.StartTime);
            cmd.Parameters.Add("@IntervalMinutes", SqlDbType.Int).Value = p.IntervalMinutes;
            cmd.Parameters.Add("@OnSunday", SqlDbType.TinyInt).Value = Flag(p.OnSunday);
            cmd.Parameters.Add("@OnMonday", SqlDbType.TinyInt).Value = Flag(p.OnMonday);
            cmd.Parameters.Add("@OnTuesday", SqlDbType.TinyInt).Value = Flag(p.OnTuesday);
            cmd.Parameters.Add("@OnWednesday", SqlDbType.TinyInt).Value = Flag(p.OnWednesday);
            cmd.Parameters.Add("@OnThursday", SqlDbType.TinyInt).Value = Flag(p.OnThursday);
            cmd.Parameters.Add("@OnFriday", SqlDbType.TinyInt).Value = Flag(p.OnFriday);
            cmd.Parameters.Add("@OnSaturday", SqlDbType.TinyInt).Value = Flag(p.OnSaturday);
            cmd.Parameters.Add("@IsRestrictedToWindow", SqlDbType.TinyInt).Value = Flag(p.IsRestrictedToWindow);
            cmd.Parameters.Add("@WindowStart", SqlDbType.DateTime).Value = DateOrNull(p.WindowStart);
            cmd.Parameters.Add("@WindowEnd", SqlDbType.DateTime).Value = DateOrNull(p.WindowEnd);
            cmd.Parameters.Add("@IsForceStop", SqlDbType.TinyInt).Value = Flag(p.IsForceStop);
            // IsScheduled is written here, but the run times are not. Those are written only by
            // UpdatePolicyRunTimes.
            cmd.Parameters.Add("@IsScheduled", SqlDbType.TinyInt).Value = Flag(p.IsScheduled);
            cmd.Parameters.Add("@CancelRCKAfterDelayDuration", SqlDbType.Int).Value = p.CancelRCKAfterDelayDuration;
            cmd.Parameters.Add("@CancelRCKAfterDelayFreq", SqlDbType.Int).Value = (int)p.CancelRCKAfterDelayFreq;
            cmd.Parameters.Add("@EmailDefaultRecipient", SqlDbType.TinyInt).Value = Flag(p.EmailDefaultRecipient);
            cmd.Parameters.Add("@SendEmailAlerts", SqlDbType.TinyInt).Value = Flag(p.SendEmailAlerts);
            // These addresses were already passed to EmailHelper.SaveEmailAddress before this
            // command was built.
            cmd.Parameters.Add("@AlertEmailAddresses", SqlDbType.NVarChar, -1).Value = TextOrNull(p.AlertEmailAddresses);
        }

        /// <summary>
        /// A bool becomes a byte, 1 or 0, for tinyint parameters.
        /// </summary>
        private static byte Flag(bool value)
        {
            return value ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Only null becomes DBNull. An empty string is sent as an empty string.
        /// </summary>
        private static object TextOrNull(string value)
        {
            return value == null ? (object)DBNull.Value : value;
        }

        /// <summary>
        /// DateTime.MinValue (not set) becomes NULL; times outside the range of a SQL datetime are clamped to it.
        /// </summary>
        private static object DateOrNull(DateTime value)
        {
            // Unset means exactly DateTime.MinValue. Any other time is kept as a value, even if it
            // is early.
            if (value == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            // Times below the SQL datetime range are raised to its minimum rather than stored as
            // NULL. For example, DateTime.MinValue.AddDays(1) is stored as SqlDateTime.MinValue.
            if (value < SqlDateTime.MinValue.Value)
            {
                return SqlDateTime.MinValue.Value;
            }
            // Times past the SQL datetime range, such as DateTime.MaxValue, are lowered to its
            // maximum.
            if (value > SqlDateTime.MaxValue.Value)
            {
                return SqlDateTime.MaxValue.Value;
            }
            return value;
        }

        #endregion
    }
}
