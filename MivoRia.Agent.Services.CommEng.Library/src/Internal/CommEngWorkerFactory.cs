using Autofac;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

/// <summary>
/// Creates the CommEng workers through the container, each with its own dependencies.
/// </summary>
internal class CommEngWorkerFactory : IRequestContentWorkerFactory, ITestsSubscriptionWorkerFactory, IDynamicConfigWorkerFactory
{
    public CommEngWorkerFactory(ILifetimeScope scope)
    {
        Scope = scope;
    }

    private ILifetimeScope Scope { get; }

    /// <summary>
    /// The explicit implementations keep the three factory methods apart. What each call returns
    /// depends on how the scope registers the worker.
    /// </summary>
    IRequestContentWorker IRequestContentWorkerFactory.CreateWorker() => Scope.Resolve<IRequestContentWorker>();

    ITestsSubscriptionWorker2 ITestsSubscriptionWorkerFactory.CreateWorker() => Scope.Resolve<ITestsSubscriptionWorker2>();

    IDynamicConfigWorker IDynamicConfigWorkerFactory.Create() => Scope.Resolve<IDynamicConfigWorker>();
}
