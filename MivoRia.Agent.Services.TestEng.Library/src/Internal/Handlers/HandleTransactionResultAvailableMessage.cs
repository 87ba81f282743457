/*
 * Passes a transaction-result message's status and test envelope to the test engine model.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Handlers
{
    internal class HandleTransactionResultAvailableMessage : 
        HandleTestEngMessage,
        IMessageHandler<ITransactionResultAvailableMessage>
    {
        /// <summary>
        /// Both values are read from the message and passed on unchanged; nothing in this handler
        /// inspects or validates them.
        /// </summary>
        public void Execute(ITransactionResultAvailableMessage message) => Model.DoTransactionResultsAvailable(message.Status, message.TestEnvelope);

        public HandleTransactionResultAvailableMessage(ITestEngModel testEngModel) : base(testEngModel)
        {
        }
    }
}
