/*
 * Reports that a test result is ready. The type ID is owned by the directory's TestEng address,
 * the message goes to the given destination, and it carries the envelope plus optional status
 * text.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

namespace MivoRia.Agent.Services.Messages.Models.TestEng;

internal class TestResultAvailableMessage: Message, ITestResultAvailableMessage
{
    public ITestEnvelope TestEnvelope { get; set; } = null!;
    public string? StatusMessage { get; set; }

    public TestResultAvailableMessage() { }

    public TestResultAvailableMessage(IMicroserviceDirectory microserviceDirectory, MicroserviceAddress destination, ITestEnvelope testEnvelope, string? status) : base(typeof(TestResultAvailableMessage), microserviceDirectory.TestEng, destination)
    {
        TestEnvelope = testEnvelope;
        StatusMessage = status;
    }
}
