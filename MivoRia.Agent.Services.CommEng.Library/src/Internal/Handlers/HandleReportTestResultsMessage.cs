/*
 * Turns a report-test-results message into a call to the model's DoReportTestResults, passing
 * source, context, monitor set, test id, results and message id in that order; a null message
 * throws ArgumentNullException before the model is called.
 */
using System;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MicroserviceProcess = MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    internal class HandleReportTestResultsMessage : HandleCommEngMessage, MicroserviceProcess.IMessageHandler<IReportTestResultsMessage>
    {
        public HandleReportTestResultsMessage(ICommEngModel model) : base(model)
        {
        }

        public void Execute(IReportTestResultsMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            Model.DoReportTestResults(message.Source, message.Context, message.MonitorSet, message.TestId, message.Results, message.MessageId);
        }
    }
}
