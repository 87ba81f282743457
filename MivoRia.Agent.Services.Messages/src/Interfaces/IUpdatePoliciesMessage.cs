namespace MivoRia.Agent.Services.Messages.Interfaces
{
    /// <summary>
    /// Control message used between microservices to synchronize any dynamic updates to policy
    /// classes tagged with a PolicySynchronizationAttribute. This only applies to dynamic policy
    /// updates.
    /// </summary>
    [MessageDescription("Control message used between microservices to synchronize any dynamic updates to policy classes tagged with a PolicySynchronizationAttribute. This only applies to dynamic policy updates.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface IUpdatePoliciesMessage : IMessage
    {
        /// <summary>
        /// Gets a dictionary of updated policy values. The keys are policy value member paths
        /// in the format "ClassName.MemberName" and the values are the string representation
        /// of the updated value.
        /// </summary>
        [MessageDescription("This dictionary contains list of key value pair of policy members and values which need to be synchronized.")]
        IReadOnlyDictionary<string, string> UpdatedPolicies { get; }
    }

    /// <summary>
    /// Factory interface for creating IUpdatePoliciesMessage instances.
    /// </summary>
    public interface IUpdatePoliciesMessageFactory
    {
        /// <summary>
        /// Creates a new IUpdatePoliciesMessage with the specified updated policy values.
        /// </summary>
        /// <param name="destination">
        /// The microservice address where the message should be delivered.
        /// </param>
        /// <param name="updatedPolicies">
        /// A dictionary where keys are policy value member paths in the format "ClassName.MemberName"
        /// and values are the updated string representation of the policy values.
        /// </param>
        /// <returns>
        /// An initialized IUpdatePoliciesMessage instance ready for dispatch.
        /// </returns>
        IUpdatePoliciesMessage Create(MicroserviceAddress destination, IReadOnlyDictionary<string, string> updatedPolicies);
    }
}
