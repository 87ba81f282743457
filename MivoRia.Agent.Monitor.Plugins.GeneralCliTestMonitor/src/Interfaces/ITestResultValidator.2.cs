/*
 * Declares a void Validate over ITestResults, the base results type.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ITestResultValidator
    {
        void Validate(ITestResults result);
    }
}
