/*
 * Runs one maintenance action (an analyze, reorganize or rebuild) against one index or partition,
 * records its timing and outcome in an ActivityLogRecord, and supplies alert details for it by
 * implementing IAlertInfo. A caller first calls BuildPreRunResults to create the log record, then
 * Run or Run(ref SqlCommand). For scheduled actions, Run first passes through AllowAction, which
 * loops over cancellation, time-window and resource checks; CheckServerState sleeps a minute each
 * time the resource check refuses. When the action is allowed, an optional UPDATE STATISTICS built
 * by GetUpdateStatisticsQuery runs first, then CoreActionEngine performs the action and returns
 * analysis state records, which get ids and are applied to the target index. Failures are written
 * to the log record, a severe SqlException aborts the parent job, and UpdateParentPolicy adds the
 * index to the owning policy's failed list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using BBS.TracerX;
using SelneNiaCore.Chronos;
using SelneNiaCore.DAL;
using SelneNiaCore.ResourceCheck;

// Important:  Any methods present in both Run and Run(cmd) must be updated
// in both places if there are changes made.

namespace SelneNiaCore
{
    // Encapsulates all logic surrounding a particular action against a particular target.
    public class Action : SelneNiaCore.Alerting.IAlertInfo
    {
        private ActionType _actionType;
        private Index _targetIndex;
        /// <summary>
        /// Created by BuildPreRunResults. Run and the BatchId property dereference it, so they need
        /// that call first.
        /// </summary>
        private ActivityLogRecord _lastLog;
        /// <summary>
        /// Analysis state records returned by the last CoreActionEngine call. Only the action
        /// dispatch in Run assigns it, so a refused or failed run leaves whatever it held before
        /// (null on a new Action).
        /// </summary>
        private List<AnalysisStateRecord> _lastState;
        /// <summary>
        /// When true, Run gates the action through AllowAction. When false it runs at once, with no
        /// cancellation, time-window or resource checks.
        /// </summary>
        private bool _isScheduled;
        /// <summary>
        /// Set by CheckServerState on the first refused resource check and reset at the start of
        /// each AllowAction call. It limits the delay alert to one per call and enables both the
        /// cancel-after-delay check and the continue-after-delay alert.
        /// </summary>
        private bool _delayedDueToResourceCheck;
        /// <summary>
        /// Owning job. AllowAction refuses any scheduled action whose parent is not a
        /// ScheduledBatchJob, and every policy lookup in this class goes through it.
        /// </summary>
        private BatchJob _parent;
        /// <summary>
        /// These two flags choose whether UPDATE STATISTICS runs before the action and whether it
        /// names the index. The three fields after them are shared by both MarkTo methods, so the
        /// options from the later call win.
        /// </summary>
        private bool _updateTableStats;
        private bool _updateIndexStats;
        private UpdateStatisticsWith _updateStatisticsWith;
        private int _updateStatisticsNumber;
        private bool _updateStatisticsAutoRecompute;

        /// <summary>
        /// The parent is not set here and must be assigned through Parent before a scheduled run.
        /// The log record does not exist until BuildPreRunResults is called.
        /// </summary>
        public Action(ActionType action, Index target, bool isScheduled)
        {
            _actionType = action;
            _isScheduled = isScheduled;
            _targetIndex = target;
            _delayedDueToResourceCheck = false;
        }

        #region Properties

        public BatchJob Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ActionType ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        /// <summary>
        /// Reads and writes through the log record, so it throws NullReferenceException until
        /// BuildPreRunResults has created that record.
        /// </summary>
        public int BatchId
        {
            get { return _lastLog.BatchId; }
            set { _lastLog.BatchId = value; }
        }

        public Index TargetIndex
        {
            get { return _targetIndex; }
            set { _targetIndex = value; }
        }

        public ActivityLogRecord LogResult
        {
            get { return _lastLog; }
            set { _lastLog = value; }
        }

        public List<AnalysisStateRecord> StateResult
        {
            get { return _lastState; }
            set { _lastState = value; }
        }

        public bool IsScheduled
        {
            get { return _isScheduled; }
            set { _isScheduled = value; }
        }

        #endregion

        /// <summary>
        /// Returns the owning policy's value for the alert, or an empty string when the parent is
        /// not a ScheduledBatchJob or has no policy owner. AlertPolicyName, AlertRecipientList,
        /// AlertSendEmail and AlertAddToEventLog follow the same fallback pattern with their own
        /// defaults.
        /// </summary>
        public string AlertPolicyValue(SelneNiaCore.Alerting.AlertId id)
        {
            if (Parent != null && Parent is ScheduledBatchJob)
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    return ((ScheduledBatchJob) Parent).PolicyOwner.AlertPolicyValue(id);
                }
            }
            return "";
        }

        public int AlertPolicyId(Alerting.AlertId id)
        {
            if (Parent != null && Parent is ScheduledBatchJob)
                // policy id only relevant when policy is being run
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    return ((ScheduledBatchJob) Parent).PolicyOwner.AlertPolicyId(id);
                }
            }
            // The same sentinel ActivityLogRecord assigns to its unset ids, returned when no
            // policy owns the run.
            return -2000000001;
        }

        public string AlertPolicyName(Alerting.AlertId id)
        {
            if (Parent != null && Parent is ScheduledBatchJob)
                // policy name only relevant when policy is being run
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    return ((ScheduledBatchJob) Parent).PolicyOwner.AlertPolicyName(id);
                }
            }
            return "";
        }

        /// <summary>
        /// Joins the policy's alert text, if any, to this action's own description. Without a
        /// policy the result starts with the two newlines, followed by the action text.
        /// </summary>
        public string AlertText(Alerting.AlertId id)
        {
            string alertText = String.Empty;
            if (Parent != null && Parent is ScheduledBatchJob)
                // policy name only relevant when policy is being run
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    alertText = ((ScheduledBatchJob) Parent).PolicyOwner.AlertText(id);
                }
            }

            alertText = alertText + "\n\n" + AlertText();
            return alertText;
        }

        /// <summary>
        /// Builds a multi-line description from the action name and the target's server, database,
        /// table and index; a Partition target also adds its SqlId. Run flattens the newlines to
        /// spaces for its log lines.
        /// </summary>
        public string AlertText()
        {
            var sb = new StringBuilder();
            sb.Append("Action: " + ActivityLog.GetActionTypeString(_actionType));

            if (_targetIndex != null)
            {
                sb.Append("\nServer: " + _targetIndex.ServerName
                    + "\nDatabase: " + _targetIndex.DatabaseName
                    + "\nTable: " + _targetIndex.TableName
                    + "\nIndex: " + _targetIndex.Name);

                if (_targetIndex is Partition)
                {
                    sb.Append("\nPartition: " + _targetIndex.SqlId);
                }
            }

            return sb.ToString();
        }

        public int AlertIndexId(Alerting.AlertId id)
        {
            // Falls back to the same sentinel as AlertPolicyId when no target is set.
            return TargetIndex != null ? TargetIndex.Id : -2000000001;
        }

        public int AlertIndexActionType(Alerting.AlertId id)
        {
            // The enum's underlying integer value.
            return (int) ActionType;
        }

        public IEnumerable<string> AlertRecipientList(Alerting.AlertId id)
        {
            IEnumerable<string> list = new List<string>();
            if (Parent != null && Parent is ScheduledBatchJob) // email only relevant when policy is being run
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    list = ((ScheduledBatchJob) Parent).PolicyOwner.AlertRecipientList(id);
                }
            }
            return list;
        }

        public bool AlertSendEmail(Alerting.AlertId id)
        {
            if (Parent != null && Parent is ScheduledBatchJob) // email only relevant when policy is being run
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    return ((ScheduledBatchJob) Parent).PolicyOwner.AlertSendEmail(id);
                }
            }
            return false;
        }

        public bool AlertAddToEventLog(Alerting.AlertId id)
        {
            if (Parent != null && Parent is ScheduledBatchJob) // event log only relevant when policy is being run
            {
                if (((ScheduledBatchJob) Parent).PolicyOwner != null)
                {
                    return ((ScheduledBatchJob) Parent).PolicyOwner.AlertAddToEventLog(id);
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the owning policy asks rebuilds to sort in tempdb. It is passed as the last flag
        /// to CoreActionEngine.Rebuild and is false when no policy owns the run.
        /// </summary>
        private bool IsSortInTempDB()
        {
            if (_parent != null && _parent is ScheduledBatchJob)
            {
                var job = (ScheduledBatchJob)_parent;
                if (job.PolicyOwner != null)
                {
                    return job.PolicyOwner.IsRebuildSortInTemp;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by all Action instances for info, error and verbose tracing.
        /// </summary>
        private static Logger logX = Logger.GetLogger("SelneNiaCore.Action"); // Log file

        #region Public Methods

        /// <summary>
        /// Gates a scheduled action, returning false with a reason in details when it must not run.
        /// Each loop pass checks the policy's cancellation flags, then the job's legal time window,
        /// then the resource check. Only a passing resource check leaves the loop, and each failing
        /// one has already slept 60 seconds, so the loop blocks for as long as resources stay over
        /// threshold and no cancellation or time limit stops it.
        /// </summary>
        private bool AllowAction(ref string details)
        {
            bool rtn = true;
            // Reset so that the delay alerts and the cancel-after-delay timer apply only to this
            // call.
            _delayedDueToResourceCheck = false;

            if (_parent is ScheduledBatchJob)
            {
                var parent = (ScheduledBatchJob) _parent;
                // Start of the resource-check wait. CancelAfterRCKDelay measures the elapsed delay
                // from here, not from the scheduled start.
                var resChkStart = DateTime.UtcNow;

                while (true) //Check if resource check is satisfied
                {
                    if (parent.PolicyOwner != null)
                    {
                        // The timeout is checked only after at least one refused pass, and only
                        // while the job is not already cancelled. The result is stored on the job
                        // and read back by the check that follows.
                        if (_delayedDueToResourceCheck && !parent.CancelDueToResourceCheck)
                        {
                            // Action has been delayed at least once
                            parent.CancelDueToResourceCheck = CancelAfterRCKDelay(parent.PolicyOwner, resChkStart);
                        }

                        if (parent.CancelDueToResourceCheck)
                        {
                            rtn = false;
                            details = "Batch has been cancelled due to the resource check delaying the policy past the max threshold defined for the policy.";
                            return rtn;
                        }
                        
                        if (parent.PolicyOwner.IsCancelled)
                        {
                            rtn = false;
                            details = "Attempt to execute action failed:  " + parent.PolicyOwner.CancelledReason;
                            return rtn;
                        }
                    }

                    // ActualStart is overwritten on every pass, so after resource-check delays it
                    // holds the time of the last pass, not of the first attempt.
                    _lastLog.ActualStart = DateTime.UtcNow;
                    // The job returns the time it considers legal for execution. If that time is
                    // earlier or later than now by more than ChronosEngine.Tolerance, the action
                    // is refused and the job is marked TimeExpired.
                    DateTime res = parent.InsureIsLegalTimeToExecute(_lastLog.ActualStart);
                    if (res != _lastLog.ActualStart)
                    {
                        TimeSpan diffOfTime;
                        if (res > _lastLog.ActualStart)
                        {
                            diffOfTime = res - _lastLog.ActualStart;
                        }
                        else
                        {
                            diffOfTime = _lastLog.ActualStart - res;
                        }
                        if (diffOfTime > ChronosEngine.Tolerance)
                        {
                            rtn = false; // Job is NOT allowed
                            details = String.Format(
                                "Attempt to execute action failed: Not in valid time window at {0} (UTC: {1})",
                                DateTime.Now, DateTime.UtcNow);
                            if (parent != null)
                            {
                                parent.TimeExpired = true;
                            }
                            return rtn;
                        }
                    }

                    if (CheckServerState(parent))
                    {
                        // Server is in an OK state (Job.. resource check satisfied).
                        // Break loop
                        break;
                    }
                    // Server not OK, retry loop
                }
            }
            else
            {
                // Any other parent, including null, fails at once without entering the loop.
                rtn = false;
                details = "Attempt to execute action failed:  Scheduled actions must be owned by scheduled jobs.";
            }

            // Only an action that waited on the resource check and then passed raises the continue
            // alert; a refusal after a delay raises nothing here.
            if (_delayedDueToResourceCheck)
            {
                if (rtn)
                {
                    SelneNiaCore.Alerting.Alert.Generate(SelneNiaCore.Alerting.AlertId.PolicyContinueAfterDelay, 
                                                          String.Empty, 
                                                          String.Empty, 
                                                          this);
                }
            }
            return rtn;
        }

        /// <summary>
        /// Returns true once the time since attemptedStart exceeds the policy's cancel-after-delay
        /// limit. For example, Hours with a duration of 2 gives a two-hour limit, so a wait of 2 h
        /// 1 min returns true and a wait of 1 h 59 min returns false. Never returns false
        /// immediately.
        /// </summary>
        private bool CancelAfterRCKDelay(Policy policy, DateTime attemptedStart)
        {
            // A frequency with no case leaves MaxValue, which no elapsed time can exceed, so it
            // behaves like Never.
            TimeSpan ts = TimeSpan.MaxValue;
            switch (policy.CancelRCKAfterDelayFreq)
            {
                case DelayFrequencyType.Never:
                    return false;
                case DelayFrequencyType.Minutes:
                    ts = TimeSpan.FromMinutes(policy.CancelRCKAfterDelayDuration);
                    break;
                case DelayFrequencyType.Hours:
                    ts = TimeSpan.FromHours(policy.CancelRCKAfterDelayDuration);
                    break;
                case DelayFrequencyType.Days:
                    ts = TimeSpan.FromDays(policy.CancelRCKAfterDelayDuration);
                    break;
            }
            if ((DateTime.UtcNow - attemptedStart) > ts)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the action with its own connections and returns _lastLog.Success. Exceptions raised
        /// inside the try block are recorded in the log record and logged rather than rethrown.
        /// </summary>
        public bool Run()
        {
            bool allowed = true;
            var details = "";
            // Note:  Action.AlertText(SelneNiaCore.Alerting.AlertId.None) could use id but sometimes we'd have to pass
            // in None so we don't get context. 

            string alertText = AlertText(SelneNiaCore.Alerting.AlertId.None).Replace("\n", " ");

            // BuildPreRunResults must run first, because every later step writes into this record.
            if (_lastLog == null)
            {
                throw new Exception("Call CommitPreRunResults prior to running an action.");
            }
            // Set before the checks so that a refusal or exception still leaves a start time.
            // AllowAction overwrites it on each pass.
            _lastLog.ActualStart = DateTime.UtcNow;
            try
            {
                // Unscheduled actions skip AllowAction entirely, so allowed stays true.
                if (_isScheduled)
                {
                    allowed = AllowAction(ref details);

                    // The policy name is prefixed only to the local text used in log lines.
                    if (_parent is ScheduledBatchJob && ((ScheduledBatchJob)_parent).PolicyOwner != null)
                    {
                        alertText = "Policy: " + ((ScheduledBatchJob) _parent).PolicyOwner.Name + "  " + alertText;
                    }
                }

                if (allowed)
                {
                    // Statistics are updated before the action. UpdateStatisticsNow logs and
                    // swallows its own exceptions, so a failed statistics update neither stops nor
                    // fails the action.
                    if (_updateIndexStats || _updateTableStats)
                    {
                        this.UpdateStatisticsNow();
                    }
                    logX.Info("Run Action: " + alertText);
                    // Run actions, result is a list of AnalysisStateRecords which indicate the new state of the target
                    switch (_actionType)
                    {
                        case ActionType.AnalyzeFast:
                            _lastState = CoreActionEngine.AnalyzeFast(_targetIndex);
                            break;
                        case ActionType.AnalyzeThorough:
                            _lastState = CoreActionEngine.AnalyzeThorough(_targetIndex);
                            break;
                        case ActionType.Reorganize:
                            _lastState = CoreActionEngine.Reorganize(_targetIndex, false);
                            break;
                        case ActionType.Rebuild:
                            _lastState = CoreActionEngine.Rebuild(_targetIndex, false, false, this.IsSortInTempDB());
                            break;
                        case ActionType.AnalyzeThoroughSampled:
                            _lastState = CoreActionEngine.AnalyzeThoroughSampled(_targetIndex);
                            break;
                        case ActionType.RebuildOnline:
                            _lastState = CoreActionEngine.Rebuild(_targetIndex, false, true, this.IsSortInTempDB());
                            break;
                        // An ActionType without a case throws here, and the catch below records it
                        // as a failed action.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // The three defragment actions go through CheckDefragResults, which sets
                    // Success to true just as the analyze branch does.
                    if (_actionType == ActionType.Rebuild
                        || _actionType == ActionType.RebuildOnline
                        || _actionType == ActionType.Reorganize)
                    {
                        CheckDefragResults();
                    }
                    else
                    {
                        _lastLog.Success = true;
                    }
                }
                else
                {
                    // details holds the reason AllowAction gave.
                    _lastLog.Success = false;
                    _lastLog.Details = details;
                }
            }
            catch (Exception ex)
            {
                _lastLog.Success = false;
                _lastLog.Details = ex.Message;
                // SQL Server severities of 20 and above are fatal errors, so the parent job is
                // told to abort with ServerFailure in addition to this action failing.
                if (ex is SqlException && ((SqlException) ex).Class >= 20)
                {
                    _parent.AbortJob(CancelBatch.ServerFailure);
                }
                ExceptionLogger.Log("Run()", ex);
            }

            // The finish time is stamped whether the action succeeded, was refused or threw.
            _lastLog.ActualFinish = DateTime.UtcNow;
            if (_lastLog.Success)
            {
                logX.Info("Run Action Complete: " + alertText);
            }
            else
            {
                logX.Error("Run Action Failed: " + _lastLog.Details + "\n" + alertText);
            }

            // Each returned state record gets a repository id and is applied to the index in list
            // order. AnalysisStateFinish ends as the last id obtained; for example, records given
            // 41 and 42 leave it at 42. A record whose id cannot be obtained is logged and not
            // applied.
            if (_lastState != null)
            {
                int stateId;
                foreach (AnalysisStateRecord stateRec in _lastState)
                {
                    if (!CoreGlobals.AnalysisStateIdGenerator.GetNextId(out stateId))
                    {
                        logX.Error("Unable to obtain analysis state id from repository");
                    }
                    else
                    {
                        stateRec.Id = stateId;
                        _lastLog.AnalysisStateFinish = stateId;
                        _targetIndex.SetAnalysisState(stateRec);
                    }
                }
            }

            // Runs after the log is final because it reads Success.
            UpdateParentPolicy(); // Check to see if policy needs to be updated due to failure.

            return _lastLog.Success;
        }

        /// <summary>
        /// Owns a fresh SqlCommand for the statistics update and disposes it afterwards. The ref
        /// overload only uses the command it is given.
        /// </summary>
        private void UpdateStatisticsNow()
        {
            var cmd = new SqlCommand();
            try
            {
                UpdateStatisticsNow(ref cmd);
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Points cmd at a new connection to the target's server and database and runs the
        /// generated statement with CommandTimeout 0, which waits without limit. The connection is
        /// closed when done. Any exception is logged and swallowed, so callers cannot tell whether
        /// statistics were updated.
        /// </summary>
        private void UpdateStatisticsNow(ref SqlCommand cmd)
        {
            try
            {
                // The trace label says Index Stats when the index flag is set and Table Stats
                // otherwise, matching the statement GetUpdateStatisticsQuery builds.
                using (logX.VerboseCall(String.Format("UpdateStatisticsNow({0} - {1})", 
                                                      _updateIndexStats ? "Index Stats" : "Table Stats", 
                                                      this.AlertText())))
                {
                    using (SqlConnection conn = SQLHelpers.GetConnection(_targetIndex.ServerName, _targetIndex.DatabaseName))
                    {
                        // Replaces any connection the command held. The new connection is disposed
                        // when the using block ends.
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = 0;
                        cmd.CommandText = this.GetUpdateStatisticsQuery();
                        logX.Verbose(cmd.CommandText);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("UpdateStatisticsNow() Exception: ", ex);
            }
        }

        /// <summary>
        /// Builds a batch that switches to the target database and updates statistics on
        /// schema.table, naming the index only when index statistics were requested, then appends
        /// the WITH options. Example: index stats, SamplePercent, number 20 and recompute off give
        /// UPDATE STATISTICS schema.table index WITH SAMPLE 20 PERCENT, NORECOMPUTE, with each name
        /// passed through SQLHelpers.CreateBracketedString.
        /// </summary>
        private string GetUpdateStatisticsQuery()
        {
            var sb = new StringBuilder(128);
            sb.AppendLine(String.Format("use {0} ", SQLHelpers.CreateBracketedString(_targetIndex.DatabaseName)));
            sb.AppendFormat("UPDATE STATISTICS {0} ", String.Format("{0}.{1}", SQLHelpers.CreateBracketedString(_targetIndex.SchemaName), SQLHelpers.CreateBracketedString(_targetIndex.TableName)));

            // When both flags are set this branch still applies, so index-level statistics take
            // precedence over table-wide ones.
            if (_updateIndexStats)
            {
                sb.AppendFormat(" {0} ", SQLHelpers.CreateBracketedString(_targetIndex.IndexName));
            }

            // NORECOMPUTE is added whenever automatic recompute is off. The number is used only by
            // the two SAMPLE options.
            switch (_updateStatisticsWith)
            {
                // Blank with recompute on emits no WITH clause at all, and so does an option
                // without a case.
                case UpdateStatisticsWith.Blank:
                    if (!_updateStatisticsAutoRecompute)
                    {
                        sb.Append(" WITH NORECOMPUTE ");
                    }
                    break;
                case UpdateStatisticsWith.FullScan:
                    sb.Append(_updateStatisticsAutoRecompute ? " WITH FULLSCAN " : " WITH FULLSCAN, NORECOMPUTE ");
                    break;
                case UpdateStatisticsWith.SamplePercent:
                    sb.AppendFormat(_updateStatisticsAutoRecompute
                                        ? " WITH SAMPLE {0} PERCENT "
                                        : " WITH SAMPLE {0} PERCENT, NORECOMPUTE ",
                                    _updateStatisticsNumber);
                    break;
                case UpdateStatisticsWith.SampleRows:
                    sb.AppendFormat(_updateStatisticsAutoRecompute
                                        ? " WITH SAMPLE {0} ROWS "
                                        : " WITH SAMPLE {0} ROWS, NORECOMPUTE ",
                                    _updateStatisticsNumber);
                    break;
                case UpdateStatisticsWith.Resample:
                    sb.Append(_updateStatisticsAutoRecompute ? " WITH RESAMPLE " : " WITH RESAMPLE, NORECOMPUTE ");
                    break;
            }
            return sb.ToString();
        }

        // Returns false (after waiting) if server not in acceptable state, true if server is OK
        private bool CheckServerState(ScheduledBatchJob parent)
        {
            ResourceCheckResult rskRslt = null;
            // rskRslt is filled by the check and may still be null on refusal; it only shapes the
            // alert text.
            if (ResourceCheck.ResourceCheck.AllowJobRun(parent, _targetIndex, ref rskRslt))
            {
                return true;
            }

            logX.Info("Resource Check is delaying policy " + (parent.PolicyOwner != null ? parent.PolicyOwner.Name : "(null)")); 
            // Only the first refusal within an AllowAction call sets the flags and raises the
            // delayed alert. Later refusals just log and wait.
            if (!_delayedDueToResourceCheck)
            {
                _delayedDueToResourceCheck = true;
                parent.DelayedDueToResourceCheck = true;
                if (rskRslt != null)
                {
                    string currentValue = String.Empty;
                    if (rskRslt.Value != null && !String.IsNullOrEmpty(rskRslt.Value.ToString()))
                    {
                        currentValue = "\nCurrent Resource Check Value: " + rskRslt.Value;
                    }
                    SelneNiaCore.Alerting.Alert.Generate(SelneNiaCore.Alerting.AlertId.PolicyDelayedDueToResChk, 
                                                          String.Empty, 
                                                          "Resource Check: " + rskRslt.Rec.Name + " " + rskRslt.Rec.ComparisonName + " " + rskRslt.Rec.Value + currentValue, 
                                                          this);
                }
                else
                {
                    SelneNiaCore.Alerting.Alert.Generate(SelneNiaCore.Alerting.AlertId.PolicyDelayedDueToResChk, 
                                                          String.Empty, 
                                                          "Resource Check: Null result!", 
                                                          this);
                }
            }
            // Waits a minute before AllowAction loops back to recheck cancellation, the time
            // window and resources. This blocks the calling thread.
            Thread.Sleep(60000); // 60 secs * 1000 ms/sec
            return false;
        }

        /// <summary>
        /// This version is specifically designed for use when performing online rebuilds and UPDATE STATISTICS statements in order to 
        /// correctly utilize the provided SqlCommand object which has opened database connections.
        /// </summary>
        /// <param name="cmd"> reusable sqlcommand object </param>
        /// Important: This method must be kept in sync with the other Run() method.  If any changes are made, both Run()
        /// methods should be updated.
        /// <returns></returns>
        public bool Run(ref SqlCommand cmd)
        {
            // Mirror of Run() for callers that supply a SqlCommand. The only differences are that
            // the statistics update and every CoreActionEngine call receive cmd, and that
            // exceptions are logged under the name Run(ref SqlCommand).
            bool allowed = true;
            var details = "";
            // Note:  Action.AlertText(SelneNiaCore.Alerting.AlertId.None) could use id but sometimes we'd have to pass
            // in None so we don't get context. 

            string alertText = AlertText(SelneNiaCore.Alerting.AlertId.None).Replace("\n", " ");

            if (_lastLog == null)
                throw new Exception("Call CommitPreRunResults prior to running an action.");
            _lastLog.ActualStart = DateTime.UtcNow;
            try
            {
                if (_isScheduled)
                {
                    allowed = AllowAction(ref details);

                    if (_parent is ScheduledBatchJob && ((ScheduledBatchJob)_parent).PolicyOwner != null)
                    {
                         alertText = "Policy: " + ((ScheduledBatchJob) _parent).PolicyOwner.Name + "  " + alertText;
                    }
                }

                if (allowed)
                {
                    if (_updateIndexStats || _updateTableStats)
                    {
                        // Uses the caller's command instead of creating one, and does not dispose
                        // it here.
                        this.UpdateStatisticsNow(ref cmd);
                    }

                    logX.Info("Run Action: " + alertText);
                    // Run actions, result is a list of AnalysisStateRecords which indicate the new state of the target
                    switch (_actionType)
                    {
                        case ActionType.AnalyzeFast:
                            _lastState = CoreActionEngine.AnalyzeFast(_targetIndex, ref cmd);
                            break;
                        case ActionType.AnalyzeThorough:
                            _lastState = CoreActionEngine.AnalyzeThorough(_targetIndex, ref cmd);
                            break;
                        case ActionType.Reorganize:
                            _lastState = CoreActionEngine.Reorganize(_targetIndex, false, ref cmd);
                            break;
                        case ActionType.Rebuild:
                            _lastState = CoreActionEngine.Rebuild(_targetIndex, false, false, this.IsSortInTempDB(), ref cmd);
                            break;
                        case ActionType.AnalyzeThoroughSampled:
                            _lastState = CoreActionEngine.AnalyzeThoroughSampled(_targetIndex, ref cmd);
                            break;
                        case ActionType.RebuildOnline:
                            _lastState = CoreActionEngine.Rebuild(_targetIndex, false, true, this.IsSortInTempDB(), ref cmd);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (_actionType == ActionType.Rebuild
                        || _actionType == ActionType.RebuildOnline
                        || _actionType == ActionType.Reorganize)
                    {
                        CheckDefragResults();
                    }
                    else
                    {
                        _lastLog.Success = true;
                    }
                }
                else
                {
                    _lastLog.Success = false;
                    _lastLog.Details = details;
                }
            }
            catch (Exception ex)
            {
                _lastLog.Success = false;
                _lastLog.Details = ex.Message;
                if (ex is SqlException && ((SqlException)ex).Class >= 20)
                {
                    _parent.AbortJob(CancelBatch.ServerFailure);
                }
                ExceptionLogger.Log("Run(ref SqlCommand)", ex);
            }

            _lastLog.ActualFinish = DateTime.UtcNow;
            if (_lastLog.Success)
            {
                logX.Info("Run Action Complete: " + alertText);
            }
            else
            {
                logX.Error("Run Action Failed: " + _lastLog.Details + "\n" + alertText);
            }

            if (_lastState != null)
            {
                int stateId;
                foreach (AnalysisStateRecord stateRec in _lastState)
                {
                    if (!CoreGlobals.AnalysisStateIdGenerator.GetNextId(out stateId))
                        logX.Error("Unable to obtain analysis state id from repository");
                    else
                    {
                        stateRec.Id = stateId;
                        _lastLog.AnalysisStateFinish = stateId;
                        _targetIndex.SetAnalysisState(stateRec);
                    }
                }
            }

            UpdateParentPolicy(); // Check to see if policy needs to be updated due to failure.

            return _lastLog.Success;
        }

        /// <summary>
        /// Adds the target index, keyed by its Id, to the owning policy's FailedIndexes when the
        /// run failed. It does nothing when the log or parent is missing, the run succeeded, the
        /// parent is not a ScheduledBatchJob or the job has no policy. Any exception from Add is
        /// logged and not rethrown, so Run still returns normally.
        /// </summary>
        private void UpdateParentPolicy()
        {
            if (_lastLog == null || _parent == null)
                return;
            if (!_lastLog.Success
                && (_parent is ScheduledBatchJob))
            {
                var sbj = (ScheduledBatchJob) _parent;
                if (sbj.PolicyOwner != null)
                {
                    try
                    {
                        sbj.PolicyOwner.FailedIndexes.Add(_targetIndex.Id, _targetIndex);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLogger.Log("Action.UpdateParentPolicy()", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the log record Run requires, copying the id, action type and scheduling flag
        /// from this action and using the index's current analysis state as the start state.
        /// Calling it again discards the previous record and its results.
        /// </summary>
        public void BuildPreRunResults(int batchId)
        {
            _lastLog = new ActivityLogRecord();
            _lastLog.TargetItemId = _targetIndex.Id;
            _lastLog.ActionType = _actionType;
            _lastLog.IsScheduled = _isScheduled;
            // Records built here are never marked as escalations.
            _lastLog.IsEscalation = false;
            _lastLog.BatchId = batchId;
            _lastLog.AnalysisStateStart = _targetIndex.AnalysisState;
        }

        /// <summary>
        /// Shared by the three defragment actions. It marks them successful without inspecting
        /// _lastState.
        /// </summary>
        private void CheckDefragResults()
        {
            _lastLog.Success = true;
        }
        
        /// <summary>
        /// Specifies, on a per-action basis, whether to run UPDATE STATISTICS for all affected indexes in the table, and if so, parameters
        /// for the statistics are provided.
        /// </summary>
        /// <param name="updateStatisticsWith"></param>
        /// <param name="num"></param>
        /// <param name="recompute"></param>
        internal void MarkToUpdateIndexStats(UpdateStatisticsWith updateStatisticsWith, int num, bool recompute)
        {
            // Sets the index flag and the options shared with MarkToUpdateTableStats. If both are
            // called, the later call's options apply, and the index name is still included in the
            // statement.
            _updateIndexStats = true;
            _updateStatisticsWith = updateStatisticsWith;
            _updateStatisticsNumber = num;
            _updateStatisticsAutoRecompute = recompute;
        }

        /// <summary>
        /// Specifies, on a per-action basis, whether to run UPDATE STATISTICS for all column and index statistics on the table.
        /// </summary>
        /// <param name="updateStatisticsWith"></param>
        /// <param name="num"></param>
        /// <param name="recompute"></param>
        internal void MarkToUpdateTableStats(UpdateStatisticsWith updateStatisticsWith, int num, bool recompute)
        {
            // Leaves _updateIndexStats untouched, so the update is table-wide only when
            // MarkToUpdateIndexStats was not also called.
            _updateTableStats = true;
            _updateStatisticsWith = updateStatisticsWith;
            _updateStatisticsNumber = num;
            _updateStatisticsAutoRecompute = recompute;
        }

        #endregion
    }
}
