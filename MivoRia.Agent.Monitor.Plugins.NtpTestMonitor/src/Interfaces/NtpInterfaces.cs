using System;
using System.Net;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;

/// <summary>
/// Settings of one NTP test, read from the test capabilities.
/// </summary>
internal interface INtpMonitorTestSessionPolicy
{
    DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; }
    Seconds MaxStepTime { get; }
    Milliseconds SendAndReceiveTimeout { get; }
}

/// <summary>
/// One SNTP query; failures come back as an error code on the result, not as exceptions.
/// </summary>
internal interface ISntpClient
{
    SntpResult GetNow(IPAddress address, ushort port, Milliseconds sendAndReceiveTimeout);
}

/// <summary>
/// Turns a test URL into one metric item.
/// </summary>
internal interface IUrlProcessor
{
    IMetricItem Process(Uri url, INtpMonitorTestSessionPolicy policy, ILoggerServices loggerServices, CancellationToken cancellationToken);
}
