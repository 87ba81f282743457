/*
 * Passes an acknowledge-test-run message to the model given at construction; the handler keeps no
 * state and turns the message's fields into one model call.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    using MivoRia.Agent.Services.CommEng.Library.Interfaces;
    using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
    using MivoRia.Agent.Services.MicroserviceProcess;

    internal class HandleAcknowledgeTestRunMessage : HandleCommEngMessage, IMessageHandler<IAcknowledgeTestRunMessage>
    {
        public HandleAcknowledgeTestRunMessage(ICommEngModel model)
            : base(model)
        {
        }

        public void Execute(IAcknowledgeTestRunMessage message)
        {
            // Six message properties are passed in this order, and a null message throws here
            // before the model runs.
            Model.DoAcknowledgeTestRun(
                message.Source,
                message.MessageId,
                message.TestId,
                message.MonitorSet,
                message.UtcReportTime,
                message.GlobalVariables);
        }
    }
}
