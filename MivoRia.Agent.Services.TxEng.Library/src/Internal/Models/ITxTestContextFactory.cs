/*
 * Creates a test context for the given test execution mode.
 */
using MivoRia.Agent.Services.TxEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Models
{
    internal interface ITxTestContextFactory
    {
        ITxTestContext Create(TestExecutionMode testExecutionMode);
    }
}
