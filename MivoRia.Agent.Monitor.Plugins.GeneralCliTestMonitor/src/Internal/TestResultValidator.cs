/*
 * Checks deserialized test results for a minimal shape and throws TestResultValidationException on
 * the first failure. The results must be non-null, and MonitorResults must be non-null and
 * non-empty. The first monitor result's StepResults must also be non-null and non-empty; entries
 * after the first are not checked. GmTestProcessor wraps these exceptions as fatal monitor
 * exceptions.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    using System;
    using System.Linq;
    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;

    internal class TestResultValidator : ITestResultValidator
    {
        private readonly ILog _logger;

        public TestResultValidator(ILoggerServices loggerServices)
        {
            this._logger = loggerServices?.GetLogger(this.GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public void Validate(ITestResults result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // The null check comes first so that Any() is never called on a null list.
            if (result.MonitorResults != null)
            {
                if (!result.MonitorResults.Any())
                {
                    throw new TestResultValidationException("The list 'MonitorResults' must not be empty.");
                }
            }
            else
            {
                throw new TestResultValidationException("The property 'MonitorResults' must never be null.");
            }

            // First() cannot fail here, because the checks above guarantee at least one monitor
            // result.
            if (result.MonitorResults.First().StepResults != null)
            {
                if (result.MonitorResults.First().StepResults.Any() == false)
                {
                    throw new TestResultValidationException("The list 'MonitorResults.StepResults' must not be empty.");
                }
            }
            else
            {
                throw new TestResultValidationException("The property 'MonitorResults.StepResults' must never be null.");
            }
        }
    }
}
