/*
 * Declares a check of whether a base test is a single-URL TX test.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
	internal interface ITestExecutionModeSelector
	{
		bool IsSingleUrlTxTest(IBaseTest test);
	}
}
