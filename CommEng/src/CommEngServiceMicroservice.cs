using Autofac;
using MivoRia.Agent.Foundation.IPC;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.CommEng.Internal.Temporary;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Internal;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Internal;

/// <summary>
/// The CommEng service as this program runs it: the library's service plus the control socket
/// for AgentCtl (/run/mivoria/commeng-ctl.sock) and the HTTPS forwarder's web host. Either of
/// them failing is logged and leaves the service running.
/// </summary>
internal class CommEngServiceMicroservice : CommEngMicroservice
{
    public CommEngServiceMicroservice(ICancellationToken cancellationToken, ICommEngPolicy commEngPolicy, IAgentLoggerFactory loggerFactory)
        : base(cancellationToken, commEngPolicy, loggerFactory)
    {
    }

    protected override Task StartHostsAsync(ILifetimeScope globalScope)
    {
        RunInBackground("control socket", globalScope.Resolve<ILocalDomainSocketServer>().StartAsync(CancellationToken.Token));
        RunInBackground("HTTPS forwarder", Task.Run(() => globalScope.Resolve<IServiceWebHost>().StartAsync()));
        return Task.CompletedTask;
    }

    private void RunInBackground(string what, Task task)
    {
        task.ContinueWith(t => Logger.Error("The CommEng {What} stopped.", t.Exception?.GetBaseException(), what),
            TaskContinuationOptions.OnlyOnFaulted);
    }
}
