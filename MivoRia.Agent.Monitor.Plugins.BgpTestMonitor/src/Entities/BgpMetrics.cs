using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    /// <summary>
    /// A BGP metrics item.
    /// </summary>
    internal class BgpMetrics : IMetricItem
    {
        /// <summary>
        /// Gets the Error Code
        /// </summary>
        public string ErrorCode { get; private set; }

        /// <summary>
        /// Gets the Prefix
        /// </summary>
        public string Prefix { get; private set; }

        /// <summary>
        /// Gets the Peer
        /// </summary>
        public IPAddress Peer { get; private set; }

        /// <summary>
        /// Gets the Next Hop
        /// </summary>
        public IPAddress NextHop { get; private set; }

        /// <summary>
        /// Gets the Autonomous System Path
        /// </summary>
        public string AsPath { get; private set; }

        /// <summary>
        /// Gets the number of Announcements
        /// </summary>
        public ushort Announcements { get; private set; }

        /// <summary>
        /// Gets the number of Withdrawals
        /// </summary>
        public ushort Withdrawals { get; private set; }

        /// <summary>
        /// Gets the timestamp of the last modification
        /// </summary>
        public DateTime LastModified { get; private set; }

        /// <summary>
        /// Gets the Origin
        /// </summary>
        public byte Origin { get; private set; }

        /// <summary>
        /// Gets the BGP metric data.
        /// </summary>
        public IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                // The dictionary is built on first read and cached, so later calls to Accept do
                // not change what this returns.
                if (_results == null)
                {
                    _results = new Dictionary<string, object>();

                    // Prefix, error code, peer, next hop, AS path and timestamp are left out when
                    // empty or unset, so consumers must treat these keys as optional.
                    if (!string.IsNullOrEmpty(Prefix))
                    {
                        _results["cp-bgp.results.prefix"] = Prefix;
                    }

                    if (!string.IsNullOrEmpty(ErrorCode))
                    {
                        _results["common.results.error-code"] = ErrorCode;
                    }

                    if (Peer != null)
                    {
                        _results["cp-bgp.results.peer"] = Peer;
                    }

                    if (NextHop != null)
                    {
                        _results["cp-bgp.results.next-hop"] = NextHop;
                    }

                    if (!string.IsNullOrEmpty(AsPath))
                    {
                        _results["cp-bgp.results.as-path"] = AsPath;
                    }

                    // Counts and origin are always written, even when zero, so a zero here can
                    // mean either no events or no data.
                    _results["cp-bgp.results.announcements"] = Announcements;
                    _results["cp-bgp.results.withdrawals"] = Withdrawals;

                    // A default DateTime is read as "never modified" and the key is left out.
                    if (LastModified != default(DateTime))
                    {
                        _results["cp-bgp.results.last-modified"] = LastModified;
                    }

                    _results["cp-bgp.results.origin"] = Origin;
                }

                return _results;
            }
        }

        /// <summary>
        /// Adds the specified dataItem to the internal results data.
        /// </summary>
        /// <param name="dataItem">
        /// The dataItem to accept.
        /// </param>
        public void Accept(BgpDataItem dataItem)
        {
            // An empty incoming error code never clears an error already recorded, so the first
            // real error survives later items.
            if (!string.IsNullOrEmpty(dataItem.ErrorCode))
            {
                ErrorCode = dataItem.ErrorCode;
            }

            // Unlike the error code, these fields are overwritten every time, including with null
            // or zero values.
            Prefix = dataItem.Prefix;
            Peer = dataItem.Peer;
            NextHop = dataItem.NextHop;
            AsPath = dataItem.AsPath;
            Announcements = dataItem.Announcements;
            Withdrawals = dataItem.Withdrawals;
            LastModified = dataItem.LastModified;
            Origin = dataItem.Origin;
        }

        /// <summary>
        /// The dataItem results backing field.
        /// </summary>
        private Dictionary<string, object> _results;
    }
}
