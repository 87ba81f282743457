using Autofac;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

/// <summary>
/// The CommEng service: starts the dynamic config worker, the Core server health checks and the
/// policy updates dispatcher (the background workers a stand-alone gateway does without), then
/// serves the other services' messages through the model until it is stopped.
/// </summary>
internal class CommEngMicroservice : Microservice
{
    protected ICancellationToken CancellationToken { get; }
    protected ICommEngPolicy CommEngPolicy { get; }

    public CommEngMicroservice(ICancellationToken cancellationToken, ICommEngPolicy commEngPolicy, IAgentLoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        CancellationToken = cancellationToken;
        CommEngPolicy = commEngPolicy;
    }

    protected override async Task RunServiceAsync(ILifetimeScope globalScope)
    {
        try
        {
            // Resolved first, so a wiring error stops the service before any worker runs.
            globalScope.Resolve<ICommEngModel>();

            if (!CommEngPolicy.StandaloneGatewayModeEnabled)
            {
                globalScope.Resolve<IDynamicPolicyUpdatesDispatcher>().Start();
                globalScope.Resolve<IDynamicConfigWorkerFactory>().Create().Start();
            }
            globalScope.Resolve<ICoreServerHealthCheckWorker>().Start();

            await StartHostsAsync(globalScope);
        }
        catch (Exception exception)
        {
            Logger.Error("CommEng failed to start.", exception);
            throw;
        }

        Logger.Info("CommEng running");
        CancellationToken.Token.WaitHandle.WaitOne();
        Logger.Info("CommEng stopping");
    }

    /// <summary>
    /// Starts what the hosting program adds (control socket, web host); nothing here.
    /// </summary>
    protected virtual Task StartHostsAsync(ILifetimeScope globalScope) => Task.CompletedTask;
}
