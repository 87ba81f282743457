/*
 * Entry point the host sees: it reports the monitor name and its single scheme id, builds the
 * shared context in Initialize, and gives that context to every test session it creates.
 * Initialize must run before CreateTestSession, otherwise sessions receive a null context.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    public class MonitorPlugin : ITestMonitor
    {
        string ITestMonitor.Name => Constants.MonitorName;

        string[] ITestMonitor.SchemeIds => MonitorSchemeIds;

        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            return new CommandExecutorSession(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            _context = new MonitorContext(hostContext);
        }

        private static readonly string[] MonitorSchemeIds = new string[] { Constants.MonitorSchemeId };
        private MonitorContext _context;
    }
}
