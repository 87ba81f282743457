/*
 * Runs the FTP test for one URL under a session policy and returns the collected metrics.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces
{
    internal interface IFtpUrlProcessor
    {
        FtpMetrics Process(Uri url, FtpMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken);
    }
}
