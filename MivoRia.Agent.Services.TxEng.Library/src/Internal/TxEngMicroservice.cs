/*
 * Runs the TxEng service body. It resolves the ITxEngModel from the global scope and keeps it in a
 * field, then blocks the calling thread on the cancellation token's wait handle until cancellation
 * is signalled. The method does no asynchronous work of its own; the final await only completes
 * the returned task.
 */
using Autofac;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal class TxEngMicroservice : Microservice
    {
        private ICancellationToken _CancellationToken { get; set; }
        private ITxEngModel _TxEngModel { get; set; }

        public TxEngMicroservice(
            ICancellationToken cancellationToken,
            IAgentLoggerFactory loggerFactory) : base(loggerFactory)
        {
            _CancellationToken = cancellationToken;
        }

        protected override async Task RunServiceAsync(ILifetimeScope globalScope)
        {
            try
            {
                _TxEngModel = globalScope.Resolve<ITxEngModel>();
                _CancellationToken.Token.WaitHandle.WaitOne();
            }
            catch (TaskCanceledException)
            {
                CancelledMessage();
            }

            await Task.CompletedTask;
        }

        private void CancelledMessage()
        {
            System.Console.WriteLine(@"TxEngMicroservice has been cancelled and is either resetting or shutting down");
        }
    }
}
