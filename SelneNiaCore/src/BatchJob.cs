/*
 * Groups actions that target indexes or partitions on one server into a job, runs them in order
 * and records the outcome in the repository database. BuildBatchJob expands server, database,
 * table, index or partition records into actions, and AddAction checks that every action shares
 * the job's server while narrowing the job's owner to the most specific level they share.
 * RunActions builds the batch log record, inserts it to obtain its id, prepares each action, then
 * runs them one by one. Around each action it checks the cancel reason set by AbortJob, raises the
 * started and completed events, and buffers state and activity log records. FlushResultsCache
 * writes those buffers as batched inserts, and a final update stores the job's success and
 * details.
 */
using System;
using System.Collections.Generic;
using SelneNiaCore.DAL;
using System.Data.SqlClient;

namespace SelneNiaCore
{
    /// <summary>
    /// A Job contains one or more Actions that should be performed (analyzed or defragmented, typically.)  Executing the Run() method of a 
    /// Job results in calling the Run() method of each Action.  A Job can only contain Actions that run against the same type (analysis, 
    /// reorganize, rebuild, etc.) and the same target server.
    /// </summary>
    public class BatchJob
    {

        /// <summary>
        /// Receives errors from adding actions, loading owner details and writing results; none of
        /// these errors are rethrown.
        /// </summary>
        private static readonly BBS.TracerX.Logger logX = BBS.TracerX.Logger.GetLogger("SelneNiaCore.BatchJob");


        /// <summary>
        /// Raised just before each action's cancel check, so subscribers also see actions that end
        /// up cancelled rather than run; a handler can call AbortJob here to stop that action from
        /// running.
        /// </summary>
        public event EventHandler<ActionStartedEventArgs> ActionStarted;
        /// <summary>
        /// Raised after every action that reaches the loop body, whether it ran, failed or was
        /// cancelled, carrying that action's LogResult.
        /// </summary>
        public event EventHandler<ActionCompletedEventArgs> ActionCompleted;

        /// <summary>
        /// Kept in the order actions were added; RunActions runs and flushes them in that order.
        /// </summary>
        protected List<Action> _actions;
        /// <summary>
        /// Holds the sentinel set by the constructor until the first AddAction call copies the
        /// first action's server.
        /// </summary>
        protected int _serverId;
        /// <summary>
        /// The database, table and index id lists hold distinct values collected by AddAction;
        /// their counts decide the owner and fill the counts in the batch log.
        /// </summary>
        protected List<int> _databaseIds;
        protected List<int> _tableIds;
        protected List<int> _indexIds = new List<int>();
       
        /// <summary>
        /// Taken from the first added action; BuildBatchJob also sets it directly when a record
        /// yields no actions.
        /// </summary>
        protected ActionType _actionType;
        /// <summary>
        /// Id of the record the batch log describes as the job's owner; BuildDescription looks it
        /// up to name the job.
        /// </summary>
        protected int _ownerId;
        /// <summary>
        /// Anything other than No makes RunActions mark the current action as cancelled and stop at
        /// the next one.
        /// </summary>
        protected CancelBatch _cancelBatch;
        /// <summary>
        /// Null until InitializeResults runs; BuildDescription and FlushResultsCache read it, so
        /// they depend on that call having happened.
        /// </summary>
        protected BatchLogRecord _results;

        /// <summary>
        /// Only created when job state updates are enabled at construction; every use below is
        /// guarded by the same flag.
        /// </summary>
        protected JobState _jobState;
        public JobState JobState
        {
            get { return _jobState; }
            set {_jobState = value; }
        }

        /// <summary>
        /// Buffers created by RunActions and emptied by FlushResultsCache after each write.
        /// </summary>
        protected List<AnalysisStateRecord> _actionResults;
        protected List<ActivityLogRecord> _activityLogResults;
        /// <summary>
        /// Local time of the last write, used for the five-minute flush trigger.
        /// </summary>
        private DateTime _timeLastFlush = DateTime.Now;

