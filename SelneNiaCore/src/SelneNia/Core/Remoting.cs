/*
 * Finds and controls the management service on the server named in the repository configuration.
 * ServiceUri builds a tcp remoting address from that configuration, and GetRemoteServiceInterface
 * turns it into a proxy that is pinged before it is returned. The notification methods make their
 * remote call on a new thread, so callers don't wait, and failures are only logged. Status, Start
 * and Stop use ServiceController by service name on the configured machine. Each entry point
 * re-reads the configuration into CoreGlobals.Configuration first, so a changed server name takes
 * effect on the next call.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;

using SelneNiaCore;
using SelneNiaCore.Service;
using SelneNiaCore.DAL;

using BBS.TracerX;


namespace SelneNia.Core
{
    /// <summary>
    /// Defines and manages Remoting objects.
    /// </summary>
    public static class Remoting
    {
        private static Logger logX = Logger.GetLogger("SelneNia.Core.Remoting");

        /// <summary>
        /// Passed to ServiceController as the service name, so it has to match the service's
        /// installed name.
        /// </summary>
        public const string DEFRAG_MANAGEMENT_SERVICE = "SelneNia Management Service";

        /// <summary>
        /// Gets the Uri that is used for the remote service.
        /// </summary>
        public static string ServiceUri
        {
            // Each read queries the repository and overwrites CoreGlobals.Configuration as a side
            // effect.
            get
            {
                string retVal = null;
                try
                {
                    using (logX.DebugCall())
                    {
                        CoreGlobals.Configuration = GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
                        retVal = String.Format("tcp://{0}:{1}/{2}", CoreGlobals.Configuration.Server, CoreGlobals.ManagementServiceTcpPort, typeof(ServiceEngineRemoteControl).Name);
                        logX.Verbose(retVal);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, such as an unreachable repository, yields null instead of an
                    // exception.
                    logX.Error("Unable to read the configuration for the service Uri.", e);
                    logX.Info("Returning null.");
                    retVal = null;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Obtains a remote interface to the service object for control of the service.
        /// </summary>
        /// <returns></returns>
        public static ServiceEngineRemoteControl GetRemoteServiceInterface()
        {
            try
            {
                using (logX.DebugCall())
                {
                    // Activator.GetObject only builds a proxy and doesn't contact the service; a
                    // null ServiceUri throws here and lands in the catch.
                    ServiceEngineRemoteControl remoteObject = (ServiceEngineRemoteControl)Activator.GetObject(typeof(ServiceEngineRemoteControl), ServiceUri);
                    // The ping forces a round trip, so an unreachable service fails here and the
                    // caller gets null instead of a proxy that fails later.
                    remoteObject.Ping(); // Will raise remoting exeption if not connecting.
                    logX.Verbose("Returning remote object.");
                    return remoteObject;
                }
            }
            catch (Exception e)
            {
                logX.Error("Unable to obtain a remote interface to the Management Service.", e);
                return null;
            }
        }

        /// <summary>
        /// Returns the status of the management service.
        /// </summary>
        /// <returns></returns>
        public static System.ServiceProcess.ServiceControllerStatus Status()
        {
            // Unlike ServiceUri, this doesn't catch, so configuration or ServiceController errors
            // reach the caller.
            CoreGlobals.Configuration = GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(DEFRAG_MANAGEMENT_SERVICE, CoreGlobals.Configuration.Server))
            {
                return sc.Status;
            }
        }

        /// <summary>
        /// Starts the management service.
        /// </summary>
        public static void Start()
        {
            CoreGlobals.Configuration = GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(DEFRAG_MANAGEMENT_SERVICE, CoreGlobals.Configuration.Server))
            {
                // ServiceController.Start returns once the request is sent and doesn't wait for
                // the service to reach Running.
                sc.Start();
            }
        }

        /// <summary>
        /// Stops the management service.
        /// </summary>
        public static void Stop()
        {
            CoreGlobals.Configuration = GeneralDal.SelectConfiguration(CoreGlobals.RepositoryConnectionString);
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(DEFRAG_MANAGEMENT_SERVICE, CoreGlobals.Configuration.Server))
            {
                // Returns once the stop request is sent, without waiting for the Stopped state.
                sc.Stop();
            }
        }

        /// <summary>
        /// Makes a remote call to the management service, 
        /// asynchronously instructing the service to reload 
        /// the schedule for management tasks.
        /// </summary>
        public static void ReloadScheduleAsync()
        {
            // A new foreground thread, the default for Thread, so the process may stay alive until
            // the remote call finishes.
            System.Threading.Thread t = new System.Threading.Thread(ReloadScheduleAsyncWorker);
            t.Start();
        }

        private static void ReloadScheduleAsyncWorker()
        {
            // A null proxy means GetRemoteServiceInterface already logged the failure, so the
            // worker just ends.
            ServiceEngineRemoteControl remoteService = GetRemoteServiceInterface();
            if (remoteService != null)
            {
                try
                {
                    remoteService.ReloadSchedule();
                }
                catch (Exception e)
                {
                    logX.Error("Unable to reload the schedule.  The scheduler may not be available.", e);
                }
            }
        }


        /// <summary>
        /// Makes a remote call to the management service, 
        /// asynchronously instructing the service to load 
        /// a new Policy into the executing policy list.
        /// </summary>
        /// <param name="policyId"></param>
        public static void PolicyChanged(int policyId)
        {
            System.Threading.Thread t = new System.Threading.Thread(PolicyChangedAsyncWorker);
            // The id is boxed into the object parameter that Thread.Start passes on to the worker.
            t.Start(policyId);
        }

        private static void PolicyChangedAsyncWorker(object policyId)
        {
            ServiceEngineRemoteControl remoteService = GetRemoteServiceInterface();
            if (remoteService != null)
            {
                try
                {
                    // Unboxes the id passed to Thread.Start.
                    remoteService.PolicyChanged((int)policyId);
                }
                catch (Exception e)
                {
                    logX.Error("Unable to update the executing policy.  The scheduler may not be available.", e);
                }
            }
        }

        /// <summary>
        /// Makes a remote call to the management service, 
        /// asynchronously instructing the service to reload
        /// the information about where to email reports.
        /// </summary>
        public static void NotifyServiceEmailChangeAsync()
        {
            // Fire-and-forget; failures are only logged by the worker.
            System.Threading.Thread t = new System.Threading.Thread(NotifyServiceEmailChangeAsyncWorker);
            t.Start();
        }

        private static void NotifyServiceEmailChangeAsyncWorker()
        {
            ServiceEngineRemoteControl remoteService = GetRemoteServiceInterface();
            if (remoteService != null)
            {
                try
                {
                    remoteService.EmailChange();
                }
                catch (Exception e)
                {
                    logX.Error("Unable to update the email config for the service.  The service may not be available.", e);
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread and, unlike the notifications above, reports failure by
        /// throwing.
        /// </summary>
        public static void AutoDiscoverServer(int serverId)
        {
            ServiceEngineRemoteControl remoteService = GetRemoteServiceInterface();

            if (remoteService != null)
            {
                try
                {
                    remoteService.AutoDiscoverServer(serverId);
                }
                catch (Exception e)
                {
                    string msg = String.Format("AutoDiscover failed for server id: {0}", serverId);
                    logX.Error(msg, e);
                    // The caller gets a plain Exception whose message names the server id; the
                    // original exception is only in the log.
                    throw new Exception(msg);
                    
                }
            }
            else
            {
                // Also thrown when the service can't be reached, so callers see a failure whether
                // or not the remote call was made.
                string msg = String.Format("Unable to run AutoDiscover because the service is unavailable.");
                logX.Error(msg);
                throw new Exception(msg);
            }
        }
    }

}
