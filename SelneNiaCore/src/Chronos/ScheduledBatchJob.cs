using System;
using System.Collections.Generic;
using System.Threading;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Xml.Serialization;

using BBS.TracerX;

using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNiaCore.Chronos
{
    /// <summary>
    /// A Schduled Job is a Batch Job with a partner Policy object.
    /// </summary>
    public class ScheduledBatchJob : BatchJob
    {
        #region fields

        private Logger logX = Logger.GetLogger("SelneNiaCore.Chronos.ScheduledBatchJob");

        private Policy _policyOwner;
        private bool _success;
        private bool _delayedDueToResourceCheck;
        private bool _cancelDueToResourceCheck;
        private bool _timeExpired;
        private DateTime? _lastResourceCheck = null; // indicates last resorce check on 'longest running action'
        private string _details;

        private SqlCommand _command;        // Keep the SqlCommand being executed so we can cancel it and delete the temp log file when defragmenting the active index.
        private Timer _forceStopTimer;      // Keep amt of time before force stopping policy.

        #endregion

        #region constructors

        private ScheduledBatchJob(Policy p)
        {
            _policyOwner = p;
            _forceStopTimer = null;
            _delayedDueToResourceCheck = false;
            _cancelDueToResourceCheck = false;
            _timeExpired = false;
            _success = true;
        }

        #endregion

        #region accessors

        public string AlertText()
        {
            string ret = "Action: " + ActivityLog.GetActionTypeString(base._actionType) +
                        "\nServer: " + SDTICache.GetServerName(_serverId);
            return ret;
        }

        public Policy PolicyOwner
        {
            get { return _policyOwner; }
        }

        public bool DelayedDueToResourceCheck
        {
            get { return _delayedDueToResourceCheck; }
            set { _delayedDueToResourceCheck = value; }
        }

        public bool CancelDueToResourceCheck
        {
            get { return _cancelDueToResourceCheck; }
            set { _cancelDueToResourceCheck = value; }
        }
        
        public bool TimeExpired
        {
            get { return _timeExpired; }
            set { _timeExpired = value; }
        }

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public DateTime? LastResourceCheck
        {
            get { return _lastResourceCheck; }
            set { _lastResourceCheck = value; }
        }

        #endregion // accessors

        #region BatchJob Members

        public override void  RunActions()
        {
            // Update statistics if policy requires it					
            UpdateStatisticsCheck();	
            
            if(_policyOwner.IsRestrictedToWindow && _policyOwner.IsForceStop)
                RunActionsAsync();
            else
                base.RunActions();

            if (Results != null)
                _policyOwner.LastAutoRun = Results.BatchFinish;
            else
                _policyOwner.LastAutoRun = DateTime.UtcNow;
        }
        /// <summary>
        /// Determines how (if at all) statistics should be updated before doing the defrag
        /// </summary>
        private void UpdateStatisticsCheck()
        {
            if (_policyOwner.UpdateStatistics == UpdateStatistics.Never )
                return;

            // If this is a defrag job
            switch (ActionType)
            {
                case ActionType.Reorganize:
                case ActionType.Rebuild:
                case ActionType.RebuildOnline:
                    if (UpdateStatistics.BeforeOptimization != _policyOwner.UpdateStatistics)
                        return;
                    break;

                case ActionType.AnalyzeFast:
                case ActionType.AnalyzeThorough:
                case ActionType.AnalyzeThoroughSampled:
                    if (UpdateStatistics.Always != _policyOwner.UpdateStatistics)
                        return;             
                    break;

                default:
                    return;
            }

            UpdateStatisticsMarkActions();
        }

        private void UpdateStatisticsMarkActions()
        {
            try
            {
                using (logX.InfoCall($"UpdateStatisticsMarkActions(Policy: {_policyOwner.Name} - {AlertText()})"))
                    {
                    Dictionary<int, List<int>> tableIdStatsToUpdateMap = new Dictionary<int, List<int>>();
                    List<int> tableIdsToUpdate = null;
                    foreach (Action idx in _actions)
                    {
                        // Update statistics for indexes selected for performing.  We won't update table stats for all
                        // indexes on the table if the user selected to update statistics before optimization, otherwise we will.
                        // With UpdateStatistics.TableOnly option all indexes that live on the violating tables will  be updated.
                        if (UpdateStatistics.BeforeOptimization == _policyOwner.UpdateStatistics)
                        {
                            idx.MarkToUpdateIndexStats(_policyOwner.UpdateStatisticsWith, _policyOwner.UpdateStatisticsNumber, _policyOwner.UpdateStatisticsAutoRecompute);
                        }
                        else
                        {
                            // First make sure tableIdToIndexIdMap is populated for the appropriate table.
                            if (false == tableIdStatsToUpdateMap.TryGetValue(idx.TargetIndex.DatabaseId, out tableIdsToUpdate))
                                tableIdStatsToUpdateMap.Add(idx.TargetIndex.DatabaseId, (tableIdsToUpdate = new List<int>()));

                            // Ignore indexes if we've already marked indexes for updating on the same table.
                            if (tableIdsToUpdate.Contains(idx.TargetIndex.TableId))
                                continue;

                            idx.MarkToUpdateTableStats(_policyOwner.UpdateStatisticsWith, _policyOwner.UpdateStatisticsNumber, _policyOwner.UpdateStatisticsAutoRecompute);
                            tableIdsToUpdate.Add(idx.TargetIndex.TableId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("UpdateStatisticsNow() Exception", ex);
            }
        }
        public override void InitializeResults()
        {
            _results = new BatchLogRecord();
            _results.ActionType = base._actionType;
            _results.OwnerId = base._ownerId;

            _results.DatabaseCount = _databaseIds.Count;
            _results.TableCount = _tableIds.Count;
            _results.IndexCount = _indexIds.Count;

            foreach (Action act in _actions)
            {
                if (act.TargetIndex is IndexWithPartitions)
                    _results.PartitionCount += ((IndexWithPartitions)act.TargetIndex).Partitions.Count;
                else
                    _results.PartitionCount += 1;
            }

            _results.idPolicy = _policyOwner.idPolicy;
            _results.IsScheduled = true;
            _results.Description = BuildDescription();
            _results.BatchStart = DateTime.UtcNow;
        }

        #endregion // BatchJob members

        #region member functions

        /// <summary>
        /// Called in seperate thread when amt of time expires.  Used to call Command.Cancel()
        /// on currently executing command.
        /// </summary>
        /// <param name="o"></param>
        private void ForceStopTimerCallback(object o)
        {
            using (logX.DebugCall())
            {
                try
                {
                    _timeExpired = true;
                    // Command executes synchronously, so if we are executing this timer we should not be waiting
                    // for the next command object to be created, but this just helps avoid some race conditions.        
                    if (_command != null)
                        _command.Cancel();
                }
                catch (Exception ex)
                {
                    _forceStopTimer.Change(-1, -1);
                    logX.Error(ex);
                }
            }
        }

        /// <summary>
        /// Runs the actions but leaves resonsibility of cancelling them if amt of time elapses.
        /// </summary>
        private void RunActionsAsync()
        {
            // Keeps track of whether or not we need to break out of action array loop.
            bool break1 = false;
            _details = "";
            _success = true;
            _cancelBatch = CancelBatch.No;

            InitializeResults();

            if (_actions.Count == 0)
            {
                // We should never get to this point, but if we do, write out a repository log stating that fact.
                // -This will prevent the zero policy from never executing again, and lets the user know something went wrong.
                _results.HasEscalations = false;
                _results.Success = true;
                _results.Details = "Attempted to execute a job with no child indexes.";
                _results.BatchFinish = DateTime.UtcNow;
                try
                {
                    BatchLogDal.InsertBatchLog(_results, CoreGlobals.RepositoryConnectionString);
                }
                catch (Exception dalex)
                {
                    logX.Error("Unable to add batch log entry.  Job execution failed.", dalex);
                }
                return;
            }

            _actionResults = new List<AnalysisStateRecord>(DEFAULT_CAPACITY);
            _activityLogResults = new List<ActivityLogRecord>(DEFAULT_CAPACITY);

            // Write out a repository log with an NPD CurrentDb date
            // and a NULL Success-ness.  We will update these values
            // as results rolll in from jobs.
            try
            {
                BatchLogDal.InsertBatchLog(_results, CoreGlobals.RepositoryConnectionString);
            }
            catch (Exception dalex)
            {
                logX.Error("Unable to add batch log entry.  Job execution failed.", dalex);
                _success = false;
                _results.Success = false;
                _results.BatchFinish = DateTime.UtcNow;
                return;
            }

            //
            // Build resource histories for all actions to be executed.  We want to do this
            // after we insert the batch log because we will mark them to batch log id
            // and they will need to be inserted during incremental updating.
            //

            foreach (Action i in _actions)
                i.BuildPreRunResults(_results.Id);

            // Hint to the Id Generator that we will be inserting N records.
            // The name implies the Generator will take N ids and only check
            // the id table once for more ids.
            CoreGlobals.AnalysisStateIdGenerator.SetBlockSizeHint((uint)_actions.Count);

            //
            // Check to see if this batch is being run enveloped by a job control.  If so
            // reset the job state
            //
            if (CoreGlobals.CentralJobManager.JobStateUpdatesEnabled)
                _jobState.ResetState();

            if (_policyOwner.IsForceStop) // Prepare for a time kill if user chose to immediately stop all actions.
            {
                _forceStopTimer = new Timer(new TimerCallback(ForceStopTimerCallback));
                _forceStopTimer.Change(_policyOwner.TimeUntilForceStop(), new TimeSpan(0,0, 0, 0, -1));
            }

            // Run each job
            try
            {
                foreach (Action i in _actions)
                {
                    if (_cancelBatch != CancelBatch.No && break1)
                        break;

                    if (_timeExpired)
                    {
                        _success = false;
                        break;
                    }

                    RaiseActionStarted(new ActionStartedEventArgs(i));

                    if (_cancelBatch != CancelBatch.No)
                    {
                        _success = false;
                        break1 = true;
                        switch (_cancelBatch)
                        {
                            case CancelBatch.UserCancelled:
                                i.LogResult.Details = "This action was cancelled by the user.";
                                _details = "This job was cancelled by the user.";
                                continue;
                            case CancelBatch.ServerFailure:
                                i.LogResult.Details = "This was cancelled due to a server failure.";
                                _details = "This was cancelled due to a server failure.";
                                continue;
                            default:
                                i.LogResult.Details = "Batch cancelled due to unknown reason.";
                                _details = "This job was cancelled due to an unknown reason.";
                                continue;
                        }
                    }

                    try
                    {
                        _command = new SqlCommand();
                        if (false == i.Run(ref _command))
                        {
                            _success = false;
                            if (!String.IsNullOrEmpty(i.LogResult.Details))
                                _details += String.Format("{0}\n", i.LogResult.Details);

                            // Don't break now, execute the remainder, some policies
                            //  may want to execute events even if the action aborted or failed.
                        }
                        //
                        // Advise JobManager that the job has finished.
                        //
                        if (CoreGlobals.CentralJobManager.JobStateUpdatesEnabled)
                            _jobState.MarkActionComplete(i.TargetIndex);

                        RaiseActionCompleted(new ActionCompletedEventArgs(i, i.LogResult));

                        if (i.StateResult != null)
                            _actionResults.AddRange(i.StateResult);

                        _activityLogResults.Add(i.LogResult);

                        FlushResultsCache(false, ref _success, ref _details);
                    }
                    finally
                    {
                        if (_command != null)
                        {
                            _command.Dispose();
                            _command = null;
                        }
                    }
                } // foreach action
            }
            finally
            {
                if (_policyOwner.IsForceStop && _forceStopTimer != null)
                {
                    _forceStopTimer.Change(-1, -1);			// cancel timer            
                    _forceStopTimer.Dispose();
                    _forceStopTimer = null;
                }
            }

            // Write out the remaining result sets and reset the caches.
            FlushResultsCache(true, ref _success, ref _details);
            _results.Success = _success;
			if(!String.IsNullOrEmpty(_details))
                _results.Details = _details;

            _results.BatchFinish = DateTime.UtcNow;
            try
            {
                BatchLogDal.UpdateBatchLog(_results, CoreGlobals.RepositoryConnectionString);
            }
            catch (Exception dalex)
            {
                logX.Error("Unable to commit batch log results.", dalex);
            }    
        }
        internal DateTime InsureIsLegalTimeToExecute(DateTime toCheck)
        {
            return _policyOwner.InsureIsLegalTimeToExecute(toCheck, false);
        }

        #endregion

        #region static functions

        public static List<ScheduledBatchJob> BuildAnalyzeJobs(Policy p, SqlConnection conn)
        {
            Dictionary<int, ScheduledBatchJob> jobs = new Dictionary<int, ScheduledBatchJob>();
            ScheduledBatchJob job = null;
            ActionType at;
            Action act;

            foreach (Index idx in p.GetStaleIndexes(conn))
            {
                if (!jobs.ContainsKey(idx.ServerId))
                {
                    job = new ScheduledBatchJob(p);
                    job._serverId = idx.ServerId;
                    job._ownerId = idx.ServerId;
                    jobs.Add(idx.ServerId, job);
                }
                else
                    job = jobs[idx.ServerId];

                at = ActionType.AnalyzeFast;
                switch (p.AnalyzeType)
                {
                    case AnalyzeType.Fast:
                        at = ActionType.AnalyzeFast;
                        break;

                    case AnalyzeType.ThoroughSampled:
                        at = ActionType.AnalyzeThoroughSampled;
                        break;

                    case AnalyzeType.ThoroughDetailed:
                        at = ActionType.AnalyzeThorough;
                        break;
                }

                job._actionType = at;
                act = new Action(at, idx, true);
                job.AddAction(act);
            }

            List<ScheduledBatchJob> ret = new List<ScheduledBatchJob>();
            foreach (ScheduledBatchJob j in jobs.Values)
                ret.Add(j);

            return ret;
        }
        
        public static List<ScheduledBatchJob> BuildPolicyJobs(Policy p, SqlConnection conn)
        {
            // Place jobs in a separate job for each targeted server.  We have to
            // place each server's list into a dictionary so that we can build a distinct
            // list of servers as we build the batch jobs.
            Dictionary<int, ScheduledBatchJob> jobs = new Dictionary<int, ScheduledBatchJob>();
            bool intentionToRebuild = ResponseType.Rebuild == p.ResponseType && p.IsRebuildOnline;
            bool isRebuildOnlineSupported = false;
            ScheduledBatchJob job = null;
            ActionType at;
            Action act;

            List<Index> idxList1 = p.GetViolatingIndexes(conn);
            List<Index> idxList2 = new List<Index>();   // IndexorPartition List that must be filtered based on partition settings.

            
            if (intentionToRebuild && p.PartitionResponse != PartitionResponse.Skip)
            {
                foreach (Index idx in idxList1)
                {
                    if (idx.IsPartition())
                    {
                        // If the partition is configured to online rebuild
                        // then add it's index parent to the job list.
                        // Otherwise (the user has elected to offline rebuild) we will ignore
                        // this index.
                        if (p.PartitionResponse == PartitionResponse.OnlineRebuild)
                        {
                            IndexWithPartitions part = new IndexWithPartitions(SDTICache.GetIndex(idx.IndexId));
                            if (false == idxList2.Contains(part))
                                idxList2.Add(part);
                        }
                    }
                    else
                        idxList2.Add(idx);
                }

            }
            else
                idxList2 = idxList1;

            // Now that we've filtered the list based on the partition configuration, apply
            // the job for each index.
            foreach (Index idx in idxList2)
            {
                //
                // If we are intending to rebuild, then we must determine if we can online rebuild
                // this index.  If not, we may skip it per the policy settings.
                //
                if (intentionToRebuild)
                {
                    isRebuildOnlineSupported = (idx).IsRebuildOnlineSupported();
                    if (false == isRebuildOnlineSupported && RevertResponse.Skip == p.RevertResponse)
                        continue;
                }

                // Do we have a job of the correct type associated with this server?
                if (!jobs.ContainsKey(idx.ServerId))
                {
                    job = new ScheduledBatchJob(p);
                    job._serverId = idx.ServerId;
                    job._ownerId = idx.ServerId;
                    jobs.Add(idx.ServerId, job);
                }
                else
                    job = jobs[idx.ServerId];
                
                //
                // Build the actions based on the policy's response type, and reversion policy.
                //

                switch (p.ResponseType)
                {
                    case ResponseType.Rebuild:

                        // If we are to use online options if available
                        if (p.IsRebuildOnline)
                        {
                            at = ActionType.RebuildOnline;
                            if (false == isRebuildOnlineSupported)
                            {
                                // What's our reversion policy?
                                if(RevertResponse.OfflineRebuild == p.RevertResponse)
                                    at = ActionType.Rebuild;
                                else if(RevertResponse.Reorganize == p.RevertResponse)
                                    at = ActionType.Reorganize;
                                // Skip is not handled here, already screened out.
                            }
                        }
                        else
                            at = ActionType.Rebuild;

                        break;
                    case ResponseType.Reorg:
                        at = ActionType.Reorganize;
                        break;
                    case ResponseType.RebuildOnline:
                        at = ActionType.RebuildOnline;
                        break;
                    default:
                        throw new Exception("Invalid Response Type");                        
                }

                if (idx.IsPartition() && ActionType.RebuildOnline == at)	// We can no longer rebuild a partitioned table online, so switch action to rebuild
                    at = ActionType.Rebuild;

                job._actionType = at;
                act = new Action(at, idx, true);
                job.AddAction(act);                
            }
            
            List<ScheduledBatchJob> ret = new List<ScheduledBatchJob>();
            foreach (ScheduledBatchJob j in jobs.Values)
                ret.Add(j);
            
            return ret;
        }
        #endregion // static functions
    }    
}
