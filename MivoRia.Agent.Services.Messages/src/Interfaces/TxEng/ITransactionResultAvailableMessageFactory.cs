/*
 * Builds an ITransactionResultAvailableMessage for a destination, with envelope and status.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITransactionResultAvailableMessageFactory
    {
        ITransactionResultAvailableMessage Create(MicroserviceAddress destination, ITestEnvelope testEnvelope, string status);
    }
}