        public BatchJob()
        {
            _actions = new List<Action>();
            // Sentinel that AddAction compares against to recognise the first action.
            _serverId = -2000000001;
            if (CoreGlobals.CentralJobManager.JobStateUpdatesEnabled)
            {
                _jobState = new JobState();
            }
            
            _databaseIds = new List<int>();
            _tableIds = new List<int>();
            _cancelBatch = CancelBatch.No;
        }

        public int ServerId
        {
            get { return _serverId; }
        }

        public ActionType ActionType
        {
            get { return _actionType; }
        }  

        public BatchLogRecord Results
        {
            get { return _results; }
        }

        /// <summary>
        /// Returns a new list, so callers cannot add or remove the job's actions, though the Action
        /// objects themselves are shared.
        /// </summary>
        public List<Action> Actions { get { return new List<Action>(_actions); } }

        public void AbortJob( CancelBatch cancelBatch )
        {
            // Only records the reason; RunActions reads it around each action and resets it to No
            // when it starts, so a call made before RunActions has no effect.
            _cancelBatch = cancelBatch;
        }

        public void AddAction(Action a)
        {
            // The first action fixes the server, action type and owner; the owner starts as that
            // action's own target id.
            if (_serverId == -2000000001)
            {
                _serverId = a.TargetIndex.ServerId;
                _actionType = a.ActionType;                
                _ownerId = a.TargetIndex.Id;
            }
            else if (_serverId != a.TargetIndex.ServerId)
            {
                // Mixing servers is rejected before the action is attached or counted, leaving the
                // job unchanged.
                logX.Error("AddAction:  Job actions must all belong to the same target server");
                throw new Exception("AddAction:  Job actions must all belong to the same target server");
            }

            // Links the action back to this job before it is stored.
            a.Parent = this;

            _actions.Add(a);

            if (CoreGlobals.CentralJobManager.JobStateUpdatesEnabled)
            {
                // Lets the shared job state report which targets this job covers and what it does.
                _jobState.AddTargetIndex(a.TargetIndex);
                _jobState.ActionType = _actionType;
            }

            if (!_databaseIds.Contains(a.TargetIndex.DatabaseId))
            {
                _databaseIds.Add(a.TargetIndex.DatabaseId);
            }

            if (!_tableIds.Contains(a.TargetIndex.TableId))
            {
                _tableIds.Add(a.TargetIndex.TableId);
            }

            if (!_indexIds.Contains(a.TargetIndex.IndexId))
            {
                _indexIds.Add(a.TargetIndex.IndexId);
            }

            // Unless the owner is already the server, narrow it to the most specific level shared by all actions.
            if (_actions.Count > 1 && _ownerId != _serverId)
            {
                if (_indexIds.Count == 1)
                {
                    _ownerId = a.TargetIndex.IndexId;
                }                
                else if (_tableIds.Count == 1)
                {
                    _ownerId = a.TargetIndex.TableId;
                }                
                else if (_databaseIds.Count == 1)
                {
                    _ownerId = a.TargetIndex.DatabaseId;
                }                
                else
                {
                    _ownerId = _serverId;
                }
            }
        }

