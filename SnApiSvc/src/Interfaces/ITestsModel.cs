/*
 * Test operations scoped by bearer token return IResults. PostTestResult is keyed only by test
 * execution id and instance, and it returns an int instead.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	public interface ITestsModel
	{
        IResults GetTests(string bearerToken);
        IResults GetTest(string bearerToken, ITestId testExecutionId);
        IResults DeleteTest(string bearerToken, ITestId testExecutionId);
        IResults TestAsync(string bearerToken, IDictionary<string,string> parameters);

        int PostTestResult(ITestId testExecutionId, int testInstance, string result);

	}
}
