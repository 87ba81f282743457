/*
 * Carries a test-run acknowledgement (test, monitor set, UTC report time and global variables) to
 * one microservice. The full constructor makes that address both the owner of the message type and
 * the destination, through Message's one-address constructor, which rejects
 * MicroserviceAddress.Invalid.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng;

internal class AcknowledgeTestRunMessage: Message, IAcknowledgeTestRunMessage
{
    /// <summary>
    /// Nothing is set here, so GlobalVariables stays null despite its null! initialiser.
    /// </summary>
    public AcknowledgeTestRunMessage() { }

    public AcknowledgeTestRunMessage(MicroserviceAddress receiverOwner, TestId testId, MonitorSetId monitorSet, DateTime utcReportTime, GlobalVariables globalVariables) : base(typeof(AcknowledgeTestRunMessage), receiverOwner)
    {
        TestId = testId;
        MonitorSet = monitorSet;
        UtcReportTime = utcReportTime;
        GlobalVariables = globalVariables;
    }

    public GlobalVariables GlobalVariables { get ; set ; } = null!;
    public MonitorSetId MonitorSet { get ; set ; }
    public TestId TestId { get ; set ; }
    public DateTime UtcReportTime { get ; set ; }
}
