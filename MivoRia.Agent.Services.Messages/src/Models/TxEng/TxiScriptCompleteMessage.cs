using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

/// <summary>
/// Completion reply keyed to a sender ID; a null StatusCode means success.
/// </summary>
internal class TxiScriptCompleteMessage: Message, ITxiScriptCompleteMessage
{
    public UniqueMessageId SenderId { get; set; }
    public ITxEnvelope TxEnvelope { get; set; } = null!;
    public string? StatusCode { get; set; }
    public string? StatusMessage { get; set; }

    public TxiScriptCompleteMessage() { }

    /// <summary>
    /// The type ID is built from this class.
    /// </summary>
    public TxiScriptCompleteMessage(IMicroserviceDirectory microserviceDirectory, UniqueMessageId senderId, MicroserviceAddress destination, ITxEnvelope txEnvelope, string? statusCode, string? statusMessage) : base(typeof(TxiScriptCompleteMessage), microserviceDirectory.TxEng, destination)
    {
        SenderId = senderId;
        TxEnvelope = txEnvelope;
        StatusCode = statusCode;
        StatusMessage = statusMessage;
    }
}
