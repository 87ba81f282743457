using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    /// <summary>
    /// Represents a message to start or manage the automatic subscription and retrieval of tests from a content-provider.
    /// </summary>
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This is a private implementation. It is instantiated by the IOC container.")]
    internal class SubscribeToTestsMessage : Message, ISubscribeToTestsMessage
    {
        /// <summary>
        /// Gets the set of test monitor sets and their corresponding per-batch test request quantities. The common engine
        /// will attempt to automatically converge on test counts such that any number of test engines are subscribed to
        /// the specified monitor set ids with respective quantities such that no monitor set id is over-subscribed and
        /// each monitor set id with supplied quantities receive slots to test.
        /// 
        /// This vector may not be null or contain a MonitorSetId.Invalid key.
        /// </summary>
        public IReadOnlyDictionary<MonitorSetId, ushort> MonitorSetsSubscription { get; set; }

        /// <summary>
        /// Initializes an instance of this member with the default member field values.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public SubscribeToTestsMessage()
        { }

        /// <summary>
        /// No checks here; the null and Invalid-key rules are enforced only in the factory before
        /// resolving.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public SubscribeToTestsMessage(MicroserviceAddress receiverOwner,
            IReadOnlyDictionary<MonitorSetId, ushort> monitorSetsSubscription)
            : base(typeof(SubscribeToTestsMessage), receiverOwner)
        {
            // The dictionary is kept by reference, so the caller must not modify it while the
            // message is in use.
            MonitorSetsSubscription = monitorSetsSubscription;
        }
    }
}
