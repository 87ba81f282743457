/*
 * Builds an ITransactionExecuteScriptMessage from a test envelope alone, with no destination.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITransactionExecuteScriptMessageFactory
    {
        ITransactionExecuteScriptMessage Create(ITestEnvelope testEnvelope);
    }
}
