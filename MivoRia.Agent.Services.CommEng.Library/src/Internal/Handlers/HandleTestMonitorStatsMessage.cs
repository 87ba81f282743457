/*
 * Checks a test-monitor stats message for null, then passes its fields to the model given at
 * construction in one call.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    using System;
    using MivoRia.Agent.Services.CommEng.Library.Interfaces;
    using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
    using MivoRia.Agent.Services.MicroserviceProcess;

    internal class HandleTestMonitorStatsMessage : HandleCommEngMessage, IMessageHandler<ITestMonitorStatsMessage>
    {
        public void Execute(ITestMonitorStatsMessage message)
        {
            // Throws ArgumentNullException before any property is read, so the model is never
            // called.
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // Unlike the other handlers, this call does not pass the message source.
            Model.DoTestMonitorStats(
                message.MonitorType,
                message.TestId,
                message.TestTime,
                message.HasFailure,
                message.HasPageFailure);
        }

        public HandleTestMonitorStatsMessage(ICommEngModel model)
            : base(model) { }
    }
}
