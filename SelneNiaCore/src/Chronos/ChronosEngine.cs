using System.Collections.Generic;
using System.Data.SqlClient;
using BBS.TracerX;
using SelneNiaCore.Alerting;
using SelneNiaCore.DAL;
using SelneNiaCore.Service;
using System;
using System.Threading;

namespace SelneNiaCore.Chronos
{
    public sealed class ChronosEngine
    {
        /// <summary>
        /// The logx logger
        /// </summary>
        private static Logger logX = Logger.GetLogger("SelneNia.Core.Chronos.ChronosEngine");
        /// <summary>
        /// The _scheduled policies list
        /// </summary>
        private static List<Policy> _scheduledPolicies = new List<Policy>();
        /// <summary>
        /// The _executing policies list
        /// </summary>
        private static Dictionary<Policy, List<ScheduledBatchJob>> _executingPolicies =
            new Dictionary<Policy, List<ScheduledBatchJob>>();
        /// <summary>
        /// The lock executing
        /// </summary>
        private static object _lockJobs = new object();
        /// <summary>
        /// if the chronos engine is running
        /// </summary>
        private static bool _isRunning = false;
        /// <summary>
        /// The tolerance the jobs are processed in
        /// </summary>
        private static TimeSpan _tolerance = new TimeSpan(0, 1, 0);
        /// <summary>
        /// the job timer
        /// </summary>
        private static Timer _jobTimer = new Timer(new TimerCallback(JobReadyTimerCallback), null, -1, -1);
        /// <summary>
        /// if there is an update pending
        /// </summary>
        private static bool _updatePending = false;

        /// <summary>
        /// Gets a value indicating whether the ChronosEngine has an update pending.
        /// </summary>
        /// <value><c>true</c> if this ChronosEngine is update pending; otherwise, <c>false</c>.</value>
        public static bool IsUpdatePending
        {
            get
            {
                lock (_lockJobs)
                {
                    return _updatePending;
                }
            }
        }