        /// <summary>
        /// Builds text such as "Manual rebuild of" followed by the owner's type and quoted name; it
        /// reads _results, so it must run after _results is created and its ActionType set.
        /// </summary>
        protected string BuildDescription()
        {
            string ownerType = string.Empty;
            string ownerName = string.Empty;
            // A failed lookup is logged and leaves the owner type and name empty, so the
            // description is still produced.
            try
            {
                SDTIRecord owner = SDTICache.GetSDTIRecord(_ownerId);

                // A partition is described through its parent index's type and name plus the
                // partition type, and named by its partition number.
                if (owner.IsPartition())
                {
                    Partition partition = SDTICache.GetPartition(_ownerId);
                    Index index = SDTICache.GetIndex(owner.IndexId);
                    ownerType = string.Format("{0} '{1}' {2}", index.GetTypeString(false), index.Name, partition.GetTypeString(false));
                    ownerName = partition.PartitionNumber.ToString();
                }
                else
                {
                    ownerType = owner.GetTypeString(false);
                    ownerName = owner.Name;                    
                }
            }
            catch (Exception ex)
            {
                logX.Error("Unable to load owner information for job", ex);
            }

            string statement;

            // Maps the action type to its phrase; any type not listed becomes "Unknown".
            if (_results.ActionType == ActionType.AnalyzeFast) statement = "fast analysis";
            else if (_results.ActionType == ActionType.AnalyzeThorough) statement = "thorough analysis";
            else if (_results.ActionType == ActionType.AnalyzeThoroughSampled) statement = "thorough sampled analysis";
            else if (_results.ActionType == ActionType.Reorganize) statement = "reorganize";
            else if (_results.ActionType == ActionType.Rebuild) statement = "rebuild";
            else if (_results.ActionType == ActionType.RebuildOnline) statement = "online rebuild";
            else statement = "Unknown";

            // Any idPolicy other than the sentinel marks the job as scheduled; the sentinel marks
            // it as manual.
            return string.Format("{0} {1} of {2} '{3}'", _results.idPolicy != -2000000001 ? "Scheduled" : "Manual", statement, ownerType, ownerName);
        }

        /// <summary>
        /// Fills a fresh batch log record from the values AddAction collected; it is virtual, so
        /// derived jobs can change what is recorded.
        /// </summary>
        public virtual void InitializeResults()
        {
            _results = new BatchLogRecord();
            
            _results.ActionType = _actionType;
            _results.OwnerId = _ownerId;

            _results.DatabaseCount = _databaseIds.Count;            
            _results.TableCount = _tableIds.Count;
            _results.IndexCount = _indexIds.Count;

            // Partition count example: an index target with 4 partitions adds 4, an index with no
            // partitions adds 1, and a partition target adds 1, giving 6.
            foreach (Action a in _actions)
            {
                if (a.TargetIndex.IsIndex())
                {
                    int partitionCount = SDTICache.GetPartitions(a.TargetIndex.IndexId).Count;
                    if (partitionCount == 0)
                    {
                        _results.PartitionCount = _results.PartitionCount+1;
                    }
                    else
                    {
                        _results.PartitionCount = _results.PartitionCount + partitionCount;
                    }
                }
                else
                {
                    _results.PartitionCount = _results.PartitionCount+1;
                }
            }

            // Always false here; a derived override can set it differently.
            _results.IsScheduled = false;
                                    
            // Called after ActionType is set because BuildDescription reads it from _results.
            _results.Description = BuildDescription();

            // Start and finish times are stored in UTC.
            _results.BatchStart = DateTime.UtcNow;
        }

