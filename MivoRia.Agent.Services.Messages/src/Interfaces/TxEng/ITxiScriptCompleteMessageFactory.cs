namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiScriptCompleteMessageFactory
    {
        /// <summary>
        /// No status code argument is taken. Only the message text is set here.
        /// </summary>
        ITxiScriptCompleteMessage Create(UniqueMessageId senderId, ITxEnvelope txEnvelope, string statusMessage);
    }
}
