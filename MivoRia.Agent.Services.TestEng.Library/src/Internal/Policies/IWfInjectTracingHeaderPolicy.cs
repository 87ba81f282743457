/*
 * Settings for the step that injects a tracing header into tests. Most members override one part
 * of the generated trace header or tracestate header: the version, parent span id, trace flags, or
 * the header keys and tracestate value.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IWfInjectTracingHeaderPolicy {

        /// <summary>
        /// A string pattern that, unlike the other settings here, has no PolicyDescription.
        /// </summary>
        string HeaderChildHostPattern { get; }

        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the TraceFlags in the Trace header generated.")]
        string TraceHeaderFlags { get; }

        /// <summary>
        /// The OpenTelemetry-compatible trace header combines version, trace id, parent span id and
        /// flags, and the settings here can override every part except the trace id.
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the Header key that will represent the OpenTelemetry standards compatible header.")]
        string TraceHeaderKey { get; }

        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the Parent-span-Id in the Trace header generated.")]
        string TraceHeaderParentSpanId { get; }

        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the version in the Trace header generated.")]
        string TraceHeaderVersion { get; }

        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the header key that will represent the tracestate header.")]
        string TraceStateHeaderKey { get; }

        [PolicyDescription("(INTERNAL USE ONLY) This setting, when set, overrides the header value that will represent the tracestate header.")]
        string TraceStateValue { get; }
    }
}
