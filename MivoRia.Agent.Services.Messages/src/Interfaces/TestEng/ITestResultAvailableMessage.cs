/*
 * Declares a message returning a test envelope together with a status message.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TestEng
{
    public interface ITestResultAvailableMessage : IMessage
    {
        string StatusMessage { get; }
        ITestEnvelope TestEnvelope { get; }
    }
}
