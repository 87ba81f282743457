/*
 * Builds web driver remotes and processes from the Autofac lifetime scope given at construction.
 * Both Create methods are explicit interface implementations, so callers reach them only through
 * INonBrowserWebDriverRemoteFactory or IProcessFactory.
 */
using Autofac;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver;
using MivoRia.Agent.Foundation.Object.Processes;
using System.Threading;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal class ObjectFactory :
        INonBrowserWebDriverRemoteFactory,
        IProcessFactory
    {
        protected ILifetimeScope GlobalScope { get; }

        public ObjectFactory(ILifetimeScope globalScope)
        {
            GlobalScope = globalScope;
        }

        INonBrowserWebDriverRemote INonBrowserWebDriverRemoteFactory.Create(
                                                            TestExecutionMode testExecutionMode,
                                                            CancellationToken cancellationToken,
                                                            IMessageChannel messageChannelToInterpreter)
        {
            // The registration is picked by the mode's enum name, such as "Single" or "Multi". The
            // token and channel go in as typed parameters, which Autofac matches to constructor
            // parameters of those types.
            return GlobalScope.ResolveKeyed<INonBrowserWebDriverRemote>(testExecutionMode.ToString(),
                new TypedParameter(typeof(CancellationToken), cancellationToken),
                new TypedParameter(typeof(IMessageChannel), messageChannelToInterpreter));
        }

        IProcess IProcessFactory.Create()
        {
            // Whether each call gets a new IProcess depends on how IProcess is registered in the
            // global scope.
            return GlobalScope.Resolve<IProcess>();
        }
    }
}
