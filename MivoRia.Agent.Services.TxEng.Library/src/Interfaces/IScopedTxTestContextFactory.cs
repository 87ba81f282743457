/*
 * Extends the test context factory with a Cleanup step that takes a context created earlier.
 */
using MivoRia.Agent.Services.TxEng.Library.Internal.Models;

namespace MivoRia.Agent.Services.TxEng.Library.Interfaces
{
    internal interface IScopedTxTestContextFactory : ITxTestContextFactory
    {
        void Cleanup(ITxTestContext context);
    }
}
