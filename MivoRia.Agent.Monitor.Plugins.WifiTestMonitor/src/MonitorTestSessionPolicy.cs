/*
 * Reads the external-process wait timeout from the session's desired capabilities;
 * RunExternalCommand uses it to bound its wait.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal class MonitorTestSessionPolicy
    {
        public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
        {
            var hasTimeout = desiredCapabilities.Capabilities;
            // Process Exit Wait Timeout
            if (hasTimeout.TryGetValue("test.common.process-exit-wait-timeout", out var waitTimeoutObj))
            {
                // Only a boxed Milliseconds is accepted; a value of any other type is ignored and
                // the 5000 ms default stays.
                if (waitTimeoutObj is Milliseconds)
                {
                    ProcessExitWaitTimeout = (Milliseconds)waitTimeoutObj;
                }
            }
        }

        /// <summary>
        /// The initializer sets the default before the constructor body runs, and that body may
        /// then overwrite it.
        /// </summary>
        public Milliseconds ProcessExitWaitTimeout { get; private set; } = DefaultProcessExitWaitTime;

        private static readonly Milliseconds DefaultProcessExitWaitTime = new Milliseconds(5000);
    }
}