        /// <summary>
        /// Gets the tolerance.
        /// </summary>
        /// <value>The tolerance.</value>
        public static TimeSpan Tolerance
        {
            get { return _tolerance; }
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static ChronosEngine()
        {
            CoreGlobals.CentralJobManager.JobCompleted += new EventHandler<JobCompletedEventArgs>(JobCompleted_jobManager);
        }

        /// <summary>
        /// Start the ChronosEngine 
        /// </summary>
        public static void Start()
        {
            try
            {
                using (logX.DebugCall())
                {
                    //disable the stats cache
                    SDTICache.Enabled = false;

                    if (_isRunning)
                    {
                        return;
                    }
                    _isRunning = true;

                    Forecast();
                }
            }
            catch (Exception ex)
            {
                logX.Error(string.Format("SelneNia.Core.Chronos.ChronosEngine.Start: {0}\n{1}\n{2}",
                ex.Message, ex.StackTrace, ex.Source));
                throw;
            }
        }

        /// <summary>
        /// Stop the ChronosEngine
        /// </summary>
        public static void Stop()
        {
            try
            {
                using (logX.DebugCall())
                {
                    if (!_isRunning)
                    {
                        return;
                    }

                    _isRunning = false;
                    _jobTimer.Change(-1, -1);
                    CoreGlobals.CentralJobManager.StopAfterLastActiveJob();
                }
            }
            catch (Exception ex)
            {
                logX.Error(string.Format("SelneNia.Core.Chronos.ChronosEngine.Stop: {0}\n{1}\n{2}",
                ex.Message, ex.StackTrace, ex.Source));
                throw;
            }
        }

        /// <summary>
        /// Schedule the jobs in memory for execution, ordered by next execution time
        /// </summary>
        private static void Forecast()
        {
            bool forecasted = false;

            using (logX.DebugCall())
            {
                while (!forecasted)
                {
                    try
                    {
                        using (SqlConnection conn = Sql.Conn.New())
                        {
                            //get all jobs from db
                            List<Policy> policies = CentralDal.GetEnabledPolicies(conn);
                            //filter nonscheduled
                            List<Policy> scheduled = new List<Policy>();
                            foreach (Policy p in policies)
                            {
                                if (p.IsScheduled)
                                {
                                    scheduled.Add(p);
                                }
                                else
                                {
                                    //unschedule disabled policies
                                    PolicyDal.UpdatePolicyRunTimes(p.idPolicy, p.LastAutoRun,
                                        DateTime.MinValue, conn);
                                }
                            }

                            //calculate the run times for the policies, update the ones that changed
                            foreach (Policy p in scheduled)
                            {
                                p.CalcRunTimeNext();
                                PolicyDal.UpdatePolicyRunTimes(p.idPolicy, p.LastAutoRun,
                                    p.NextAutoRun, conn);

                                logX.VerboseFormat("Policy {0} scheduled to run at {1} ({2} UTC)",
                                    p.Name, p.NextAutoRun.ToLocalTime(), p.NextAutoRun);
                            }

                            //lock the private jobs lists - keep everything in-sync
                            lock (_lockJobs)
                            {
                                //clear the existing values
                                _scheduledPolicies.Clear();
                                _executingPolicies.Clear();

                                //sort them
                                scheduled.Sort(Policy.CompareByNextRunTime);
                                //submit the jobs to the internal list
                                _scheduledPolicies.AddRange(scheduled);
                            }

                            forecasted = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        logX.Error(string.Format("SelneNia.Core.Chronos.ChronosEngine.Forecast: "), ex);

                        //something bad happened, clear the lists and wait before retrying
                        lock (_lockJobs)
                        {
                            _scheduledPolicies.Clear();
                            _executingPolicies.Clear();
                        }
                        Thread.Sleep(30000);
                    }
                }
            }
            //set the timer for the next job
            SetTimerForNextJob();
        }

        /// <summary>
        /// Reschedule the jobs in memory for executive, ordered by next execution time.
        /// </summary>
        public static void ReloadSchedule()
        {
            try
            {
                using (logX.DebugCall())
                {
                    SetTimerForNextJob();
                }
            }
            catch (Exception ex)
            {
                logX.Error("SelneNia.Core.Chronos.ChronosEngine.ReloadSchedule: ", ex);
            }
        }

        /// <summary>
        /// Marks an update as pending and cancels the changed policy if it is executing.
        /// The schedule is reloaded from the db once no policies are executing.
        /// </summary>
        public static void PolicyChanged(int policyId)
        {
            try
            {
                using (logX.DebugCall())
                {

                    //make sure we cancel the current job if it's the one that changed.
                    lock (_lockJobs)
                    {
                        _updatePending = true;
                        foreach (Policy p in _executingPolicies.Keys)
                        {
                            if (policyId == p.idPolicy)
                            {
                                p.Cancel = Policy.CancelPolicy.PolicyChanged;
                            }
                        }
                    }

                    //schedule the jobs again
                    SetTimerForNextJob();
                }
            }
            catch (Exception ex)
            {
                logX.Error("SelneNia.Core.Chronos.ChronosEngine.ReloadSchedule: ", ex);
            }
        }

        /// <summary>
        /// Start the timer for the next job
        /// </summary>
        private static void SetTimerForNextJob()
        {
            lock (_lockJobs)
            {
                using (logX.DebugCall())
                {
                    //check the license here.
                    //set the timer in the loop. if we don't find a valid license, the engine is not restartable.
                    bool isLicenseValid = false;
                    while (!isLicenseValid)
                    {
                        try
                        {
                            isLicenseValid = ServiceEngine.CheckLicense(false);
                        }
                        catch (Exception ex)
                        {
                            logX.Error(string.Format("Error validating license:  {0}",ex));
                        }
                        if (!isLicenseValid)
                        {
                            //we don't have a valid license, wait 30 seconds
                            Thread.Sleep(30000);
                        }
                    }

                    //check if there's anything scheduled to run
                    if (_scheduledPolicies.Count == 0 || _updatePending)
                    {
                        _jobTimer.Change(-1, -1);
                        //check to see if they're enough and the update is still pending
                        if (_updatePending && _executingPolicies.Count == 0) //have to wait for any executing jobs too..
                        {
                            _updatePending = false;
                            Forecast();
                        }
                        return;
                    }

                    _scheduledPolicies.Sort(Policy.CompareByNextRunTime);

                    //get the first job to be executed from the scheduling list
                    Policy p = _scheduledPolicies[0];

                    TimeSpan tillRun = p.NextAutoRun.Subtract(DateTime.UtcNow);
                    int tillRunMilliseconds = (int)Math.Max(0, Math.Min(int.MaxValue, tillRun.TotalMilliseconds));

                    logX.VerboseFormat("Next job is {0}, scheduled to run in {1}", p.Name, tillRun);

                    //set the timer for the first job
                    _jobTimer.Change(tillRunMilliseconds, -1);
                }
            }
        }

        /// <summary>
        /// Called when the Timer fires.
        /// </summary>
        /// <param name="state">The timer state.</param>
        private static void JobReadyTimerCallback(object state)
        {
            using (logX.DebugCall())
            {
                try
                {
                    lock (_lockJobs)
                    {
                        //if not jobs are in the list to be submitted, return
                        if (_scheduledPolicies.Count == 0)
                        {
                            return;
                        }

                        //get the first job to be executed from the scheduling list
                        Policy nextPolicy = _scheduledPolicies[0];

                        //check if the policy is within the tolerance range
                        TimeSpan delay;
                        DateTime now = DateTime.UtcNow;
                        if (nextPolicy.NextAutoRun > now)
                        {
                            delay = (nextPolicy.NextAutoRun - now);
                        }
                        else
                        {
                            delay = now - nextPolicy.NextAutoRun;
                        }

                        if (delay.TotalMilliseconds < 0 || delay < _tolerance)
                        {
                            //add it into current executing policies list
                            List<ScheduledBatchJob> jobs = new List<ScheduledBatchJob>();
                            _executingPolicies.Add(nextPolicy, jobs);

                            //mark the policy as being started
                            logX.Info("Policy Started: " + nextPolicy.Name);
                            Alert.Generate(AlertId.PolicyStarted, string.Empty, string.Empty, nextPolicy);

                            //reset counters
                            nextPolicy.JobProcessReset();

                            //remove it from the list
                            _scheduledPolicies.RemoveAt(0);

                            try
                            {
                                using (SqlConnection conn = Sql.Conn.New())
                                {
                                    //create jobs for the policy
                                    List<ScheduledBatchJob> policyJobs =
                                        ScheduledBatchJob.BuildAnalyzeJobs(nextPolicy, conn);

                                    if (policyJobs.Count > 0)
                                    {
                                        //add them to the current jobs
                                        nextPolicy.JobsProcessed.AddRange(policyJobs);

                                        //submit them
                                        foreach (ScheduledBatchJob job in policyJobs)
                                        {
                                            //add to current jobs
                                            jobs.Add(job);

                                            //submit to job manager
                                            CoreGlobals.CentralJobManager.SubmitJob(job);
                                        }
                                    }
                                    else //direct response action
                                    {
                                        PerformResponseAction(nextPolicy, jobs);

                                        //if there were not jobs started by the previous method, complete the policy
                                        if (jobs.Count == 0)
                                        {
                                            CompletePolicyExecution(nextPolicy);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                string s = string.Format("Unable to run policy job: {0}\r\nError:  {1}", nextPolicy.Name,
                                                         e);
                                logX.Error(s);

                                //mark policy to be successful
                                PolicyDal.UpdateSucess(nextPolicy);

                                //calculate the next run time before returning it to the schedule
                                nextPolicy.CalcRunTimeNext();
                                _scheduledPolicies.Add(nextPolicy);

                                //remove it from the executing policies
                                _executingPolicies.Remove(nextPolicy);
                            }
                        }
                        else
                        {
                            //calculate the run times
                            nextPolicy.CalcRunTimeNext();
                            //update the policy run times
                            try
                            {
                                PolicyDal.UpdatePolicyRunTimes(nextPolicy.idPolicy,
                                    nextPolicy.LastAutoRun, nextPolicy.NextAutoRun,
                                    CoreGlobals.RepositoryConnectionString);
                            }
                            catch (Exception e)
                            {
                                logX.Error("Unable to update policy run times:", e);
                            }
                            logX.Verbose("No jobs to run right now.");
                        }
                    }
                }
                finally
                {
                    //start the timer for the next job
                    SetTimerForNextJob();
                }
            }
        }

        /// <summary>
        /// Perform the correct repsonse action for the policy: create ToDo entries or create or jobs
        /// </summary>
        /// <param name="p">The SelneNia.Core.Chronos.Policy.</param>
        /// <param name="jobs">The jobs.</param>
        private static void PerformResponseAction(Policy p, List<ScheduledBatchJob> jobs)
        {
            try
            {
                using (SqlConnection conn = Sql.Conn.New())
                {
                    //see if the policy has a to do checks
                    if (p.IsToDo)
                    {
                        List<Index> violators = p.GetViolatingIndexes(conn);

                        foreach (Index index in violators)
                        {
                            //create a todo entry
                            ToDoRecord todo = new ToDoRecord();

                            todo.DetectedOn = DateTime.UtcNow;

                            switch (p.ResponseType)
                            {
                                case ResponseType.Rebuild:
                                    todo.RecommendedAction = ActionType.Rebuild;
                                    break;
                                case ResponseType.Reorg:
                                    todo.RecommendedAction = ActionType.Reorganize;
                                    break;
                                case ResponseType.RebuildOnline:
                                    todo.RecommendedAction = ActionType.RebuildOnline;
                                    break;
                            }

                            todo.TargetItemId = index.Id;

                            todo.IdPolicy = p.idPolicy;

                            if (p.SeverityLevel == SeverityLevel.Caution)
                            {
                                todo.Problem = 1;
                            }
                            else
                            {
                                todo.Problem = 0;
                            }

                            try
                            {
                                CentralDal.AddToDo(todo, CoreGlobals.RepositoryConnectionString);
                            }
                            catch (Exception ex)
                            {
                                logX.Error("Unable to store ToDo entry.", ex);
                            }
                        }
                    }
                    else
                    {
                        //create action jobs
                        List<ScheduledBatchJob> policyJobs =
                            ScheduledBatchJob.BuildPolicyJobs(p, conn);

                        //add them to the current jobs
                        p.JobsProcessed.AddRange(policyJobs);

                        if (policyJobs.Count > 0)
                        {
                            foreach (ScheduledBatchJob job in policyJobs)
                            {
                                //add to current jobs
                                jobs.Add(job);

                                //submit to job manager
                                CoreGlobals.CentralJobManager.SubmitJob(job);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("Unable to perform response action:  {0}", e));
            }
        }

        /// <summary>
        /// Handles the JobCompleted event of the JobManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelneNiaCore.Chronos.JobCompletedEventArgs"/> instance containing the event data.</param>
        private static void JobCompleted_jobManager(object sender, JobCompletedEventArgs e)
        {
            using (logX.DebugCall())
            {
                ScheduledBatchJob job = e.Job as ScheduledBatchJob;
                if (job == null) return; // a manual job: no policy of ours
                Policy policy = job.PolicyOwner;
                //check if the policy is finished, if not, return
                //get the list of scheduled jobs

                List<ScheduledBatchJob> currentPolicyJobs = null;
                if (policy == null)
                {
                    logX.Error("JobCompleted_jobManager fired without a policy!");
                    return;
                }

                lock (_lockJobs)
                {
                    if (_executingPolicies.ContainsKey(policy))
                    {
                        currentPolicyJobs = _executingPolicies[policy];
                    }
                    else
                    {
                        //the policy instance may differ from the key, so look it up by id
                        logX.Error(string.Format("The policy (id:{0}  name:{1}) was not found in the executing list!",policy.idPolicy,policy.Name));
                        foreach (Policy p in _executingPolicies.Keys)
                        {
                            if (p.idPolicy == policy.idPolicy)
                            {
                                policy = p;
                                logX.Error(string.Format("The policy (id:{0}  name:{1}) was found by enumerating the keys!",policy.idPolicy,policy.Name));
                                if (_executingPolicies.TryGetValue(p, out currentPolicyJobs))
                                {
                                    break;
                                }
                                else
                                {
                                    logX.Error(string.Format("Could not find the current jobs for policy (id:{0}  name:{1})!", policy.idPolicy, policy.Name));
                                }
                                break;//could not find the job even after enumeration
                            }
                        }
                    }

                    if (currentPolicyJobs == null)
                    {
                        currentPolicyJobs = new List<ScheduledBatchJob>();
                        logX.Error(string.Format("Defaulting to an empty jobs list for policy(id:{0}  name:{1})!", policy.idPolicy, policy.Name));
                    }
                    else
                    {
                        //remove this job from the list
                        currentPolicyJobs.Remove(job);
                    }

                    //check if there are other jobs for this policy are not completed yet, return if some exist
                    if (currentPolicyJobs.Count > 0)
                    {
                        return;
                    }
                    //if this is a scheduled job and this was an analyze job, perform the response action now
                    if (job.ActionType == ActionType.AnalyzeFast ||
                        job.ActionType == ActionType.AnalyzeThorough ||
                        job.ActionType == ActionType.AnalyzeThoroughSampled)
                    {
                        PerformResponseAction(policy, currentPolicyJobs);
                        //check the jobs list size again. if it's >0, then just return.
                        if (currentPolicyJobs.Count > 0)
                        {
                            return;
                        }
                    }
                }
                CompletePolicyExecution(policy);
                SetTimerForNextJob();
            }
        }

        /// <summary>
        /// Perform tasks necessary to complete the scheduled execution of a policy
        /// </summary>
        /// <param name="p">The SelneNia.Core.Chronos.Policy.</param>
        private static void CompletePolicyExecution(Policy p)
        {
            //update last auto run time
            try
            {
                p.LastAutoRun = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                logX.Error("Unable to update last auto run time for job:", ex);
            }

            //if this was a runonce policy, disable it
            if (p.ScheduleType == ScheduleType.RunOnce)
            {
                lock (_lockJobs)
                {
                    //remove the policy from the executing policies list
                    if (_executingPolicies.ContainsKey(p))
                    {
                        _executingPolicies.Remove(p);
                    }
                    else
                    {
                        logX.Error(string.Format("Run once policy not found in out executing list (id:{0}  name:{1})!", p.idPolicy, p.Name));
                    }
                    //disable the policy
                    p.IsEnabled = false;
                    try
                    {
                        PolicyDal.UpdatePolicy(p, CoreGlobals.RepositoryConnectionString);
                    }
                    catch (Exception ex)
                    {
                        logX.Error("Unable to disable scheduling for RunOnce policy:", ex);
                    }
                    try
                    {
                        p.NextAutoRun = DateTime.MinValue;
                        PolicyDal.UpdatePolicyRunTimes(p.idPolicy, p.LastAutoRun,
                                                       p.NextAutoRun, CoreGlobals.RepositoryConnectionString);
                    }
                    catch (Exception ex)
                    {
                        logX.Error("Unable to update policy run times:", ex);
                    }
                }
            }
            else
            {
                lock (_lockJobs)
                {
                    //remove the policy from the executing policies list
                    if (_executingPolicies.ContainsKey(p))
                    {
                        _executingPolicies.Remove(p);
                    }
                    else
                    {
                        logX.Error(string.Format("Run once policy not found in out executing list (id:{0}  name:{1})!", p.idPolicy, p.Name));
                    }
                    //calculate the next run time for the policy
                    p.CalcRunTimeNext();
                    //return the policy to the scheduled policies list
                    _scheduledPolicies.Add(p);
                }
                //update the policy run times
                try
                {
                    PolicyDal.UpdatePolicyRunTimes(p.idPolicy, p.LastAutoRun,
                                                   p.NextAutoRun, CoreGlobals.RepositoryConnectionString);
                }
                catch (Exception ex)
                {
                    logX.Error("Unable to update policy run times:", ex);
                }
            }
            PolicyDal.UpdateSucess(p);
        }
    }
}
