/*
 * Declares a void validation check over a general ITestResults object.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ITestResultValidator
    {
        void Validate(ITestResults result);
    }
}
