/*
 * Wraps a dispatcher so messages addressed to MicroserviceAddress.Self go straight to a local
 * receiver on a thread-pool task, while all other messages pass to the inner dispatcher.
 */
using System.Threading.Tasks;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Messaging
{
     /// <inheritdoc />
    internal class SelfMessagingGatewayDecorator : IMessageDispatcher
    {
        protected virtual ICancellationToken CancellationToken { get; }
        protected virtual IMessageDispatcher InnerGateway { get; }
        protected virtual IMessageReceiver TempMessageReceiver { get; }

        /// <inheritdoc />
        public virtual void DeliverMessage(IMessage message)
        {
            // Self delivery is asynchronous: DeliverMessage returns before the receiver runs, so
            // self messages sent in a row may be received in any order, and a task whose token is
            // already cancelled is not started.
            if (message.Destination == MicroserviceAddress.Self)
                Task.Run(() => TempDirectDispatchSelfMessageTaskProc(message), CancellationToken.Token);
            else
                InnerGateway.DeliverMessage(message);
        }

        /// <inheritdoc />
        public SelfMessagingGatewayDecorator(IMessageDispatcher innerGateway, ICancellationToken cancellationToken, 
            IMessageReceiver messageReceiver)
        {
            CancellationToken = cancellationToken;
            InnerGateway = innerGateway;
            TempMessageReceiver = messageReceiver;
        }

        protected virtual void TempDirectDispatchSelfMessageTaskProc(IMessage message)
        {
            // Checked again inside the task because cancellation can happen between queuing and
            // running.
            if (!CancellationToken.Token.IsCancellationRequested)
                TempMessageReceiver.ReceiveMessage(message);
        }
    }
}
