/*
 * Declares a WebDriver command reply carrying a ushort response code, response data and a
 * SenderId.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiWebDriverCommandResponseMessage : IMessage
    {
        ushort ResponseCode { get; }
        string ResponseData { get; }
        UniqueMessageId SenderId { get; }
    }
}
