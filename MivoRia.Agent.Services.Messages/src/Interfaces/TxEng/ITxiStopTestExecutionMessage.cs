

/*
 * Declares the outbound, internal message TxEng sends to a TxInterp instance to end a running test
 * with an error. ErrorCode is required, while ErrorMessage may be null or empty. The system limits
 * policy, not this interface, bounds both lengths.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    [MessageDescription("Message sent from TxEng to a TxInterp microbroker instance to inform it that an error has occurred during the execution of the test.")]
    [MessageStyle(MessageDirection.Outbound, MessageVisibility.Internal)]
    public interface ITxiStopTestExecutionMessage : IMessage
    {
        [MessageDescription("This contains the error code to end the test with.The maximum length of this parameter is specified in the system limits policy")]
        string ErrorCode { get; }

        [MessageDescription("(Optional) This contains the error message to end the test with. This can be null or empty.The maximum length of this parameter is specified in the system limits policy")]
        string ErrorMessage { get; }
    }
}
