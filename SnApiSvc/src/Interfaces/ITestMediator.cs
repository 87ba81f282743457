/*
 * Holds tests under a bearer token. Results arrive through AddResults per test id and instance
 * number, and it is the only member that takes no token. Results can be read, taken with removal,
 * checked for errors, aborted or checked for running instances.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface ITestMediator
    {
        void AddTest(string bearerToken, ITest test);
        void AddResults(ITestId testId, int testInstance, string results);
        IList<string> GetResultAndRemove(string bearerToken, ITestId testId);
        IList<ErrorEntry> GetErrors(string bearerToken, ITestId testId);
        void AbortAsynchronousTest(string bearerToken, ITestId testId);
        IEnumerable<ITestStatus> GetResults(string bearerToken);
        bool AreTestInstancesRunning(string bearerToken, ITestId testId);
    }
}
