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
        AnyDotByTransactionStep = 0,
        ByTransactionStep = 1,
        CustomFilter = 2,
        DestinationNode = 3,
        Either = 4,
        HighestSeverityNodeOnly = 5,
        IpAddress = 6,
        Last = 7,
        NodeCidr = 8,
        RecipientGroup = 9,
        TransactionStepAll = 10,
        TransactionStepIndex = 11,
        TransactionStepType = 12,
        http_status = 13
    }
}
