/*
 * Adds W3C Trace Context traceparent and tracestate headers to tests that carry the fetch-request,
 * fetch-download or web-page flags, and reads the trace id back from them. Each header is added
 * twice: once with a null child host pattern and once with a pattern that matches any host. The
 * traceparent value is built as version, random trace id, fixed parent span id and flags, joined
 * by hyphens.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    internal class TracingHeaderProvider : ILegacyTraceHeaderProvider
    {
        private static class Default
        {
            public const string HeaderChildHostPattern = ".*";
            public const string TraceHeaderFlags = "01";
            public const string TraceHeaderKey = "traceparent";
            public const string TraceHeaderParentSpanId = "ffffffffffffffff";
            public const char TraceHeaderSeparator = '-';
            public const string TraceHeaderVersion = "00";
            public const string TraceStateHeaderKey = "tracestate";
            public const string TraceStateValue = "cp-synthetic=true";
        }

        private const string OnlyDigitsWithoutHyphenFormatSpecifier = "N";
        private const int TraceHeaderComponentCount = 4;

        public void GenerateAndInjectTraceHeaders(SyntheticNodeTest test)
        {
            // A null test, or one without the listed flags, is left unchanged.
            if (test != null &&
                test.HasTestFlag(
                    AvailableTestFlag.FetchRequest | AvailableTestFlag.FetchDownload | AvailableTestFlag.WebPage))
            {
                // One value is shared by both traceparent headers, so the main request and child
                // hosts carry the same trace id.
                var traceHeaderValue = this.GenerateOpenTelemetryTraceHeader();

                // A missing header list is created here, so the headers can always be appended.
                if (test.ListRequestHeaders == null)
                {
                    test.ListRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
                }

                // Headers are appended, so calling this twice on the same test adds the headers
                // again.
                test.ListRequestHeaders.Add(this.CreateTraceIdHeader(traceHeaderValue));
                test.ListRequestHeaders.Add(this.CreateTraceIdHeader(traceHeaderValue, Default.HeaderChildHostPattern));
                test.ListRequestHeaders.Add(this.CreateTraceStateHeader());
                test.ListRequestHeaders.Add(this.CreateTraceStateHeader(Default.HeaderChildHostPattern));
            }
        }

        public string ExtractTraceIdFromHeader(SyntheticNodeTest test)
        {
            string traceId = null;

            if (!test.HasTestFlag(
                    AvailableTestFlag.FetchRequest | AvailableTestFlag.FetchDownload | AvailableTestFlag.WebPage))
            {
                return traceId;
            }

            // The first header with a matching key wins; for headers added by this class, that is
            // the one with no child host pattern.
            var traceHeader = test.ListRequestHeaders.FirstOrDefault(header =>
                header.GetHeaderKeyString() == Default.TraceHeaderKey);
            if (traceHeader != null && !string.IsNullOrEmpty(traceHeader.RequestValue))
            {
                var traceParts = traceHeader.RequestValue.Split(Default.TraceHeaderSeparator);
                // The value must split into exactly four hyphen-separated parts; for a value made
                // by GenerateOpenTelemetryTraceHeader, index 1 is the 32-digit trace id.
                if (traceParts.Length != 0 && traceParts.Length == TraceHeaderComponentCount)
                {
                    traceId = traceParts[1];
                }
            }

            return traceId;
        }

        private FeederAssociatedRequestHeaderFlyweight CreateTraceIdHeader(string traceHeaderValue,
            string childHostPattern = null)
        {
            var flyweight = new FeederAssociatedRequestHeaderFlyweight()
            {
                ChildHostPattern = childHostPattern,
                HeaderName = Default.TraceHeaderKey,
                RequestHeaderTypeId = (byte) AvailableTestRequestHeaderType.WebEntity,
                RequestValue = traceHeaderValue
            };
            return flyweight;
        }

        private FeederAssociatedRequestHeaderFlyweight CreateTraceStateHeader(string childHostPattern = null)
        {
            var flyweight = new FeederAssociatedRequestHeaderFlyweight()
            {
                ChildHostPattern = childHostPattern,
                HeaderName = Default.TraceStateHeaderKey,
                RequestHeaderTypeId = (byte) AvailableTestRequestHeaderType.WebEntity,
                RequestValue = Default.TraceStateValue
            };
            return flyweight;
        }

        private string GenerateOpenTelemetryTraceHeader()
        {
            // The N format gives 32 hex digits with no hyphens, which matches the traceparent
            // trace-id width.
            var traceId = Guid.NewGuid().ToString(OnlyDigitsWithoutHyphenFormatSpecifier);
            // The result is 55 characters long: 2 + 1 + 32 + 1 + 16 + 1 + 2.
            return Default.TraceHeaderVersion + Default.TraceHeaderSeparator + traceId +
                   Default.TraceHeaderSeparator + Default.TraceHeaderParentSpanId +
                   Default.TraceHeaderSeparator + Default.TraceHeaderFlags;
        }
    }
}
