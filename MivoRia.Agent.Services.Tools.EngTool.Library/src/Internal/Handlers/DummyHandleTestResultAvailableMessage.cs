/*
 * Handles test-result-available messages, but its Execute always throws NotImplementedException,
 * so any message routed here fails.
 */
using System;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Handlers
{
    internal class DummyHandleTestResultAvailableMessage : IMessageHandler<ITestResultAvailableMessage>
    {
        public void Execute(ITestResultAvailableMessage message)
        {
            throw new NotImplementedException();
        }        
    }
}
