/*
 * Declares a message that carries one test envelope for execution.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TestEng
{
    public interface IExecuteTestMessage : IMessage
    {
        ITestEnvelope TestEnvelope { get; }
    }
}
