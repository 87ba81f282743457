using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// The settings of one test, keyed like "common.test.max-step-time".
    /// </summary>
    public interface ITestMonitorCapabilities
    {
        IReadOnlyDictionary<string, object> Capabilities { get; }
    }

    /// <summary>
    /// Proxy settings of a test: fixed proxies or a PAC file, with credentials and bypass list.
    /// </summary>
    public interface IProxySettings
    {
        IReadOnlyList<string> BypassList { get; }

        bool IsBypassLocal { get; }

        TestUserName Username { get; }

        TestPassword Password { get; }

        string Domain { get; }

        Uri FixedProxyHttp { get; }

        Uri FixedProxyHttps { get; }

        Uri FixedProxyFtp { get; }

        Uri PacUrl { get; }
    }
}
