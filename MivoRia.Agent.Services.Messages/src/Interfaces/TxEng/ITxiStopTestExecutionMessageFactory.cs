/*
 * Builds an ITxiStopTestExecutionMessage from an error code and an optional message.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxiStopTestExecutionMessageFactory
    {
        ITxiStopTestExecutionMessage Create(string errorCode, string errorMessage);
    }
}
