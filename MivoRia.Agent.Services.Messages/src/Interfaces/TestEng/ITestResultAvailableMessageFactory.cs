/*
 * Builds an ITestResultAvailableMessage for a destination. statusMessage becomes null when the
 * caller omits it.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.TestEng
{
    public interface ITestResultAvailableMessageFactory
    {
        ITestResultAvailableMessage Create(MicroserviceAddress destination, ITestEnvelope testEnvelope, string statusMessage = null);
    }
}
