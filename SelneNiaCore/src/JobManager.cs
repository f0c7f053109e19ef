using System;
using System.Threading;
using System.Collections.Generic;
using SelneNiaCore.DAL;
using BBS.TracerX;

namespace SelneNiaCore
{
    /// <summary>
    /// This class manages a queue of batch jobs and runs a limited number of them simultaneously. Only one job
    /// per target server runs at the same time.
    /// </summary>
    public class JobManager
    {
        #region Fields

        private static Logger logX = Logger.GetLogger("SelneNia.Core.JobManager");

        // Synchronize access to the job lists.
        private object _jobLock;

        // Number of active job threads.
        private int _activeThreadCount;

        // Key is the SQL ID of the server for each job.
        private Dictionary<int, BatchJob> _activeJobs;

        // This list is ordered by job priority, so the job at index 0 is the next one to run when possible.
        private List<BatchJob> _pendingJobs;

        private Thread _jobManager;
        private EventWaitHandle _managerSignal;

        private object _stateLock;
        private int _analyzeCount;
        private int _defragCount;

        private bool _abort;

        /// <summary>
        /// If this is set to false, we will not raise job-level events, even if someone subscribes to them.
        /// </summary>
        private bool _sendJobEvents = true;

        /// <summary>
        /// If this is set to false, we will not raise action-level events, even if someone subscribes to them.
        /// This will also prevent jobs from sending any of these event types up the chain, which makes a quicker bridge.
        /// </summary>
        private bool _sendActionEvents = true;

        /// <summary>
        /// If this is set to false, we will not raise events when a job state is updated.
        /// We may need to diable these when we're creating many jobs in sequence.
        /// </summary>
        private bool _jobStateUpdatesEnabled = true;
        #endregion

        #region Constructor
        public JobManager()
        {
            _analyzeCount = 0;
            _defragCount = 0;
            _stateLock = new object();
            _abort = false;

            _jobLock = new object();
            _activeThreadCount = 0;
            _activeJobs = new Dictionary<int, BatchJob>();
            _pendingJobs = new List<BatchJob>();

            _jobManager = new Thread(JobManagerLoop);
            _jobManager.Name = "JobManager";
            _managerSignal = new EventWaitHandle(false, EventResetMode.AutoReset);
            _jobManager.Start();
        }
        #endregion

        #region Misc

        public bool SendJobEvents
        {
            get { return _sendJobEvents; }
            set { _sendJobEvents = value; }
        }

        public bool SendActionEvents
        {
            get { return _sendActionEvents; }
            set
            {
                _sendActionEvents = value;
            }
        }

        public bool JobStateUpdatesEnabled
        {
            get { return _jobStateUpdatesEnabled; }
            set { _jobStateUpdatesEnabled = value; }
        }

        private int AnalyzeCount
        {
            get { return (_analyzeCount); }
            set
            {
                lock (_stateLock)
                {
                    var oldValue = _analyzeCount;
                    _analyzeCount = value;
                    if (_analyzeCount != oldValue && _analyzeCount == 0 || _analyzeCount > 0 && oldValue == 0)
                    {
                        RaiseEngineStateChanged(new EngineStateChangedEventArgs(_analyzeCount > 0, _defragCount > 0));
                    }
                }
            }
        }

        private int DefragCount
        {
            get { return (_defragCount); }
            set
            {
                lock (_stateLock)
                {
                    var oldValue = _defragCount;
                    _defragCount = value;
                    if (_defragCount != oldValue && _defragCount == 0 || _defragCount > 0 && oldValue == 0)
                    {
                        RaiseEngineStateChanged(new EngineStateChangedEventArgs(_analyzeCount > 0, _defragCount > 0));
                    }
                }
            }
        }

        public int PendingJobCount
        {
            get
            {
                int count;
                lock (_jobLock)
                {
                    count = _pendingJobs.Count;
                }
                return (count);
            }
        }

        public bool HasActiveJobs => (_analyzeCount + _defragCount > 0);

        #endregion


        #region Job Submission

        /// <summary>
        /// Cancel all pending and active jobs.
        /// </summary>
        public void CancelAllJobs()
        {
            lock (_jobLock)
            {
                _pendingJobs.Clear();
                foreach (BatchJob job in _activeJobs.Values)
                {
                    job.AbortJob(CancelBatch.UserCancelled);
                }
            }
        }

        /// <summary>
        /// Build a new job and add it to the queue. This will build the job on a separate thread so we'll
        /// return immediately.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="sdtiRecord"></param>
        public void SubmitJob(ActionType actionType, SDTIRecord sdtiRecord)
        {
            var thr = new Thread(BuildAndSubmitJob);
            thr.IsBackground = true;

            // all done, submit the job
            JobManager.JobRequest request = new JobRequest();
            request.ActionType = actionType;
            request.Items = new List<SDTIRecord>(1);
            request.Items.Add(sdtiRecord);
            thr.Start(request);
        }

