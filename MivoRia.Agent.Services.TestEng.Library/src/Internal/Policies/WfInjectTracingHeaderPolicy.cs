/*
 * Supplies the parts of a W3C Trace Context header. The traceparent header is built from its key,
 * version, parent span id and flags, and tracestate from its key and value. A host pattern
 * defaults to ".*", which matches any host when read as a regular expression. The defaults follow
 * the standard's field widths: two hex digits each for version and flags, and sixteen for the
 * parent id.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WfInjectTracingHeaderPolicy
        : Policy, IWfInjectTracingHeaderPolicy
    {
        #region [ Interfaces ]

        public string HeaderChildHostPattern { get; protected set; } = Default.HeaderChildHostPattern;

        public string TraceHeaderFlags { get; protected set; } = Default.TraceHeaderFlags;

        public string TraceHeaderKey { get; protected set; } = Default.TraceHeaderKey;

        public string TraceHeaderParentSpanId { get; protected set; } = Default.TraceHeaderParentSpanId;

        public string TraceHeaderVersion { get; protected set; } = Default.TraceHeaderVersion;

        public string TraceStateHeaderKey { get; protected set; } = Default.TraceStateHeaderKey;

        public string TraceStateValue { get; protected set; } = Default.TraceStateValue;

        #endregion [ Interfaces ]

        #region [ Init ]

        public WfInjectTracingHeaderPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(
                systemPolicy,
                policyDictionary)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            public const string HeaderChildHostPattern = ".*";
            
            /// <summary>
            /// In W3C trace flags, "01" sets the sampled bit.
            /// </summary>
            public const string TraceHeaderFlags = "01";

            public const string TraceHeaderKey = "traceparent";

            /// <summary>
            /// Sixteen hex digits, the width the standard requires for a parent id; this value is
            /// fixed, not generated per request.
            /// </summary>
            public const string TraceHeaderParentSpanId = "ffffffffffffffff";

            /// <summary>
            /// "00" is the traceparent version defined by the W3C standard.
            /// </summary>
            public const string TraceHeaderVersion = "00";

            public const string TraceStateHeaderKey = "tracestate";

            /// <summary>
            /// A tracestate list entry takes the form key=value, and this default holds a single
            /// entry.
            /// </summary>
            public const string TraceStateValue = "cp-synthetic=true";
        }

        #endregion [ Defaults ]
    }
}
