namespace MivoRia.Common.Core.Monitors
{
    /// <summary>
    /// Keys of a monitor result's OtherData that the legacy mappers read.
    /// </summary>
    public static class MonitorResultsDataKeys
    {
        /// <summary>
        /// Readers match on the string values, not the constant names, so a value can change only
        /// together with whatever writes OtherData.
        /// </summary>
        public static class Common
        {
            public const string CommonErrorCodeAttribute = "ErrorCode";
            public const string CommonErrorInvalidUrl = "InvalidUrl";
            public const string CommonHostName = "HostName";
            public const string CommonHostAddress = "HostAddress";
        }

        public static class TracerouteCmd
        {
            public const string TraceRouteCmdFallBackReason = "TraceRouteCmdFallBackReason";
            /// <summary>
            /// The key stored in OtherData is the string value "TraceRouteCmdDuration"; the
            /// identifier never appears there.
            /// </summary>
            public const string TraceRouteCmdDuaration = "TraceRouteCmdDuration";
            public const string TraceRouteCmdDateTime = "TraceRouteCmdDateTime";
            public const string TraceRouteCmdMaxSegmentSize = "TraceRouteCmdMaxSegmentSize";
            public const string TraceRouteCmdPathMtu = "TraceRouteCmdPathMtu";
            public const string TraceRouteCmdIsReliablePathMtu = "TraceRouteCmdIsReliablePathMtu";
            public const string TraceRouteCmdTransportLayerEcnId = "TraceRouteCmdTransportLayerEcnId";
        }
    }
}
