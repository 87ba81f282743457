// Replaces System.ServiceProcess.ServiceBase (package System.ServiceProcess.ServiceController) off Windows:
// the members CommonServiceBase (092) calls; Run runs the services as a daemon until SIGTERM/SIGINT.
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();

        public bool AutoLog { get; set; }
        public bool CanPauseAndContinue { get; set; }
        public bool CanShutdown { get; set; }
        public string ServiceName { get; set; } = "";

        protected virtual void OnStart(string[] args) { }
        protected virtual void OnStop() { }
        protected virtual void OnPause() { }
        protected virtual void OnContinue() { }
        protected virtual void OnShutdown() { }

        public void Stop()
        {
            if (_stopped.IsSet) return;
            _stopped.Set();
            OnStop();
        }

        public static void Run(ServiceBase[] services)
        {
            using var done = new ManualResetEventSlim();
            Action<PosixSignalContext> handler = context => { context.Cancel = true; done.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, handler);
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, handler);
            // OnStart gets the process arguments without the program path, not start parameters
            // from the Windows service manager.
            foreach (var service in services) service.OnStart(Environment.GetCommandLineArgs()[1..]);
            done.Wait();
            foreach (var service in services) service.Stop();
        }
    }
}
