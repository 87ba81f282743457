/*
 * Passes each received message on through the MessageReceived event, with this receiver as the
 * sender; when nothing is subscribed, the call does nothing.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class ResponseMessageReceiver : IMessageReceiver, INotifyMessageReceipt
    {
        public event EventHandler<IMessage> MessageReceived;

        public void ReceiveMessage(IMessage message)
        {
            MessageReceived?.Invoke(this, message);
        }
    }
}
