/*
 * Runs configured scripts as a test monitor. The host reaches it through the single scheme id
 * listed here. The host must call Initialize before CreateTestSession. Initialize builds the
 * shared context from the host context. Unless a factory came through the constructor, it also
 * wires the default chain: executor-session factory, then test-session factory, then processor.
 * The processor in turn holds the script validator, JSON parser, file-info and process-runner
 * helpers. Each CreateTestSession call then passes that one context and the caller's token to the
 * factory.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor
{
    public class CustomMonitorPlugin : ITestMonitor
    {
        public const string MonitorName = "MivoRia Custom Test Monitor";
        /// <summary>
        /// The only scheme id the host can route to this monitor.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = { "cp-shell" };
        /// <summary>
        /// Shared by every session this plugin creates; it stays null until Initialize runs.
        /// </summary>
        private CustomMonitorContext _context;

        // Constructor Injection
        private ICommandExecutorSessionFactory<CustomMonitorContext> _commandExecutorSessionFactory;


        string ITestMonitor.Name => MonitorName;
        string[] ITestMonitor.SchemeIds => MonitorSchemeIds;


        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            // Depends on Initialize having set _context and, when no factory was injected, having
            // built the factory.
            return _commandExecutorSessionFactory.Create(_context, cancellationToken);
        }


        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            _context = new CustomMonitorContext(hostContext, hostContext.Logger, hostContext.TimingProvider);

            CreateDependencyTree(hostContext);
        }

        /// <summary>
        /// Leaves the factory null, so CreateDependencyTree builds the default chain during
        /// Initialize.
        /// </summary>
        public CustomMonitorPlugin()
        {
        }


        /// <summary>
        /// An injected factory is kept as is, and Initialize then builds only the context.
        /// </summary>
        public CustomMonitorPlugin(ICommandExecutorSessionFactory<CustomMonitorContext> commandExecutorSessionFactory)
        {
            _commandExecutorSessionFactory = commandExecutorSessionFactory;
        }


        private void CreateDependencyTree(ITestMonitorHostContext hostContext)
        {
            // Only fills a missing factory, so an injected one is never replaced.
            if (null == _commandExecutorSessionFactory)
            {
                _commandExecutorSessionFactory = new CustomCommandExecutorSessionFactory(
                    new CustomMonitorTestSessionFactory(
                        new Internal.CustomProcessor(
                            hostContext.TimingProvider,
                            new Internal.ScriptValidator(),
                            new Internal.JsonParser(hostContext.Logger),
                            new Internal.ScriptFileInfo(new System.IO.Abstractions.FileSystem(), new CustomFilePermissionsFactory(), hostContext),
                            new ProcessRunnerFactory(hostContext.Logger),
                            hostContext.Logger
                        )
                    )
                );
            }
        }
    }
}
