/*
 * Creates a new FTP monitor test session for each context, and all the sessions it creates share
 * one URL processor.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Factories
{
    internal class FtpMonitorTestSessionFactory : IMonitorTestSessionFactory<FtpMonitorContext>
    {
        private readonly IFtpUrlProcessor _urlProcessor;
        public FtpMonitorTestSessionFactory(IFtpUrlProcessor urlProcessor)
        {
            _urlProcessor = urlProcessor;
        }

        /// <summary>
        /// Returns the session through the IWebDriverSession interface, and passes the given token
        /// to the session unchanged.
        /// </summary>
        public IWebDriverSession Create(FtpMonitorContext context, CancellationToken cancellationToken)
        {
            return new FtpMonitorTestSession(context, _urlProcessor, cancellationToken);
        }
    }
}
