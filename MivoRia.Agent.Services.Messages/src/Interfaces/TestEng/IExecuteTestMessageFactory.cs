/*
 * Builds an IExecuteTestMessage for a destination, wrapping a test envelope.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TestEng
{
    public interface IExecuteTestMessageFactory
    {
        IExecuteTestMessage Create(MicroserviceAddress destination, ITestEnvelope testEnvelope);
    }
}
