/*
 * Packs the DNSSEC trace and trust-chain text of one metric item into a JSON string, tagged with
 * the level number from the tuple's second item. Both texts are looked up in the metric's data. If
 * neither is present the result is null. Otherwise one DnssecData entry is wrapped in a
 * DnssecCapture with Version 1 and serialized with Json.NET.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.TypeConverters
{
    internal class DnsDataMetricToDnssecDataConverter : ITypeConverter<Tuple<IMetricItem, int>, string>
    {
        #region ITypeConverter implementation

        public string Convert(Tuple<IMetricItem, int> metricItemAndStepResultIndex, string destination, ResolutionContext context)
        {
            // Becomes true if either text is found, so a trace alone or a trust chain alone is
            // enough to produce JSON.
            bool dataAvailable = false;

            DnssecData dnssecData = new DnssecData();

            IMetricItem metricItem = metricItemAndStepResultIndex.Item1;

            if (metricItem.MetricData.TryGetValue<string>("cp-dns.results.dnssec-trace", out string dnssecTrace))
            {
                dnssecData.Trace = dnssecTrace;
                dataAvailable = true;
            }
            if (metricItem.MetricData.TryGetValue<string>("cp-dns.results.dnssec-trust-chain", out string dnssecTrustChain))
            {
                dnssecData.TrustChain = dnssecTrustChain;
                dataAvailable = true;
            }

            if (dataAvailable)
            {
                dnssecData.Level = metricItemAndStepResultIndex.Item2;
                DnssecCapture dnssecCapture = new DnssecCapture();
                dnssecCapture.DnssecDataList.Add(dnssecData);
                destination = JsonConvert.SerializeObject(dnssecCapture);
            }
            else
            {
                // Null rather than an empty capture marks missing data; the caller tests the
                // result with string.IsNullOrEmpty before storing it.
                destination = null;
            }

            return destination;
        }

        #endregion

        #region private data structures

        /// <summary>
        /// Property names of this class and DnssecData become the JSON keys, so renaming them
        /// changes the serialized output. Version is get-only and always serializes as 1.
        /// </summary>
        private class DnssecCapture
        {
            public int Version { get; } = 1;
            public IList<DnssecData> DnssecDataList { get; set; } = new List<DnssecData>();
        }

        private class DnssecData
        {
            public int Level { get; set; }
            public string Trace { get; set; }
            public string TrustChain { get; set; }
        }

        #endregion
    }
}
