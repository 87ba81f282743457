namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The members have no explicit values, so each one's number is its position, starting at 0.
    /// Reordering or inserting a member changes the number any already-serialized value decodes to.
    /// </summary>
    public enum AvailableAlertGroupItemFilterType
    {
        /// <summary>
        /// Zero and the default of an unset field, so a filter type that was never assigned reads
        /// as None.
        /// </summary>
        None,
        Index,
        /// <summary>
        /// The ProtoEnum attribute gives this member the name FilterName in the protobuf-net
        /// contract, while the C# name stays Name. Keep the attribute when renaming so the contract
        /// name is unchanged.
        /// </summary>
        [ProtoBuf.ProtoEnum(Name = "FilterName")]Name,
        Address,
        /// <summary>
        /// Use as agent or destination filter type
        /// </summary>
        Any,
        /// <summary>
        /// Use as agent or destination filter type
        /// </summary>
        Destination,
        // members the BackEndDataObjects code (022/084) uses
        AnyDotByTransactionStep = 6,
        ByTransactionStep = 7,
        CustomFilter = 8,
        DestinationNode = 9,
        Either = 10,
        HighestSeverityNodeOnly = 11,
        IpAddress = 12,
        Last = 13,
        NodeCidr = 14,
        RecipientGroup = 15,
        TransactionStepAll = 16,
        TransactionStepIndex = 17,
        TransactionStepType = 18,
        http_status = 19
    }
}
