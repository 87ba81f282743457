/*
 * Checks the shape of deserialized test results and throws TestResultValidationException at the
 * first problem. MonitorResults must be non-null and non-empty, and the first monitor result must
 * have a StepResults list that is non-null and non-empty.
 */
using System;
using System.Linq;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class TestResultValidator : ITestResultValidator
    {
        private readonly ILog _logger;
        public TestResultValidator(ILoggerServices loggerServices)
        {
            _logger = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }
        /// <summary>
        /// A null result throws ArgumentNullException rather than the validation exception, so
        /// GmTestProcessor's catch blocks let it through unwrapped.
        /// </summary>
        public void Validate(Monitor.Domain.Entities.ITestResults result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if(result.MonitorResults != null)
            {
                if(!result.MonitorResults.Any())
                {
                    throw new TestResultValidationException($"The list 'MonitorResults' must not be empty.");
                }
            }
            else
            {
                throw new TestResultValidationException($"The property 'MonitorResults' must never be null.");
            }
            // Only the first monitor result is checked, so later entries pass even with null or
            // empty StepResults. First cannot throw here because MonitorResults was shown to be
            // non-empty above.
            if (result.MonitorResults.First().StepResults != null)
            {
                if (!result.MonitorResults.First().StepResults.Any())
                {
                    throw new TestResultValidationException($"The list 'MonitorResults.StepResults' must not be empty.");
                }
            }
            else
            {
                throw new TestResultValidationException($"The property 'MonitorResults.StepResults' must never be null.");
            }

        }
    }
}
