/*
 * Checks that a monitor policy has what the monitor needs: it must exist, hold at least one
 * capability, and carry a Settings collection, which may be empty.
 */
using System;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class TestPolicyValidator : ITestPolicyValidator
    {
        private readonly ILog _logger;
        public TestPolicyValidator(ILoggerServices loggerServices)
        {
            _logger = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public void Validate(IGmTestMonitorPolicy monitorPolicy)
        {

            if (monitorPolicy == null)
            {
                throw new ArgumentNullException(nameof(monitorPolicy));
            }

            // Null and empty capabilities both fail here; when the collection is null, the
            // interpolated value in the message is empty.
            if (monitorPolicy.Capabilities == null || monitorPolicy.Capabilities.Count == 0)
            {
                throw new TestPolicyValidationException($"Monitor Capabilities ({nameof(monitorPolicy.Capabilities)}) " +
                        $"must not be empty or null, {monitorPolicy.Capabilities}.");
            }

            // This runs after the capabilities check, so a policy that fails both reports only the
            // capabilities error.
            if (monitorPolicy.Settings == null)
            {
                throw new TestPolicyValidationException($"Monitor Settings ({nameof(monitorPolicy.Settings)}) can be empty but must not be null.");
            }
        }
    }
}
