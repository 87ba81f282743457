/*
 * Asks a microservice to run the test carried in the envelope; that address owns the message type
 * and is also the destination.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;

namespace MivoRia.Agent.Services.Messages.Models.TestEng;

internal class ExecuteTestMessage : Message, IExecuteTestMessage
{
    public ITestEnvelope TestEnvelope { get; set; } = null!;

    public ExecuteTestMessage() { }

    public ExecuteTestMessage(MicroserviceAddress receiverOwner, ITestEnvelope testEnvelope) : base(typeof(ExecuteTestMessage), receiverOwner) => TestEnvelope = testEnvelope;
}
