/*
 * Decides whether a test should run as a single URL test.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal interface ITestExecutionModeSelector
    {
        bool IsSingleUrlTxTest(IBaseTest test);
    }
}
