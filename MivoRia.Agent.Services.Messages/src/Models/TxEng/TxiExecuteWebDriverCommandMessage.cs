/*
 * Asks for one WebDriver command to run, with its path, method, optional request data, optional
 * session ID and the sender's ID. The type ID is owned by the directory's TxEng address, and the
 * message goes to the given destination. None of the strings is checked here.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TxiExecuteWebDriverCommandMessage : Message, ITxiExecuteWebDriverCommandMessage
{
    public string CommandPath { get; set; } = null!;

    public string Method { get; set; } = null!;

    public string? RequestData { get; set; }

    public UniqueMessageId SenderId { get; set; }

    public string? SessionId { get; set; }

    public TxiExecuteWebDriverCommandMessage() { }

    public TxiExecuteWebDriverCommandMessage(IMicroserviceDirectory microserviceDirectory, MicroserviceAddress destination, string commandPath, string method, string? requestData, UniqueMessageId senderId, string? sessionId) : base(typeof(TxiExecuteWebDriverCommandMessage), microserviceDirectory.TxEng, destination)
    {
        CommandPath = commandPath;
        Method = method;
        RequestData = requestData;
        SenderId = senderId;
        SessionId = sessionId;
    }
}
