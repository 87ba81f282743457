/*
 * Checks a monitor policy before it is serialized and sent. A null policy throws
 * ArgumentNullException. A null or empty Capabilities, or a null Settings, throws
 * TestPolicyValidationException, which GmTestProcessor wraps as a fatal monitor exception. An
 * empty Settings collection is accepted.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    using System;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;

    internal class TestPolicyValidator : ITestPolicyValidator
    {
        private readonly ILog _logger;

        public TestPolicyValidator(ILoggerServices loggerServices)
        {
            this._logger = loggerServices?.GetLogger(this.GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public void Validate(IGmTestMonitorPolicy monitorPolicy)
        {
            if (monitorPolicy == null)
            {
                throw new ArgumentNullException(nameof(monitorPolicy));
            }

            // Capabilities is checked before Settings, so a policy that fails both checks is
            // reported only for Capabilities.
            if (monitorPolicy.Capabilities == null || monitorPolicy.Capabilities.Count == 0)
            {
                throw new TestPolicyValidationException($"Monitor Capabilities ({nameof(monitorPolicy.Capabilities)}) " +
                    $"must not be empty or null, {monitorPolicy.Capabilities}.");
            }

            if (monitorPolicy.Settings == null)
            {
                throw new TestPolicyValidationException($"Monitor Settings ({nameof(monitorPolicy.Settings)}) can be empty but must not be null.");
            }
        }
    }
}
