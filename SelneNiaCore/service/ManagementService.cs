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
        private Thread _engine;

        public ManagementService()
        {
            ServiceName = SelneNia.Core.Remoting.DEFRAG_MANAGEMENT_SERVICE;
        }

        protected override void OnStart(string[] args)
        {
            _engine = new Thread(ServiceEngine.Instance.Start) { IsBackground = true, Name = "ServiceEngine" };
            _engine.Start();
        }

        protected override void OnStop()
        {
            // While the engine's start still waits for a licence it holds the engine's start/stop lock: stop the
            // scheduler then, and the engine's thread ends with the process.
            if (_engine.IsAlive)
                Chronos.ChronosEngine.Stop();
            else
                ServiceEngine.Instance.Stop();
        }

        public static void Main()
        {
            ServiceBase.Run(new ManagementService());
        }
    }
}
