/*
 * Replies with a status for one test. The type ID is owned by the directory's CommEng address,
 * while the reply goes to the given destination. SenderId carries the caller's UniqueMessageId
 * unchanged.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng;

internal class AcknowledgeTestRunResponseMessage : Message, IAcknowledgeTestRunResponseMessage
{
    public AcknowledgeTestRunResponseMessage() { }

    /// <summary>
    /// A null directory fails with NullReferenceException when CommEng is read, before the base
    /// checks run.
    /// </summary>
    public AcknowledgeTestRunResponseMessage(IMicroserviceDirectory microserviceDirectory, MicroserviceAddress destination, UniqueMessageId senderId, TestId testId, AcknowledgeTestRunStatus status) : base(typeof(AcknowledgeTestRunResponseMessage), microserviceDirectory.CommEng, destination)
    {
        TestId = testId;
        Status = status;
        SenderId = senderId;
    }

    public AcknowledgeTestRunStatus Status { get; set; }

    public UniqueMessageId SenderId { get ; set ; }

    public TestId TestId { get ; set ; }
}
