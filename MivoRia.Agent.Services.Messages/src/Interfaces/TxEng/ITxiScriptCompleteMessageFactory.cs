namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiScriptCompleteMessageFactory
    {
        /// <summary>
        /// A null status code means the script completed successfully.
        /// </summary>
        ITxiScriptCompleteMessage Create(UniqueMessageId senderId, ITxEnvelope txEnvelope, string statusCode, string statusMessage);
    }
}