        /// <summary>
        /// Build a new job and add it to the queue. This will build the job on a separate thread so we'll
        /// return immediately.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="sdtiRecords"></param>
        public void SubmitJob(ActionType actionType, List<SDTIRecord> sdtiRecords)
        {
            var serverId = -2000000001;
            var thr = new Thread(this.BuildAndSubmitJob);
            thr.IsBackground = true;

            // all done, submit the job
            JobManager.JobRequest request = new JobRequest();
            request.ActionType = actionType;
            request.Items = new List<SDTIRecord>();
            foreach (SDTIRecord record in sdtiRecords)
            {
                if (serverId == -2000000001)
                {
                    serverId = record.ServerId;
                }
                else if (serverId != record.ServerId)
                {
                    throw new Exception("Not allowed to submit a job targeting multiple servers.");
                }
            }
            request.Items.AddRange(sdtiRecords);
            thr.Start(request);
        }

        /// <summary>
        /// Class allows us to send multiple parameters to the threaded BuildAndSubmitJob method
        /// (used only by the previous two overloads of SubmitJob)
        /// </summary>
        private class JobRequest
        {
            public List<SDTIRecord> Items;
            public ActionType ActionType;
        }

        /// <summary>
        /// Private method to build and submit a job in a separate thread.
        /// This is called only by the two overloads of SubmitJob
        /// </summary>
        /// <param name="jobRequest">Instance of JobManager.JobRequest</param>
        private void BuildAndSubmitJob(object jobRequest)
        {
            var request = (JobRequest)jobRequest;
            var job = BatchJob.BuildBatchJob(request.ActionType, request.Items);
            SubmitJob(job);
        }

        /// <summary>
        /// Add a job to the job queue. It will be run when there's a free thread or if it's higher priority
        /// than another pending job. If the job queue has been stopped this will do nothing.
        /// </summary>
        /// <param name="job"></param>
        public void SubmitJob(BatchJob job)
        {
            using (var method = logX.DebugCall())
            {
                if (job == null)
                {
                    logX.Error("Attempt to submit a null job.");
                    return;
                }
                lock (_jobLock)
                {
                    if (_abort)
                    {
                        logX.Warn("Attempt to submit job after abort has been ignored.");
                        return;
                    }
                    _pendingJobs.Add(job);

                    if (_sendActionEvents)
                    {
                        job.ActionStarted += this.ActionStarted_job;
                        job.ActionCompleted += this.ActionCompleted_job;
                    }
                }
                _managerSignal.Set();
            }
        }
        #endregion

        #region Job Management

        private void JobManagerLoop()
        {
            using (var method = logX.DebugCall())
            {
                while (true)
                {
                    int numPending;
                    int numRunning;
                    lock (_jobLock)
                    {
                        numPending = _pendingJobs.Count;
                        numRunning = _activeJobs.Count;
                        if (_abort && numPending == 0 && numRunning == 0)
                        {
                            return;
                        }
                    }
                    if (!CheckForNewJobs())
                    {
                        _managerSignal.WaitOne();
                    }
                }
            }
        }

        /// <summary>
        /// Let running jobs finish and shutdown cleanly. This will not actually terminate the job manager thread
        /// while there are active jobs.
        /// </summary>
        public void StopAfterLastActiveJob()
        {
            using (var method = logX.DebugCall())
            {
                lock (_jobLock)
                {
                    _abort = true;
                    _pendingJobs.Clear();
                    _managerSignal.Set();
                }
            }
        }

        /// <summary>
        /// Let jobs that are currently pending or executing to finish and shutdown cleanly. This will not actually terminate the job manager thread
        /// while there are active jobs. Refuses further submits.
        /// </summary>
        public void StopAfterLastPendingJob()
        {
            using (var method = logX.DebugCall())
            {
                lock (_jobLock)
                {
                    _abort = true;
                    _managerSignal.Set();
                }
            }
        }

        /// <summary>
        /// Attempt to stop as soon as possible. This will drop all pending and active jobs from the lists then exit.
        /// </summary>
        public void StopNow()
        {
            using (var method = logX.DebugCall())
            {
                lock (_jobLock)
                {
                    _abort = true;
                    _pendingJobs.Clear();
                    _activeJobs.Clear();

                    _managerSignal.Set();
                }
            }
        }

