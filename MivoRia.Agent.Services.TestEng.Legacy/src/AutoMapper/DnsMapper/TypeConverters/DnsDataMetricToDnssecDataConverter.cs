/*
 * Builds the JSON DNSSEC capture for one metric item. The trace and trust-chain strings found in
 * its metric data go into a single list entry, and that entry's level is the supplied step index.
 * The result is null when neither string is present.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using Newtonsoft.Json;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters
{
    /// <summary>
    /// A <see cref="ITypeConverter{TSource,TDestination}"/> that uses the given metricItemAndStepResultIndex to construct a destination Json string.
    /// </summary>
    /// <inheritdoc />
    internal class DnsDataMetricToDnssecDataConverter : ITypeConverter<Tuple<IMetricItem, int>, string>
    {
        /// <summary>
        /// One entry of the capture list; Level carries the index passed in alongside the metric
        /// item.
        /// </summary>
        private class DnssecData
        {
            public int Level { get; set; }
            public string Trace { get; set; }
            public string TrustChain { get; set; }
        }

        private class DnssecCapture
        {
            /// <summary>
            /// Getter-only with an initializer, so every serialized capture reports version 1 and
            /// callers cannot change it.
            /// </summary>
            public int Version { get; } = 1;
            public IList<DnssecData> DnssecDataList { get; set; } = new List<DnssecData>();
        }

        #region ITypeConverter
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public string Convert(Tuple<IMetricItem, int> metricItemAndStepResultIndex, string destination, ResolutionContext context)
        {
            bool anyDataAvailable = false;
            DnssecData dnssecData = new ();

            var (metricItem, stepResultIndex) = metricItemAndStepResultIndex;

            if (metricItem.MetricData.TryGetValue("cp-dns.results.dnssec-trace", out string dnssecTrace))
            {
                dnssecData.Trace = dnssecTrace;
                anyDataAvailable = true;
            }

            if (metricItem.MetricData.TryGetValue("cp-dns.results.dnssec-trust-chain", out string dnssecTrustChain))
            {
                dnssecData.TrustChain = dnssecTrustChain;
                anyDataAvailable = true;
            }

            // Either key alone is enough to emit a capture; the field whose key was absent is
            // serialized as null under the default serializer settings.
            if (anyDataAvailable)
            {
                dnssecData.Level = stepResultIndex;
                DnssecCapture dnssecCapture = new ();
                dnssecCapture.DnssecDataList.Add(dnssecData);
                destination = JsonConvert.SerializeObject(dnssecCapture);
            }
            else
            {
                // Null rather than an empty capture, so the caller can tell that the metric held
                // no DNSSEC data at all.
                destination = null;
            }

            return destination;
        }
        #endregion
    }
}
