/*
 * Builds an ITxiExecuteTxScriptMessage that wraps a transaction envelope.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiExecuteScriptMessageFactory
    {
        ITxiExecuteTxScriptMessage Create(ITxEnvelope txEnvelope);
    }
}
