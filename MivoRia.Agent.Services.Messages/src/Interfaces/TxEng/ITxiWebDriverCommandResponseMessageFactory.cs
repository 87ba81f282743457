/*
 * Builds an ITxiWebDriverCommandResponseMessage from a response code, response data and sender id.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiWebDriverCommandResponseMessageFactory
    {
        ITxiWebDriverCommandResponseMessage Create(ushort responseCode, string responseData, UniqueMessageId senderId);
    }
}
