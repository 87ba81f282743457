/*
 * Tells the directory's TxEng address, which also owns the message type, to stop test execution,
 * and carries an error code and message. Length and blank checks on these happen in
 * TxEngMessagesFactory, not here.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TxiStopTestExecutionMessage: Message, ITxiStopTestExecutionMessage
{
    public string? ErrorCode { get; set; }
    public string? ErrorMessage { get; set; }

    public TxiStopTestExecutionMessage() { }

    public TxiStopTestExecutionMessage(IMicroserviceDirectory microserviceDirectory, string errorCode, string errorMessage) : base(typeof(TxiStopTestExecutionMessage), microserviceDirectory.TxEng)
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
    }
}
