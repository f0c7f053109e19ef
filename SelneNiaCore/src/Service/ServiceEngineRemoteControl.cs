namespace SelneNiaCore.Service
{
    /// <summary>
    /// The ServiceEngineRemoteControl Class is used to remote a few methods between the service and the client
    /// The MarshalByRefObject Class is what allows the object to be wrapped and remoted across AppDomain boundries
    /// </summary>
    public class ServiceEngineRemoteControl : System.MarshalByRefObject
    {
        public void ReloadSchedule()
        {
            ServiceEngine.Instance.ReloadSchedule();
        }

        public void AutoDiscoverServer(int serverId)
        {
            ServiceEngine.Instance.SynchronizeServer(serverId);
        }

        public void PolicyChanged(int policyId)
        {
            ServiceEngine.Instance.PolicyChanged(policyId);
        }

        public System.DateTime Ping()
        {
            try
            {
                return ServiceEngine.Instance.Ping();
            }
            catch (System.Exception ex)
            {
                logX.Error("SelneNia.Core.ServiceEngineRemoteControl.Ping", ex);
                throw;
            }
        }

        public void EmailChange()
        {
            ServiceEngine.Instance.EmailChange();
        }

        #region fields
        private static BBS.TracerX.Logger logX = BBS.TracerX.Logger.GetLogger("SelneNia.Core.ServiceEngineRemoteControl");
        #endregion
    }
}
