using System.ServiceProcess;
using System.Threading;

namespace SelneNiaCore.Service
{
    /// <summary>
    /// The Windows service that hosts the ServiceEngine. The engine's start waits for a licence and runs the
    /// scheduler, so it runs on a thread of its own and the service's start returns at once.
    /// </summary>
    public class ManagementService : ServiceBase
    {
        public ManagementService()
        {
            ServiceName = SelneNia.Core.Remoting.DEFRAG_MANAGEMENT_SERVICE;
        }

        protected override void OnStart(string[] args)
        {
            new Thread(ServiceEngine.Instance.Start) { IsBackground = true, Name = "ServiceEngine" }.Start();
        }

        protected override void OnStop()
        {
            ServiceEngine.Instance.Stop();
        }

        public static void Main()
        {
            ServiceBase.Run(new ManagementService());
        }
    }
}
