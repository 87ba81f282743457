/*
 * Declares a disposable HTTP state machine whose Run method returns nothing, so its outcome shows
 * only in the StepResults passed in.
 */
using System;
using System.Threading;

using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface IHttpStateMachine : IDisposable
    {
        void Run(
            Uri url,
            ISnoMonitorTestSessionPolicy policy,
            CancellationToken cancellationToken,
            StepResults stepResults);
    }
}
