/*
 * Creates each ITxTestContext through the scope manager in a lifetime scope named
 * "TxTestContextScope", keyed by execution mode, and hands contexts back to that same manager on
 * Cleanup. TxEngModel pairs one Cleanup with each Create.
 */
using Autofac;
using MivoRia.Agent.Services.TxEng.Library.Interfaces;
using MivoRia.Agent.Services.TxEng.Library.Internal.Models;
using MivoRia.Agent.Foundation.Container;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal class ScopedTxTestContextFactory :
        IScopedTxTestContextFactory,
        ITxTestContextFactory
    {
        private const string TxTestContextScopeName = "TxTestContextScope";

        protected ILifetimeScopeManager LifetimeScopeManager { get; }

        public ScopedTxTestContextFactory(ILifetimeScopeManager lifetimeScopeManager)
        {
            LifetimeScopeManager = lifetimeScopeManager;
        }

        public ITxTestContext Create(TestExecutionMode testExecutionMode)
        {
            // For example, mode Single resolves the registration keyed "Single".
            return LifetimeScopeManager.CreateKeyed<ITxTestContext>(testExecutionMode.ToString(), TxTestContextScopeName);
        }

        public void Cleanup(ITxTestContext context)
        {
            LifetimeScopeManager.Cleanup(context);
        }
    }
}
