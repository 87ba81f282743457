/*
 * Defines the read-only contract for a script-execution request. Beyond the base message members,
 * it exposes only the envelope to run. Implementations may add a setter, as the model class does,
 * but holders of this interface can only read the envelope.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    [MessageDescription("Message sent from TxEng to a TxInterp microbroker instance containing a transaction test to execute. Upon completion of the execution run, whether it is successful or terminates with an error, the TxInterp instance will respond with a ITxiScriptCompleteMessage message containing the transaction envelope, possible additional test results and a status message (if an error occurred). The SenderId property of the ITxiScriptCompleteMessage will be set to the MessageId of this message to associate the response message to this requesting message.")]
    [MessageStyle(MessageDirection.Outbound, MessageVisibility.Internal)]
    public interface ITxiExecuteScriptMessage : IMessage
    {
        [MessageDescription("This contains the ITxEnvelope object that contains the transaction script to execute and arbitrary context values defined by the caller to associate with the execution run.")]
        ITxEnvelope TxEnvelope { get; }
    }
}
