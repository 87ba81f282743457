

/*
 * Defines the completion message that a TxInterp instance sends back after a transaction script
 * ends, whether it finished or stopped on an error. SenderId pairs it with the execute request
 * that started the run. The envelope returns the caller's context values along with any extra
 * results, and the two status strings signal failure.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    [MessageDescription("Message received from a TxInterpreter instance after the termination of a transaction script either by successful completion of the entire transaction script of if an error occurred.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.Internal)]
    public interface ITxiScriptCompleteMessage : IMessage
    {
        /// <summary>
        /// The requester uses this to match the completion to its execute request.
        /// </summary>
        [MessageDescription("This contains the MessageId of the original ITxiExecuteTxScriptMessage message requesting execution of the transaction script in question. The sender of the original message uses this value to match up this response message to the original request message.")]
        UniqueMessageId SenderId { get; }

        /// <summary>
        /// The envelope comes back on both success and failure, so the caller's context values are
        /// available either way, and the HAR results may be absent.
        /// </summary>
        [MessageDescription("This contains the ITxEnvelope object holding any defined context values and any extra test results in HAR form.")]
        ITxEnvelope TxEnvelope { get; }

        /// <summary>
        /// Null means success. Check this property, not the envelope, to detect failure.
        /// </summary>
        [MessageDescription("If an error has occurred during transaction script execution, this will contain the error code. Otherwise, this will be null indicating a successful transaction script execution completion.")]
        string StatusCode { get; }

        /// <summary>
        /// This is null together with StatusCode on success; on failure it carries the detail text
        /// that goes with the code.
        /// </summary>
        [MessageDescription("If an error has occurred during transaction script execution, this will contain the error details. Otherwise, this will be null indicating a successful transaction script execution completion.")]
        string StatusMessage { get; }
    }
}
