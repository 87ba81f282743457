/*
 * Sends a WebDriver command's response code and data, tagged with the sender's ID, to the
 * directory's TxEng address, which also owns the message type. Emptiness and sender-ID checks
 * happen in TxEngMessagesFactory, not in this constructor.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TxiWebDriverCommandResponseMessage : Message, ITxiWebDriverCommandResponseMessage
{
    public string ResponseData { get; set; } = null!;
    public ushort ResponseCode { get; set; }
    public UniqueMessageId SenderId { get; set; }

    public TxiWebDriverCommandResponseMessage() { }

    public TxiWebDriverCommandResponseMessage(IMicroserviceDirectory microserviceDirectory, ushort responseCode, string responseData, UniqueMessageId senderId) : base(typeof(TxiWebDriverCommandResponseMessage), microserviceDirectory.TxEng)
    {
        ResponseCode = responseCode;
        ResponseData = responseData;
        SenderId = senderId;
    }
}
