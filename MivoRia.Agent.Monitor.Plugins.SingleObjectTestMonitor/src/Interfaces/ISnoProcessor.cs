/*
 * Processes one URL for a test step and returns nothing, so results appear only in StepResults; it
 * takes a cancellation token.
 */
using System;
using System.Threading;

using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface ISnoProcessor
    {
        void Process(
            Uri url,
            StepResults stepResults,
            ISnoMonitorTestSessionPolicy sessionPolicy,
            CancellationToken cancellationToken);
    }
}
