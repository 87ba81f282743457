/*
 * Adds trace-context headers to web tests whose flags pass HasTestFlag for the combined DeepTrace
 * and ShowRequests value, unless a header with the policy's trace header key is already present.
 * It builds a fresh trace id and adds a trace-id header and a trace-state header for the main
 * request. It also adds a second copy of each header that is tied to the policy's child host
 * pattern. The trace id is then recorded in the envelope's context settings, and the envelope
 * always goes on to the next step.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    internal class WfInjectTracingHeader : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Guid format "N" gives 32 hexadecimal digits with no hyphens or braces.
        /// </summary>
        private const string OnlyDigitsWithoutHyphenFormatSpecifier = "N";
        protected IWfInjectTracingHeaderPolicy Policy { get; }

        public WfInjectTracingHeader(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken,
            IWfInjectTracingHeaderPolicy policy) :
            base(nextStep, cancellationToken)
        {
            Policy = policy;
        }

        public override void Process(ITestEnvelope value)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();
            if (value.HasTestFlag(AvailableTestFlag.DeepTrace | AvailableTestFlag.ShowRequests))
            {
                if (value.Test is IWebTest)
                {
                    var settings = (ITestSettingsMutable)value.Test.Test;
                    var existingHeaders = settings.RequestHeaders;
                    // Header names are compared with case-sensitive string inequality. If any
                    // header already uses the trace key, nothing is added, so an envelope that
                    // passes through again does not get a second set of headers.
                    if (existingHeaders.All(header => header.HeaderName != Policy.TraceHeaderKey))
                    {
                        var traceId = Guid.NewGuid().ToString(OnlyDigitsWithoutHyphenFormatSpecifier);
                        var traceHeaderValue = GenerateOpenTelemetryTraceHeader(traceId);

                        // The headers are added to the settings' own list, so the change is made
                        // on the test itself.
                        existingHeaders.Add(CreateTraceIdHeader(traceHeaderValue));
                        existingHeaders.Add(CreateTraceIdHeader(traceHeaderValue, Policy.HeaderChildHostPattern));

                        existingHeaders.Add(CreateTraceStateHeader());
                        existingHeaders.Add(CreateTraceStateHeader(Policy.HeaderChildHostPattern));

                        // Assumes the envelope implements ITestEnvelopeMutable. The value stored
                        // is the bare 32-digit id, not the full header value.
                        var context = (ITestEnvelopeMutable)value;
                        context.ContextSettings["Otel-Trace-Id"] = traceId;
                    }
                }
            }
            this.NextStep.Process(value);
        }

        /// <summary>
        /// With no pattern given, ChildHostPattern stays null; Process uses this for the first
        /// header of each pair.
        /// </summary>
        private RequestHeader CreateTraceIdHeader(string traceHeaderValue, string childHostPattern = null)
        {
            return new RequestHeader
            {
                ChildHostPattern = childHostPattern,
                HeaderName = Policy.TraceHeaderKey,
                RequestHeaderTypeId = AvailableRequestHeaderType.Custom,
                RequestValue = traceHeaderValue
            };
        }

        private RequestHeader CreateTraceStateHeader(string childHostPattern = null)
        {
            return new RequestHeader
            {
                ChildHostPattern = childHostPattern,
                HeaderName = Policy.TraceStateHeaderKey,
                RequestHeaderTypeId = AvailableRequestHeaderType.Custom,
                RequestValue = Policy.TraceStateValue
            };
        }

        private string GenerateOpenTelemetryTraceHeader(string traceId)
        {
            // Joins four parts with hyphens. For example, a version of 00, the generated 32-digit
            // id, a parent span id and flags of 01 give "00-<id>-<span id>-01".
            return $"{Policy.TraceHeaderVersion}-{traceId}-{Policy.TraceHeaderParentSpanId}-{Policy.TraceHeaderFlags}";
        }
    }
}