        public virtual void RunActions()
        {            
            bool cancelled = false;
            string cancelMessage = "";
            bool success = true;

            // Clears any earlier cancel reason so each run starts uncancelled.
            _cancelBatch = CancelBatch.No;

            InitializeResults();
            // An empty job still gets a successful batch log entry explaining why nothing ran, and
            // no events are raised.
            if (_actions.Count == 0)
            {
                _results.HasEscalations = false;
                _results.Success = true;
                _results.Details = "Attempted to execute a job with no child indexes.";
                _results.BatchFinish = DateTime.UtcNow;

                try
                {
                    BatchLogDal.InsertBatchLog(_results, CoreGlobals.RepositoryConnectionString);
                }
                catch (Exception ex)
                {
                    logX.Error("Unable to add batch log entry.  Job execution failed.", ex);                    
                }
                return;
            }

            // Buffers are recreated on every run, sized to the flush threshold.
            this._actionResults = new List<AnalysisStateRecord>(DEFAULT_CAPACITY);
            this._activityLogResults = new List<ActivityLogRecord>(DEFAULT_CAPACITY);

            try
            {
                // make an entry in the batch log, create the unique id for this batch log entry
                BatchLogDal.InsertBatchLog(_results
                    , CoreGlobals.RepositoryConnectionString);
            }
            catch (Exception ex)
            {
                logX.Error("Unable to add batch log entry.  Job execution failed.", ex);                
                return;
            }

            foreach (Action a in _actions)
            {
                // Every action prepares its results with the batch id before any action runs.
                a.BuildPreRunResults(_results.Id);
            }

            // Tells the state id generator how many actions to expect.
            CoreGlobals.AnalysisStateIdGenerator.SetBlockSizeHint((uint)_actions.Count);

            if (CoreGlobals.CentralJobManager.JobStateUpdatesEnabled)
            {
                _jobState.ResetState();
            }

            foreach (Action a in _actions)
            {
                // If the job has been cancelled somewhere else, bail
                if (_cancelBatch != CancelBatch.No)
                {
                    if (cancelled)
                    {
                        break;
                    }
                }

                RaiseActionStarted(new ActionStartedEventArgs(a));

                // See if we need to abort the job at some other level here.
                if (_cancelBatch != CancelBatch.No)
                {
                    success = false;
                    cancelled = true;

                    // Each reason sets both the action's details and the job message; the job
                    // message is replaced, not appended.
                    switch (_cancelBatch)
                    {
                        case CancelBatch.UserCancelled:
                            {
                                a.LogResult.Details = "This action was cancelled by the user.";
                                cancelMessage = "This job was cancelled by the user.";                                
                                break;
                            }
                        case CancelBatch.ServerFailure:
                            {
                                a.LogResult.Details = "Cancelled due to a server failure.";
                                cancelMessage = "Cancelled due to a server failure.";                                
                                break;
                            }
                        default:
                            {
                                a.LogResult.Details = "Cancelled due to unknown reason.";
                                cancelMessage = "Cancelled due to an unknown reason.";                                
                                break;
                            }
                    }
                }
                // Run this action and be sure to check the results.
                else if (!a.Run())
                {
                    // A failed run marks the job unsuccessful but the loop goes on; each non-empty
                    // failure detail is appended on its own line.
                    success = false;
                    if (!string.IsNullOrEmpty(a.LogResult.Details))
                    {
                        cancelMessage += String.Format("{0}\n", a.LogResult.Details);
                    }
                }

                if (CoreGlobals.CentralJobManager.JobStateUpdatesEnabled)
                {
                    _jobState.MarkActionComplete(a.TargetIndex);
                }
                RaiseActionCompleted(new ActionCompletedEventArgs(a, a.LogResult));

                // An action with several state records gets one activity log copy per record, each
                // tied to that record's target and its previous and new state ids; otherwise its
                // own log record is used as is.
                if (a.StateResult != null)
                {
                    _actionResults.AddRange(a.StateResult);

                    if (a.StateResult.Count > 1)
                    {
                        foreach (AnalysisStateRecord r in a.StateResult)
                        {
                            ActivityLogRecord logCopy = new ActivityLogRecord(a.LogResult);
                            logCopy.TargetItemId = r.TargetItemId;
                            logCopy.AnalysisStateStart = r.previousStateId;
                            logCopy.AnalysisStateFinish = r.Id;

                            _activityLogResults.Add(logCopy);
                        }
                    }
                    else
                    {
                        _activityLogResults.Add(a.LogResult);
                    }
                }
                else
                {
                    _activityLogResults.Add(a.LogResult);
                }

                
                // Called after every action but writes only when a trigger in FlushResultsCache
                // fires.
                FlushResultsCache(false, ref success, ref cancelMessage);
            }

            // Forces the last buffered records to be written whatever their count or age.
            FlushResultsCache(true, ref success, ref cancelMessage);

            _results.Success = success;
            // Details are replaced only when some message was collected; otherwise the value set
            // before the run stays.
            if (!string.IsNullOrEmpty(cancelMessage))
            {
                _results.Details = cancelMessage;
            }

            _results.BatchFinish = DateTime.UtcNow;

            try
            {
                // A failed update is only logged; the outcome then exists only in this object.
                BatchLogDal.UpdateBatchLog(_results, CoreGlobals.RepositoryConnectionString);
            }
            catch (Exception ex)
            {
                logX.Error("Unable to commit batch log results.", ex);
            }
            
        }

