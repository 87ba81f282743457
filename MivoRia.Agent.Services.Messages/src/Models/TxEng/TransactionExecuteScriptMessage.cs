/*
 * Asks for the script of a test envelope to run. The type ID is owned by the directory's TxEng
 * address, and the message goes to the given destination.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TransactionExecuteScriptMessage : Message, ITransactionExecuteScriptMessage
{
    public ITestEnvelope TestEnvelope { get; set; } = null!;

    public TransactionExecuteScriptMessage() { }

    public TransactionExecuteScriptMessage(IMicroserviceDirectory microserviceDirectory, MicroserviceAddress destination, ITestEnvelope testEnvelope) : base(typeof(TransactionExecuteScriptMessage), microserviceDirectory.TxEng, destination) => TestEnvelope = testEnvelope;
}
