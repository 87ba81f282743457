/*
 * Declares a factory contract that builds a command message from a sender identifier and command
 * text.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiExecuteWebDriverCommandMessageFactory
    {
        ITxiExecuteWebDriverCommandMessage Create(UniqueMessageId SenderId, string command);
    }
}