        private bool CheckForNewJobs()
        {
            using (var method = logX.DebugCall())
            {
                int index;
                lock (_jobLock)
                {
                    if (_activeThreadCount >= CoreGlobals.MaxJobThreads)
                    {
                        return false;
                    }
                    for (index = 0; index < _pendingJobs.Count; index++)
                    {
                        BatchJob job = _pendingJobs[index];
                        if (!_activeJobs.ContainsKey(job.ServerId))
                        {
                            _pendingJobs.RemoveAt(index);
                            LaunchNewJob(job);
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private void LaunchNewJob(BatchJob job)
        {
            Thread newThread;
            using (var method = logX.DebugCall())
            {
                newThread = new Thread(RunJob);
                newThread.IsBackground = true;
                newThread.Name = $"Job {job.ServerId}";
                lock (_jobLock)
                {
                    _activeJobs.Add(job.ServerId, job);
                    _activeThreadCount++;
                }

                newThread.Start(job);
            }
        }

        #endregion

        #region Events

        public event EventHandler<JobStartedEventArgs> JobStarted;
        public event EventHandler<JobCompletedEventArgs> JobCompleted;
        public event EventHandler<ActionStartedEventArgs> ActionStarted;
        public event EventHandler<ActionCompletedEventArgs> ActionCompleted;
        public event EventHandler<JobStateChangedEventArgs> JobStateChanged;
        public event EventHandler<EngineStateChangedEventArgs> EngineStateChanged;

        private void RaiseJobStateChanged(JobStateChangedEventArgs args)
        {
            EventHandler<JobStateChangedEventArgs> handlers = JobStateChanged;
            handlers?.Invoke(this, args);
        }

        private void RaiseEngineStateChanged(EngineStateChangedEventArgs args)
        {
            using (var method = logX.DebugCall())
            {
                EventHandler<EngineStateChangedEventArgs> handlers = EngineStateChanged;
                handlers?.Invoke(this, args);
            }
        }

        private void RaiseJobStarted(JobStartedEventArgs args)
        {
            if (!_sendJobEvents)
            {
                return;
            }
            using (var method = logX.DebugCall())
            {
                EventHandler<JobStartedEventArgs> handlers = JobStarted;
                handlers?.Invoke(this, args);
            }
        }

        private void RaiseJobCompleted(JobCompletedEventArgs args)
        {
            if (!_sendJobEvents)
            {
                return;
            }
            using (var method = logX.DebugCall())
            {
                EventHandler<JobCompletedEventArgs> handlers = JobCompleted;
                handlers?.Invoke(this, args);
            }
        }

        private void RaiseActionStarted(ActionStartedEventArgs args)
        {
            if (!_sendActionEvents)
            {
                return;
            }

            EventHandler<ActionStartedEventArgs> handlers = ActionStarted;
            handlers?.Invoke(this, args);
        }

        private void RaiseActionCompleted(ActionCompletedEventArgs args)
        {
            if (!_sendActionEvents)
            {
                return;
            }

            EventHandler<ActionCompletedEventArgs> handlers = ActionCompleted;
            handlers?.Invoke(this, args);
        }

        private void OnJobCompleted(BatchJob job)
        {
            using (var method = logX.DebugCall())
            {
                if (job == null)
                {
                    logX.Error("Null job sent to OnJobCompleted.");
                    return;
                }
                lock (_jobLock)
                {
                    _activeJobs.Remove(job.ServerId);
                    _activeThreadCount--;
                }

                if (_sendActionEvents)
                {
                    job.ActionStarted -= this.ActionStarted_job;
                    job.ActionCompleted -= this.ActionCompleted_job;
                }
                
                // Wake up the job manager. It may be waiting for the last job to finish.
                _managerSignal.Set();

                lock (_stateLock)
                {
                    if (job.ActionType == ActionType.AnalyzeFast || job.ActionType == ActionType.AnalyzeThorough || job.ActionType == ActionType.AnalyzeThoroughSampled)
                    {
                        this.AnalyzeCount -= 1;
                    }
                    else
                    {
                        this.DefragCount -= 1;
                    }
                }
                RaiseJobCompleted(new JobCompletedEventArgs(job, job.Results));
            }
        }

        /// <summary>
        /// Handles ActionCompleted events from child batch jobs. This will raise ActionCompleted and JobStateChanged events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionCompleted_job(object sender, ActionCompletedEventArgs e)
        {
            RaiseActionCompleted(e);
            if (_jobStateUpdatesEnabled)
            {
                RaiseJobStateChanged(new JobStateChangedEventArgs(e.Action.Parent.JobState));
            }
        }

        /// <summary>
        /// Handles ActionStarted events from child batch jobs. This just passes them along by raising a new ActionStarted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionStarted_job(object sender, ActionStartedEventArgs e)
        {
            RaiseActionStarted(e);
        }

        /// <summary>
        /// This method executes on a background thread to run a job.
        /// </summary>
        /// <param name="jobObject">Instance of BatchJob</param>
        private void RunJob(object jobObject)
        {
            BatchJob job;
            using (var method = logX.DebugCall())
            {
                job = (BatchJob)jobObject;
                RaiseJobStarted(new JobStartedEventArgs(job));

                lock (_stateLock)
                {
                    if (job.ActionType == ActionType.AnalyzeFast || job.ActionType == ActionType.AnalyzeThorough || job.ActionType == ActionType.AnalyzeThoroughSampled)
                    {
                        this.AnalyzeCount += 1;
                    }
                    else
                    {
                        this.DefragCount += 1;
                    }
                }
                try
                {
                    job.RunActions();
                }
                catch (Exception e)
                {
                    logX.Error("Error executing job:", e);
                    // Nothing else to do. By now the job has already done what it can to log the problem.
                }
                finally
                {
                    OnJobCompleted(job);
                }
            }
        }
        #endregion
    }
}
