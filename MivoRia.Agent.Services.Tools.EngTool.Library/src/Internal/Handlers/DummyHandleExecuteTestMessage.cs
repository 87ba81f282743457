/*
 * Handles execute-test messages, but its Execute always throws NotImplementedException, so any
 * message routed here fails.
 */
using System;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Handlers
{
    internal class DummyHandleExecuteTestMessage : IMessageHandler<IExecuteTestMessage>
    {
        public void Execute(IExecuteTestMessage message)
        {
            throw new NotImplementedException();
        }        
    }
}
