/*
 * Handles an execute-test message by passing its source and test envelope straight to the test
 * engine model, which the base class holds and checks for null.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Handlers
{
    internal class HandleExecuteTestMessage : 
        HandleTestEngMessage,
        IMessageHandler<IExecuteTestMessage>
    {
        public void Execute(IExecuteTestMessage message) => Model.DoExecuteTest(message.Source, message.TestEnvelope);

        public HandleExecuteTestMessage(ITestEngModel testEngModel) : base(testEngModel)
        {
        }
    }
}
