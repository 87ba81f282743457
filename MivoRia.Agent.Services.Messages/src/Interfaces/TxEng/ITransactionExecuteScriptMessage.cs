

/*
 * Declares the inbound, externally visible message that asks TxEng to run the transaction script
 * carried in a test envelope.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    [MessageDescription("Message sent to TxEng with the transaction script to execute.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface ITransactionExecuteScriptMessage : IMessage
    {
        [MessageDescription("Test Details")]
        ITestEnvelope TestEnvelope { get; }
    }
}
