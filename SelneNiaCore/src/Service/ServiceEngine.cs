/*
 * Runs the management service's lifetime through one shared instance. Start runs an ordered chain
 * of checks: local admin rights, registry settings, repository reachability, schema version, SQL
 * sysadmin rights, host claim and license. It then opens a TCP remoting channel, arms a daily
 * auto-discover timer, resets cancelled batches and starts the scheduler. Any exception in that
 * chain is written to the event log and ends the process. Stop halts the scheduler and raises the
 * aborting flag polled by the connection retry loop before taking the same lock as Start. Remote
 * consoles reach the other public methods through ServiceEngineRemoteControl, which forwards to
 * Instance.
 */
namespace SelneNiaCore.Service
{
    public class ServiceEngine
    {
        private static BBS.TracerX.Logger logX = BBS.TracerX.Logger.GetLogger("SelneNia.Core.ServiceEngine");
        /// <summary>
        /// Serialises Start and Stop. Stop sets aborting before waiting on this lock, so a Start
        /// still retrying the repository connection can give up and release it.
        /// </summary>
        private object startStopLock = new object();
        /// <summary>
        /// Holds TCP remoting channel.
        /// </summary>
        private System.Runtime.Remoting.Channels.Tcp.TcpServerChannel tcpChannel;
        /// <summary>
        /// Holds port number used for TCP remoting.
        /// </summary>
        private int serverPort = 5280;
        /// <summary>
        /// Created disabled, with Infinite due time and period; nothing fires until
        /// SetAutoDiscoverTimer calls Change. Holding it in a static field keeps the timer
        /// reachable for the life of the process.
        /// </summary>
        private static System.Threading.Timer _autoDiscoverTimer = new System.Threading.Timer(new System.Threading.TimerCallback(AutoDiscoverTimerCallback), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        /// <summary>
        /// Replaced on every auto-discover run with the server list just read from the repository.
        /// </summary>
        private static System.Collections.Generic.List<Server> _servers = new System.Collections.Generic.List<Server>();

        /// <summary>
        /// Set by Stop and polled by Start and CheckRepositoryConnection; nothing in this class
        /// clears it again.
        /// </summary>
        public bool aborting;

        /// <summary>
        /// Runs once before any member is used and sets the central job manager to send job events,
        /// but not action events or job state updates.
        /// </summary>
        static ServiceEngine()
        {
            CoreGlobals.CentralJobManager.JobStateUpdatesEnabled = false;
            CoreGlobals.CentralJobManager.SendActionEvents = false;
            CoreGlobals.CentralJobManager.SendJobEvents = true;
        }

        /// <summary>
        /// Private so that the static instance field is the only instance.
        /// </summary>
        private ServiceEngine()
        {
        }

        public static ServiceEngine Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts the service engine.
        /// </summary>
        public void Start()
        {
            // Held for the whole startup, so a concurrent Stop waits until Start returns or the
            // process is killed.
            lock (startStopLock)
            {
                logX.Info("SelneNia.Core.ServiceEngine.Start");
                // The event log source is set first, so failures in any later step are reported
                // under the service's name.
                EventLogger.Instance.LogToEventLog = true;
                EventLogger.Instance.EventLogSource = "SelneNia Management Service";

                using (logX.InfoCall())
                {
                    try
                    {
                        // check service account privileges.
                        if(!IsLocalAdmin())
                            throw new System.Exception(
                                "\n\nThe service account does not have sufficient privileges on this computer. " +
                                "The service will not start without sufficient permissions and has aborted the service startup.\n\n" +
                                "Required Permissions:\nThe service account must be a member of BUILTIN\\Administrators.\n\n");

                        // load settings from the registry.
                        LoadPreferences();

                        // verify that the repository database server connection can be opened.
                        CheckRepositoryConnection();

                        // Stop was requested while the retry loop was waiting, so return without
                        // starting anything. If the loop ran out of attempts without aborting,
                        // execution continues, and the schema check below reports the connection
                        // failure through LastError.
                        if (aborting) return;

                        // verify database schema version etc.

                        if (!SelneNiaCore.Sql.Validation.CheckSchemaVersion(
                            CoreGlobals.RepositoryInstance))
                        {
                            throw new System.Exception(
                                string.Format("\n\nThe SQL defrag manager repository {0} could not be verified.  The service cannot " +
                                "start without a valid repository.\n\nError:\n\n{1}",
                                "SelneNiaRepository", Sql.Validation.LastError));
                        }
                        if (!SelneNiaCore.Sql.Validation.CheckSQLPrivileges())
                            throw new System.Exception(
                                "\n\nThe service account does not have sufficient privileges on the SQL Server hosting the Repository. " +
                                "The service will not start without sufficient permissions and has aborted the service startup.\n\n" +
                                "The service account must be a member of Systems Administrators.\n\n");

                        // Read only after the schema and privilege checks pass, since it depends
                        // on the repository layout being the expected version.
                        CoreGlobals.Configuration = SelneNiaCore.DAL.GeneralDal.SelectConfiguration(
                            CoreGlobals.RepositoryConnectionString);

                        // Upper-cased because the claim comparison below is an exact,
                        // case-sensitive string match.
                        System.String hostname = System.Net.Dns.GetHostName().ToUpper();

                        // First start on an unclaimed repository: store this host as the owner,
                        // then re-read so Configuration holds the stored value and the check below
                        // passes.
                        if (CoreGlobals.Configuration.Server == ".")
                        {
                            SelneNiaCore.DAL.GeneralDal.UpdateConfigurationServer(hostname, CoreGlobals.RepositoryConnectionString);

                            logX.InfoFormat("SelneNia.Core.Service.ServiceEngine.Start: Updated configuration to mark server {0} as the service host.", hostname);

                            CoreGlobals.Configuration = SelneNiaCore.DAL.GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
                        }

                        // A repository claimed by host "SQLBOX1" refuses a start on "sqlbox2",
                        // which becomes "SQLBOX2" after upper-casing, so at most one host runs the
                        // service against a repository.
                        if (CoreGlobals.Configuration.Server != hostname)
                        {
                            throw new System.Exception(
                                string.Format("\n\nOnly one service running at a time is supported. Server: {0} has been claimed as the service host.  The service is currently being attempted to start on {1}.", CoreGlobals.Configuration.Server, hostname)
                                );
                        }
                        // Passing true forces an event log entry regardless of the once-a-day
                        // throttle; startup continues whatever value is returned.
                        CheckLicense(true);

                        // create remoting objects
                        RegisterRemoteObjects();

                        logX.Info("SelneNia.Core.Service.ServiceEngine.Start: SelneNia Management Server service started successfully.");
                        EventLogger.Instance.Write(
                            string.Format("SelneNia Management Service Version {0} started successfully.",
                            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));

                        SetAutoDiscoverTimer();

                        CleanupCancelledBatches();

                        // The scheduler starts last, after remoting, the timer and the batch
                        // cleanup are in place.
                        Chronos.ChronosEngine.Start();

                    }
                    catch (System.Exception ex)
                    {
                        string seMessage = "The SelneNia Management Service is shutting down because of problems found during service startup.";
                        EventLogger.Instance.Write(string.Format("{0}\n\n{1}", seMessage, ex.Message), EventLogger.Severity.Error);
                        logX.Error(string.Format("ServiceEngine.Start: {0}", seMessage), ex);

                        // Killing the process stops it at once instead of returning, so the
                        // service host sees the service end; nothing after this runs.
                        System.Diagnostics.Process killThisProcess = System.Diagnostics.Process.GetCurrentProcess();
                        killThisProcess.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the UpdateCancelledBatches resource script once at startup and logs the affected
        /// row count. Failures are logged and swallowed, so startup goes on.
        /// </summary>
        private void CleanupCancelledBatches()
        {
            try
            {
                using (System.Data.SqlClient.SqlConnection cnn = SelneNiaCore.Sql.Conn.New())
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(SelneNiaCore.Properties.Resources.UpdateCancelledBatches, cnn))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Uses the delete timeout, not the general command timeout, because this
                        // statement can touch many rows.
                        cmd.CommandTimeout = CoreGlobals.SqlCommandDeleteTimeout;
                        logX.Info(string.Format("CleanupCancelledBatches: {0}", cmd.ExecuteNonQuery()));
                    }
                    cnn.Close();
                }
            }
            catch (System.Exception ex)
            {
                SelneNiaCore.ExceptionLogger.Log("CleanupCancelledBatches()", ex);
            }
        }

        /// <summary>
        /// Success means Conn.New could open a connection. The method makes up to 30 attempts, and
        /// each failure waits 60 s in six 10-second slices, checking aborting between slices. A
        /// dead repository therefore costs about 30 minutes before the event log entry at the end.
        /// The method returns normally in every case.
        /// </summary>
        private void CheckRepositoryConnection()
        {
            for (int attempts = 1; attempts <= 30; attempts++)
            {
                try
                {
                    using (System.Data.SqlClient.SqlConnection cnn = SelneNiaCore.Sql.Conn.New())
                    {
                        cnn.Close();
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    // Logs only attempts 1, 4, 7 and so on: for attempt 4, 4 % 3 is 1, so it logs;
                    // attempt 5 gives 2, so it does not.
                    if (1 == attempts % 3) // don't fill up the log.
                        logX.Error(string.Format("CheckRepositoryConnection Failed: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source));
                    for (int x = 0; x < 6; x++)
                    {
                        if (aborting) return;
                        System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(10d));
                    }
                }
            }
            EventLogger.Instance.Write("CheckRepositoryConnection: The SelneNia Management Service could not connect to the repository.", EventLogger.Severity.Error);
        }

        /// <summary>
        /// Throttle state for license messages: the time of the last event log write, and the last
        /// state, where 0 is fine, 1 is a warning and 2 is a failure.
        /// </summary>
        private static System.DateTime lastEventLogWritten = System.DateTime.MinValue;
        private static int lastLicenseState = 0;
        /// <summary>
        /// Reports whether the process account is in the local Administrators role. Any exception
        /// during the check yields false, which makes Start abort.
        /// </summary>
        private static bool IsLocalAdmin()
        {
            System.Security.Principal.WindowsPrincipal p;

            bool isAdmin = false;

            // First we need to get the current users Principal, then we can
            // check if they are an administrator.
            try
            {
                // Without this policy, Thread.CurrentPrincipal would not be a WindowsPrincipal,
                // and the cast below would fail.
                System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
                p = (System.Security.Principal.WindowsPrincipal)System.Threading.Thread.CurrentPrincipal;
                System.Security.Principal.WindowsIdentity win_id = (System.Security.Principal.WindowsIdentity)p.Identity;

                isAdmin = p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch
            {
            }
            return isAdmin;
        }

        /// <summary>
        /// Returns false when no valid license exists or any step throws. Returns true when
        /// licensed, even if warnings were raised for the server count or expiring keys. The
        /// alwaysWriteEventLog flag bypasses the throttle but still updates it.
        /// </summary>
        public static bool CheckLicense(bool alwaysWriteEventLog)
        {
            System.Text.StringBuilder alertString = new System.Text.StringBuilder(512);
            int newLicenseState = 0;

            //--Set the Product ID and Product Release Version in the License Manager
            FENSAREXProductLicense pl = new FENSAREXProductLicense(2200, "1.1");
            try
            {
                if (!pl.IsProductLicensed())
                {
                    // Automatically generate and add a trial license when this app was freshly installed and not evaluated before
                    if (pl.Licenses.Count == 0 && !(pl.HasTrialLicneseBeenUsed()))
                    {
                        string trialLicense = pl.GenerateTrialLicense();
                        FENSAREXProductLicense.LicenseState state;

                        if (pl.IsLicenseStringValid(trialLicense, out state))
                        {
                            pl.TagTrialLicenseUsed();
                            pl.AddLicense(trialLicense);
                            pl.ReLoadLicenses();
                        }
                        else
                        {
                            logX.Error("SelneNia.Core.Service.ServiceEngine.CheckLicense: Failed.", pl.GetErrorMessage());
                            newLicenseState = 2;
                            if (TimeToWriteLicenseMessageToEventLog(newLicenseState) || alwaysWriteEventLog)
                                EventLogger.Instance.Write(string.Format("{0}\n\n{1}", seLicenseFailMessage, pl.GetErrorMessage()), EventLogger.Severity.Error);
                            return false;
                        }
                    }
                    else
                    {
                        logX.Error("SelneNia.Core.Service.ServiceEngine.CheckLicense: Failed.", pl.GetErrorMessage());
                        newLicenseState = 2;
                        if (TimeToWriteLicenseMessageToEventLog(newLicenseState) || alwaysWriteEventLog)
                            EventLogger.Instance.Write(string.Format("{0}\n\n{1}", seLicenseFailMessage, pl.GetErrorMessage()), EventLogger.Severity.Error);
                        return false;
                    }
                }

                // Now ensure that there are enough Licenses for the amount of SQL Servers present in the Repository
                using (System.Data.SqlClient.SqlConnection cnn = Sql.Conn.New())
                {
                    // A count above what the licenses allow produces a warning only; the method
                    // still returns true.
                    if (!pl.IsLicenseGoodForServerCount(CentralDal.GetServerCount(cnn)))
                    {
                        alertString.Append("The number of registered servers is greater than the number of licenses.\n\nPlease contact Melretro to obtain more licenses for SQL defrag manager.\n");
                    }
                }

                foreach (FENSAREXProductLicense.LicenseData data in pl.Licenses)
                {
                    if (data.isAboutToExpire)
                    {
                        // Separates each expiry notice from earlier warnings with a blank line.
                        if (alertString.Length > 0) alertString.Append("\n");
                        alertString.AppendFormat("The license {0} will expire in {1} days. ", data.key, data.daysToExpireStr);
                        alertString.Append("\n");
                    }
                }
                if (alertString.Length > 0)
                {
                    logX.Warn("SelneNia.Core.ServiceEngine.CheckLicense: ", alertString);
                    newLicenseState = 1;
                    if (TimeToWriteLicenseMessageToEventLog(newLicenseState) || alwaysWriteEventLog)
                        EventLogger.Instance.Write(string.Format("{0}\n\n{1}", seLicenseWarnMessage, alertString.ToString()), EventLogger.Severity.Warning);
                }
                else
                {
                    // Resets the state without going through the throttle, so a later warning or
                    // failure counts as a change and is logged at once.
                    lastLicenseState = 0;
                }
            }
            catch (System.Exception ex)
            {
                logX.Error("SelneNia.Core.ServiceEngine.CheckLicense: ", ex);

                newLicenseState = 2;
                if (TimeToWriteLicenseMessageToEventLog(newLicenseState) || alwaysWriteEventLog)
                    EventLogger.Instance.Write(string.Format("{0}\n\n{1}", seLicenseWarnMessage, ex.Message), EventLogger.Severity.Error);
                return false;
            }
            return true;
        }
        
        private const string seMessage = "The current SQL defrag manager license key ";
        private const string seLicenseFailMessage = seMessage + "is not valid for the following reason. Please contact Melretro for a new license key.";
        private const string seLicenseWarnMessage = seMessage + "requires attention for the following reason. Please contact Melretro for more information.";

        /// <summary>
        /// Returns true when the state differs from the last one recorded, or when a day has passed
        /// since the last write. Both conditions are checked every call and both update the saved
        /// values. For example, state 1 at 09:00 writes; state 1 at 15:00 does not; state 1 at
        /// 09:01 the next day writes. The first call always writes, because lastEventLogWritten
        /// starts at MinValue.
        /// </summary>
        private static bool TimeToWriteLicenseMessageToEventLog(int newLicenseState)
        {
            bool result = false;

            System.DateTime tmpTime = System.DateTime.Now;

            if (newLicenseState != lastLicenseState)
            {
                lastLicenseState = newLicenseState;
                result = true;
            }

            if (lastEventLogWritten.AddDays(1).CompareTo(tmpTime) <= 0)
            {
                lastEventLogWritten = tmpTime;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Stops the service engine.
        /// </summary>
        public void Stop()
        {
            // The scheduler is stopped and aborting is raised before waiting on the lock, so a
            // Start blocked in the retry loop can exit.
            SelneNiaCore.Chronos.ChronosEngine.Stop();
            aborting = true;
            lock (startStopLock)
            {
                // unregister remoting channel
                try
                {
                    // Errors here are ignored so the stop message is still written.
                    System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(this.tcpChannel);
                }
                catch
                {
                }
                try
                {
                    EventLogger.Instance.Write("SelneNia Management Service stopped.");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gives remote consoles a cheap reachability check that returns the service machine's
        /// local time.
        /// </summary>
        public System.DateTime Ping()
        {
            System.DateTime returnValue = System.DateTime.Now;
            return returnValue;
        }

        public void ReloadSchedule()
        {
            SelneNiaCore.Chronos.ChronosEngine.ReloadSchedule();
        }

        public void PolicyChanged(int policyId)
        {
            SelneNiaCore.Chronos.ChronosEngine.PolicyChanged(policyId);
        }

        /// <summary>
        /// Runs discovery for one server on the calling thread, so a remote caller waits for it;
        /// failures are logged, not returned.
        /// </summary>
        public void SynchronizeServer(int serverId)
        {
            AutoDiscoverServer(serverId);
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so Instance is set
        /// before any caller can read it.
        /// </summary>
        private static ServiceEngine instance = new ServiceEngine();

        /// <summary>Register service''s remote objects to be used by Management Console.</summary>
        /// <remarks>Remote objects must be registered during service initialization.</remarks>
        private void RegisterRemoteObjects()
        {
            // The channel takes its name from this class and uses the port from LoadPreferences.
            // SingleCall creates a new stateless ServiceEngineRemoteControl for every remote call,
            // and each one forwards to Instance.
            try
            {
                using (logX.DebugCall())
                {
                    // create a TCP remoting channel to allow remoting communication.
                    this.tcpChannel = new System.Runtime.Remoting.Channels.Tcp.TcpServerChannel(typeof(ServiceEngine).Name, this.serverPort);
                    System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(this.tcpChannel, false);

                    // register remoting objects
                    System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(
                        typeof(ServiceEngineRemoteControl),
                        typeof(ServiceEngineRemoteControl).Name,
                        System.Runtime.Remoting.WellKnownObjectMode.SingleCall);
                }
            }
            catch (System.Exception ex)
            {
                string sMessage = string.Format("\n\nThe service could not establish remoting channels to allow remote communications between SQL defrag Consoles and the Management Server service. The service cannot start while this problem is present.\n\nError:\n{0}", ex.Message);

                logX.Error(string.Format("SelneNia.Core.ServiceEngine.RegisterRemoteObjects: {0}\n{1}\n{2}", sMessage, ex.StackTrace, ex.Source));
                // Only the user-facing message is rethrown; the stack trace and source are kept in
                // the log written above.
                throw new System.Exception(sMessage);
            }
        }

        /// <summary> 
        /// Loads the service settings from the Registry. 
        /// </summary> 
        private void LoadPreferences()
        {
            Microsoft.Win32.RegistryKey hklmKey = null;
            Microsoft.Win32.RegistryKey regKey = null;
            try
            {
                hklmKey = Microsoft.Win32.Registry.LocalMachine;

                // CreateSubKey opens the key, or creates it when missing, so a fresh install falls
                // back to the defaults given to each GetValue.
                regKey = hklmKey.CreateSubKey("Software\\Melretro\\SelneNia\\ManagementService");
                // The int casts need DWORD values; a value stored with another type throws, and
                // the error is rewrapped below so Start aborts.
                serverPort = (int)regKey.GetValue("ServerPort", 5280);
                CoreGlobals.ManagementServiceTcpPort = serverPort;
                int logLevel = (int)regKey.GetValue("LogLevel", 1);
                CoreGlobals.SqlCommandTimeout = (int)regKey.GetValue("SqlCommandTimeout", 300);
                // Values under 30 seconds are replaced with 300: a stored 10 becomes 300, while 45
                // is kept.
                if (CoreGlobals.SqlCommandTimeout < 30)
                    CoreGlobals.SqlCommandTimeout = 300;

                CoreGlobals.RepositoryInstance = (string)regKey.GetValue("ServerInstance", "(LOCAL)");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("An error occurred reading the Collection Server settings from the registry.", ex);
            }
            finally
            {
                if (!(regKey == null))
                {
                    regKey.Close();
                }
                if (!(hklmKey == null))
                {
                    hklmKey.Close();
                }
            }
        }

        /// <summary>
        /// Schedules the first discovery at the configured time of day, taken as UTC, and repeats
        /// it every 24 hours. For 02:00 with the time now 03:30 UTC, today's run has passed, so the
        /// due time is 02:00 tomorrow minus 03:30, which is 22.5 hours. Failures are rethrown,
        /// which makes Start kill the process.
        /// </summary>
        private static void SetAutoDiscoverTimer()
        {
            using (logX.InfoCall())
            {
                try
                {
                    // - add the time of day that the user wants to run the discovery to the current
                    //   date to give us the starting time for the timer.

                    System.TimeSpan autoDiscoverTime = CoreGlobals.Configuration.AutoDiscover.TimeOfDay;

                    System.DateTime dateDiscovery = System.DateTime.UtcNow.Date.Add(autoDiscoverTime);
                    System.DateTime now = System.DateTime.UtcNow;

                    System.TimeSpan dueTime;
                    if (dateDiscovery < now)
                    {
                        // if the time today has passed then add the remaining time
                        // until midnight to the discovery time. That way it is time until tomorrow.
                        dueTime = dateDiscovery.AddDays(1) - now;
                    }
                    else
                    {
                        // otherwise the time the discovery for today is the remaining time.
                        dueTime = dateDiscovery - now;
                    }
                    // Clamps to zero for the case where the discovery time equals the current
                    // instant.
                    int startTimeSpanInMilliseconds = System.Math.Max(0, (int)dueTime.TotalMilliseconds);
                    System.DateTime fireAtTime = System.DateTime.Now.Add(dueTime);
                    logX.InfoFormat("Next Auto Discover is scheduled to run at {0} ({1} UTC)", fireAtTime, fireAtTime.ToUniversalTime());

                    // one day in milliseconds.
                    int dueTimeForWndowsTimer = 86400000;

                    // The second argument is the repeat period, 86,400,000 ms, which is one day.
                    _autoDiscoverTimer.Change(startTimeSpanInMilliseconds, dueTimeForWndowsTimer);
                }
                catch (System.Exception ex)
                {
                    string sMessage = string.Format("\n\nThe service failed to set an Auto Discovery timer.\n\nError:\n{0}", ex.Message);

                    logX.ErrorFormat("SelneNia.Core.ServiceEngine.SetAutoDiscoverTimer: {0}\n{1}\n{2}", sMessage, ex.StackTrace, ex.Source);
                    throw new System.Exception(sMessage);
                }
            }
        }

        private static void AutoDiscoverTimerCallback(object state)
        {
            // Runs on a thread-pool thread whenever the timer fires.
            AutoDiscoverServers();
        }

        private static void AutoDiscoverServer(int serverId)
        {
            using (logX.InfoCall())
            {
                try
                {
                    logX.InfoFormat("Starting AutoDiscoverServer for server id: {0}", serverId);
                    // Any exception is logged below and not rethrown, so remote callers see a
                    // normal return.
                    AutoDiscover.AutoDiscoverServer(serverId);
                    logX.InfoFormat("Completed AutoDiscoverServer for server id: {0}", serverId);
                }
                catch (System.Exception ex)
                {
                    string sMessage = string.Format("\n\nThe service failed to run Auto Discovery.\n\nError:\n{0}", ex.Message);
                    logX.ErrorFormat("SelneNia.Core.ServiceEngine.AutoDiscoverServer: {0}\n{1}\n{2}", sMessage, ex.StackTrace, ex.Source);
                }
            }
        }

        private static void AutoDiscoverServers()
        {
            using (logX.InfoCall())
            {
                try
                {
                    int i = 0;
                    logX.Info("Starting AutoDiscoverServers...");
                    // The list is re-read on each run, so servers added since the last run are
                    // included.
                    _servers = CentralDal.GetServers(CoreGlobals.RepositoryConnectionString);
                    foreach (Server s in _servers)
                    {
                        // The try block covers the whole loop, so an exception on one server skips
                        // every server after it in that run.
                        AutoDiscover.AutoDiscoverServer(s.Id);
                        i++;
                    }
                    logX.InfoFormat("Completed AutoDiscoverServers for {0} servers.", i);
                }
                catch (System.Exception ex)
                {
                    string sMessage = string.Format("\n\nThe service failed to run Auto Discovery.\n\nError:\n{0}", ex.Message);

                    logX.ErrorFormat("SelneNia.Core.ServiceEngine.AutoDiscoverServers: {0}\n{1}\n{2}", sMessage, ex.StackTrace, ex.Source);
                }
            }
        }

        internal void EmailChange()
        {
            using (logX.InfoCall())
            {
                try
                {
                    // Failures are logged only; the remote caller is not told.
                    SMTPConfig.ReLoad();
                }
                catch (System.Exception ex)
                {
                    string sMessage = string.Format("\n\nThe service failed to update email config.\n\nError:\n{0}", ex.Message);

                    logX.ErrorFormat("SelneNia.Core.ServiceEngine.EmailChange: {0}\n{1}\n{2}", sMessage, ex.StackTrace, ex.Source);
                }
            }
        }
    }
}
