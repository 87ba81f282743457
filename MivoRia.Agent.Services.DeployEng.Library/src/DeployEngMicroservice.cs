using System;
using System.Threading.Tasks;
using Autofac;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
#pragma warning disable IDE0130

namespace MivoRia.Agent.Services.DeployEng.Library.Internal;

/// <summary>
/// Provides the controller process services for working with the Microservice type.
/// </summary>
internal class DeployEngMicroservice : MicroserviceProcess.Microservice
{
    /// <summary>
    /// Set once in the constructor; RunServiceAsync waits on its WaitHandle.
    /// </summary>
    private MicroserviceProcess.ICancellationToken _CancellationToken { get; set; }
    private IDeployEngModel _DeployEngModel { get; set; }
        
    #region construction
        
    /// <summary>
    /// Constructs a DeployEngMicroservice object based on the cancellation and deployment model objects given.
    /// </summary>
    /// <param name="cancellationToken">Signaled when the process should be closed.</param>
    /// <param name="deployEngModel">Provides the controller process services for working with this microservice</param>
    public DeployEngMicroservice
    (
        MicroserviceProcess.ICancellationToken cancellationToken
        , IDeployEngModel deployEngModel
        , MivoRia.Agent.Foundation.Logging.Interfaces.IAgentLoggerFactory loggerFactory
    ) : base(loggerFactory)
    {
        _CancellationToken = cancellationToken;
        _DeployEngModel = deployEngModel;
    }

    #endregion
        
    #region IControllerService interface
        
    /// <summary>
    /// When implemented by a derived type, this section of code will run as part of a child process.
    /// </summary>
    protected override async Task RunServiceAsync(ILifetimeScope globalScope)
    {
        try
        {
            Console.WriteLine("DeployEngMicroservice starting");

            // Subscribing before the wait is required, because nothing after the wait runs until
            // shutdown is signalled.
            _DeployEngModel.SubscribeForLatestLocatorScript();
                
            // Blocks this thread until the token is signalled, so the subscription made above
            // stays in effect for the whole life of the service.
            _CancellationToken.Token.WaitHandle.WaitOne();
            Console.WriteLine("DeployEngMicroservice stopping");
            await Task.CompletedTask;
        }
        catch(TaskCanceledException)
        {
            // Only a TaskCanceledException is caught here; any other exception leaves this method.
            CancelledMessage();
        }
    }
        
    #endregion

    /// <summary>
    /// print cancel message
    /// </summary>
    private void CancelledMessage()
    {
        Console.WriteLine("DeployEngMicroservice has been cancelled and is either resetting or shutting down");
    }
}
