/*
 * Event raised with the IMessage when a message is received.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface INotifyMessageReceipt
    {
        event EventHandler<IMessage> MessageReceived;
    }
}
