/*
 * Immutable description of one Core server request: its operation name, target server family,
 * message ID and reply address, plus an optional monitor set, an optional test and an identified
 * flag, all set once in the constructor.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal sealed class CoreServerRequestContext
    {
        public string OperationName { get; }
        public CoreServerFamily ServerFamily { get; }
        public UniqueMessageId MessageId { get; }
        public MicroserviceAddress ReplyAddress { get; }
        public MonitorSetId? MonitorSet { get; }
        public TestId? Test { get; }
        public bool IsIdentified { get; }

        /// <summary>
        /// When omitted, MonitorSet and Test stay null and IsIdentified stays false.
        /// </summary>
        public CoreServerRequestContext(
            string operationName,
            CoreServerFamily serverFamily,
            UniqueMessageId messageId,
            MicroserviceAddress replyAddress,
            MonitorSetId? monitorSet = default,
            TestId? test = default,
            bool isIdentified = false)
        {
            OperationName = operationName;
            ServerFamily = serverFamily;
            MessageId = messageId;
            ReplyAddress = replyAddress;
            MonitorSet = monitorSet;
            Test = test;
            IsIdentified = isIdentified;
        }
    }
}