        /// <summary>
        /// Writes the buffers when flushAll is set, when more than five minutes have passed since
        /// the last write, or when either buffer holds DEFAULT_CAPACITY (1000) records. Errors set
        /// success to false and append the exception text to details through the ref parameters.
        /// Both buffers are cleared afterwards even when their writes failed, so those records are
        /// not retried.
        /// </summary>
        internal void FlushResultsCache(bool flushAll, ref bool success, ref string details)
        {
            bool doFlush = flushAll;

            if (!doFlush && _timeLastFlush < DateTime.Now - TimeSpan.FromMinutes(5))
            {
                doFlush = true;
            }

            if (!doFlush && _actionResults != null && _actionResults.Count >= DEFAULT_CAPACITY)
            {
                doFlush = true;
            }

            if (!doFlush && _activityLogResults != null && _activityLogResults.Count >= DEFAULT_CAPACITY)
            {
                doFlush = true;
            }

            if (!doFlush)
            {
                return;
            }

            // The timer restarts before the write, so a failed write still postpones the next
            // time-based flush.
            _timeLastFlush = DateTime.Now;

            try
            {
                // One statement list is reused for both record kinds and cleared between them.
                List<string> insertStatements = new List<string>(DEFAULT_CAPACITY);

                using (SqlConnection conn = Sql.Conn.New())
                {
                    // insert the results from the queue if we have any
                    try
                    {
                        // State and activity log inserts share one connection but have separate
                        // handlers, so a failure in the first does not stop the second.
                        if (_actionResults != null)
                        {
                            foreach (AnalysisStateRecord r in _actionResults)
                            {
                                insertStatements.Add(AnalysisStateDal.BuildInsertAnalysisStateStatement(r));
                            }

                            SqlBatch.SubmitAsBatches(insertStatements, conn);
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        details = details + ex.ToString();
                        ExceptionLogger.Log("BatchJob::FlushResultsCache ", ex);
                        logX.ErrorFormat("Unable to store analysis state results from job {0}", _results.Id);
                    }
                    insertStatements.Clear();

                    // insert the results from the queue if we have any
                    try
                    {
                        if (_activityLogResults != null)
                        {
                            foreach (ActivityLogRecord r in _activityLogResults)
                            {
                                insertStatements.Add(ActivityLogDal.BuildInsertActivityLogStatement(r));
                            }

                            SqlBatch.SubmitAsBatches(insertStatements, conn);
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        details = details + ex.ToString();
                        ExceptionLogger.Log("BatchJob::FlushResultsCache ", ex);
                        logX.ErrorFormat("Unable to store activity log results from jobs {0}", _results.Id);
                    }
                    insertStatements.Clear();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("BatchJob::FlushResultsCache ", ex);
                success = false;
                details = details + ex.ToString();
                logX.ErrorFormat("Unable to store activity log results from jobs {0}", _results.Id);
            }

            _actionResults.Clear();
            _activityLogResults.Clear();
        }

        protected void RaiseActionCompleted(ActionCompletedEventArgs args)
        {
            // Handlers run synchronously; an exception from one leaves RunActions.
            if (ActionCompleted != null)
            {
                ActionCompleted(this, args);
            }
        }

        protected void RaiseActionStarted(ActionStartedEventArgs args)
        {
            if (ActionStarted != null)
            {
                ActionStarted(this, args);
            }
        }

        /// <summary>
        /// Serves as both the initial buffer capacity and the record count that triggers a flush.
        /// </summary>
        protected static readonly int DEFAULT_CAPACITY = 1000;


        /// <summary>
        /// This method builds a batch job containing actions with the specified type targeting the indexes (or partitions) found under
        /// each of the given records.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="sdtiRecords"></param>
        /// <returns></returns>
        public static BatchJob BuildBatchJob(ActionType actionType, List<SDTIRecord> sdtiRecords)
        {
            // Server, database and table records expand to their indexes, and an index record
            // stands for itself. A partitioned index becomes one action when it is an
            // IndexWithFillFactor, one action on a multi-partition wrapper for online rebuilds, or
            // one action per partition otherwise; an index without partitions becomes one action.
            // Any exception, including AddAction's server mismatch, makes the method return null.
            BatchJob batch = new BatchJob();

            try
            {
                foreach (SDTIRecord r in sdtiRecords)
                {
                    List<Index> sources = null;
                    if (r.IsServer())
                    {
                        sources = SDTICache.GetServerIndexes(r.Id);
                    }

                    if (r.IsDatabase())
                    {
                        sources = SDTICache.GetDatabaseIndexes(r.Id);
                    }

                    if (r.IsTable())
                    {
                        sources = SDTICache.GetIndexes(r.Id);
                    }

                    if (r.IsIndex())
                    {
                        sources = new List<Index>();
                        sources.Add((Index)r);
                    }

                    // A container with no indexes falls through to the partition check and then to
                    // the final branch.
                    if (sources != null && sources.Count>0)
                    {
                        foreach (Index i in sources)
                        {
                            if (SDTICache.GetPartitionCountForIndex(i.IndexId) > 0)
                            {
                                Action a = null;
                                if (i is IndexWithFillFactor)
                                {
                                    a = new Action(actionType, (Index)i, false);
                                    batch.AddAction(a);
                                }
                                else if (actionType == ActionType.RebuildOnline)
                                {
                                    IndexWithPartitions iwp = new IndexWithPartitions( (Index)i );
                                    a = new Action(actionType, (Index)iwp, false);
                                    batch.AddAction(a);
                                }
                                else
                                {
                                    // Online rebuilds are multi-partition and work directly with indexes.  All other defrags are
                                    // performed on the index partitions.
                                    foreach (Partition p in SDTICache.GetPartitions(i.IndexId))
                                    {
                                        a = new Action(actionType, (Index)p, false);
                                        batch.AddAction(a);
                                    }
                                    
                                }
                            }
                            else
                            {
                                Action a = new Action(actionType, (Index)i, false);
                                batch.AddAction(a);
                            }
                        }
                    }
                    else if (r.IsPartition())
                    {
                        // A partition record becomes a single action on that partition.
                        Action a = new Action(actionType, (Index)r, false);
                        batch.AddAction(a);
                    }
                    else
                    {
                        // Cannot add to a job, must be handled in another way.
                        batch._actionType = actionType;
                        // Only type and owner are recorded, so the job can still be described and
                        // logged; a later record that adds an action overwrites both, since the
                        // server id is still the sentinel.
                        batch._ownerId = r.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                logX.Error("Failed to create a batch job.", ex);
                return null;
            }

            return batch;
        }

    }

        // Event Args classes.
    public class ActionStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Action about to start, passed to ActionStarted subscribers.
        /// </summary>
        private Action _action;

        public ActionStartedEventArgs(Action action)
        {
            _action = action;
        }

        public Action Action
        {
            get { return _action; }
            set { _action = value; }
        }
    }

    public class ActionCompletedEventArgs : EventArgs
    {
        private Action _action;
        /// <summary>
        /// The action's activity log record as it stood when the completed event was raised.
        /// </summary>
        private ActivityLogRecord _results;

        public ActionCompletedEventArgs(Action action, ActivityLogRecord results)
        {
            _action = action;
            _results = results;
        }

        public Action Action
        {
            get { return _action; }
            set { _action = value; }
        }

        public ActivityLogRecord Results
        {
            get { return _results; }
            set { _results = value; }
        }
    }
}
