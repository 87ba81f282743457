/*
 * Adds W3C trace-context "traceparent" headers to a synthetic test when HasTestFlag reports the
 * combined tracing and hybrid-testing flag value. Each call generates one new trace id and adds it
 * twice: once with no child host pattern and once with the ".*" pattern. Null tests are ignored.
 * The header list is created if it is missing; otherwise the new headers are appended to the
 * existing ones.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects
{
    internal class TracingHeaderProvider:ILegacyTraceHeaderProvider
    {
        private const string OnlyDigitsWithoutHyphenFormatSpecifier = "N";
        private static class Default
        {
            public const string HeaderChildHostPattern = ".*";
            public const string TraceHeaderFlags = "01";
            public const string TraceHeaderKey = "traceparent";
            public const string TraceHeaderParentSpanId = "ffffffffffffffff";
            public const string TraceHeaderVersion = "00";

        }

        public void GenerateAndInjectTraceHeaders(SyntheticNodeTest test)
        {
            if (test != null && test.HasTestFlag(AvailableTestFlag.Tracing|AvailableTestFlag.HybridTesting))
            {
                string openTelemetryTraceIdHeader = GenerateOpenTelemetryTraceHeader();
                // Existing headers are kept, so calling this twice on one test adds four
                // traceparent headers carrying two different trace ids.
                if(test.ListRequestHeaders == null  )
                    test.ListRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
                test.ListRequestHeaders.Add(CreateTraceIdHeader(openTelemetryTraceIdHeader));
                test.ListRequestHeaders.Add(CreateTraceIdHeader(openTelemetryTraceIdHeader, Default.HeaderChildHostPattern));
            }
        }

        private FeederAssociatedRequestHeaderFlyweight CreateTraceIdHeader(
            string traceHeaderValue, string childHostPattern = null)
        {
            // Both headers are typed as web-entity request headers. They differ only in
            // ChildHostPattern, which is null for the first.
            var traceIdRequestHeader = new FeederAssociatedRequestHeaderFlyweight()
            {
                ChildHostPattern = childHostPattern,
                HeaderName = Default.TraceHeaderKey,
                RequestHeaderTypeId = (byte)AvailableTestRequestHeaderType.WebEntity,
                RequestValue = traceHeaderValue
            };
            return traceIdRequestHeader;

        }

        private string GenerateOpenTelemetryTraceHeader()
        {
            string traceId = Guid.NewGuid().ToString(OnlyDigitsWithoutHyphenFormatSpecifier);
            // The "N" GUID format gives 32 hex digits with no hyphens. The result looks like
            // 00-<32 hex digits>-ffffffffffffffff-01, with the parent span id and flags fixed for
            // every call.
            return $"{Default.TraceHeaderVersion}-{traceId}-{Default.TraceHeaderParentSpanId}-{Default.TraceHeaderFlags}";
        }
    }
}
