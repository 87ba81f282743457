

/*
 * Declares the outbound, externally visible message that TxEng returns to the original requester.
 * It pairs a status string with the test envelope holding the results.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    [MessageDescription("Message sent from TxEng to original requester with the transaction test results.")]
    [MessageStyle(MessageDirection.Outbound, MessageVisibility.External)]
    public interface ITransactionResultAvailableMessage : IMessage
    {
        [MessageDescription("Test Details")]
        string Status { get; }
        [MessageDescription("Test Details")]
        ITestEnvelope TestEnvelope { get; }
    }
}
