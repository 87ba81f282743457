/*
 * Forwards a tests-available message to the test engine model, handing over its source, raw test
 * data, context and monitor set unchanged.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Handlers
{
    internal class HandleTestAvailableMessage :
        HandleTestEngMessage,
        IMessageHandler<ITestsAvailableMessage>
    {
        public HandleTestAvailableMessage(ITestEngModel testEngModel) : base(testEngModel)
        {
        }

        public void Execute(ITestsAvailableMessage message)
        {
            // A null message is rejected here, before any model call is made.
            if (message == null) throw new ArgumentNullException(paramName: nameof(message));
            Model.DoTestsAvailable(message.Source, message.RawTestsData, message.Context, message.MonitorSet);
        }
    }
}
