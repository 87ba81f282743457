/*
 * Returns a transaction result with the test envelope and an optional status to a destination. The
 * message type is owned by the directory's TxEng address, and the base constructor rejects an
 * invalid destination.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TransactionResultAvailableMessage : Message, ITransactionResultAvailableMessage
{
    public ITestEnvelope TestEnvelope { get; set; }= null!;
    public string? Status { get; set; }

    public TransactionResultAvailableMessage() { }

    public TransactionResultAvailableMessage(IMicroserviceDirectory microserviceDirectory, MicroserviceAddress destination, ITestEnvelope testEnvelope, string? status) : base(typeof(TransactionResultAvailableMessage), microserviceDirectory.TxEng, destination)
    {
        TestEnvelope = testEnvelope;
        Status = status;
    }
}
