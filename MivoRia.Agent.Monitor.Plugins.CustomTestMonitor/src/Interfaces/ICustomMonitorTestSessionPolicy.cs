/*
 * Session policy contract implemented by CustomMonitorTestSessionPolicy, exposing its limits,
 * script name pattern, JSON input and test id as settable values.
 */
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface ICustomMonitorTestSessionPolicy : ISessionPolicy
    {
        int CommandMaxLength { get; set; }

        Seconds MaxStepTime { get; set; }

        int MaxLogDumpLength { get; set; }

        int MaxStdErrorCaptureResultLength { get; set; }

        int MaxStdOutputCaptureResultLength { get; set; }

        int MinStdErrorCaptureFromTailLength { get; set; }

        int MinStdOutputCaptureFromTailLength { get; set; }

        Regex RegexScriptFileName { get; set; }
        string JsonInput { get; set; }
        /// <summary>
        /// Read-only here, since the implementing policy sets it once in Create from the platform
        /// support object.
        /// </summary>
        string SandboxDirectoryFallbackPath { get; }
        TestId TestId { get; set; }
    }
}
