/*
 * Contract for a disposable client that connects to a host address and port, sends data and reads
 * a reply, each call taking a cancellation token. Connect and send also take the session policy.
 */
using System;
using System.Net;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces
{
    internal interface IPortClient : IDisposable
    {
        ClientConnectResult Connect(string hostName, IPAddress address, InternetPort port,
            PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken);

        ClientSendResult SendData(byte[] data, PortMonitorTestSessionPolicy sessionPolicy,
            CancellationToken cancellationToken);

        ClientReceiveResult ReceiveData(byte[] buffer, CancellationToken cancellationToken);
    }
}
