using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Defines Policy properties required by the TracingHeaderInjector
    /// </summary>
    internal interface IWfInjectTracingHeaderPolicy
    {
        /// <summary>
        /// (INTERNAL USE ONLY) This setting, this is used to determine if a child Host should receive an OTEL tracing headers.
        /// </summary>
        string HeaderChildHostPattern { get;  }

        /// <summary>
        /// (INTERNAL USE ONLY) This setting, when set, overrides the Header key that will represent the OpenTelemetry standards compatible header.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the Header key that will represent the OpenTelemetry standards compatible header.")]
        string TraceHeaderKey { get; }

        /// <summary>
        /// (INTERNAL USE ONLY) This setting, when set, overrides the tracestate header.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the header key that will represent the tracestate header.")]
        string TraceStateHeaderKey { get; }

        /// <summary>
        /// (INTERNAL USE ONLY) This setting, when set, overrides the version in the Trace header generated.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the version in the Trace header generated.")]
        string TraceHeaderVersion { get; }

        /// <summary>
        /// (INTERNAL USE ONLY) This setting, when set, overrides the Parent-span-Id in the Trace header generated.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the Parent-span-Id in the Trace header generated.")]
        string TraceHeaderParentSpanId { get; }

        /// <summary>
        /// (INTERNAL USE ONLY) This setting, when set, overrides the TraceFlags in the Trace header generated.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the TraceFlags in the Trace header generated.")]
        string TraceHeaderFlags { get; }

        /// <summary>
        /// (INTERNAL USE ONLY) This setting, when set, overrides the header value that will represent the tracestate header.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the header value that will represent the tracestate header.")]
        string TraceStateValue { get;  }
    }
}
