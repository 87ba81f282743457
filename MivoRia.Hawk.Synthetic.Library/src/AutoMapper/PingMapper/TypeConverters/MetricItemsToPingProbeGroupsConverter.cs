/*
 * Adds a probe record to the probe groups of an existing PingData for each metric item whose
 * round-trip time is numeric, grouping probes by target IP address. An item with its own host
 * address joins the group with the same address. If there is none, it starts a new group named by
 * the item's host name. An item without an address joins the first group already present. Items
 * whose RTT is "null" are skipped but still use up an index, so the indexes match those of the
 * failure records. Optional fields such as MPLS, DSCP, ECN, TCP flags and QUIC counts are copied
 * when present.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.TypeConverters
{
    internal class MetricItemsToPingProbeGroupsConverter:
        ITypeConverter<IReadOnlyList<IMetricItem>, PingData>
    {
        /// <summary>
        /// destination is dereferenced without a null check, so a PingData must be supplied
        /// whenever any item has a usable RTT.
        /// </summary>
        public PingData Convert(IReadOnlyList<IMetricItem> source, PingData destination, ResolutionContext context)
        {
            short sequenceId = 0;

            foreach (var iMetricItem in source)
            {
                var roundTripTimeFound = iMetricItem.MetricData.TryGetValue("cp-ping.results.rtt", out string roundTripTime);
                if (!roundTripTimeFound)
                    throw new ArgumentException("Test result JSON does not have the key 'cp-ping.results.rtt' in MetricData which is mandatory field.");

                // This is an exact, case-sensitive match on "null". Any other text goes on to the
                // numeric parse below.
                if (roundTripTime != "null")
                {
                    // Fallback for items without an address: the first existing group. It is null
                    // when ProbeContainer, its list or the list's contents are missing.
                    PingProbeGroupData pingProbeGroupData = destination.ProbeContainer?.ListProbeGroups?.FirstOrDefault();

                    if (iMetricItem.MetricData.TryGetValue("common.results.host.address", out IPAddress ipAddress))
                    {
                        // The search replaces the fallback, so an addressed item never joins the
                        // first group unless the addresses are equal.
                        pingProbeGroupData = destination.ProbeContainer?.ListProbeGroups?.FirstOrDefault(group => group.Address.Equals(new IPAddressStruct(ipAddress)));

                        if (pingProbeGroupData == null)
                        {
                            pingProbeGroupData = new PingProbeGroupData { Address = new IPAddressStruct(ipAddress) };
                            if (iMetricItem.MetricData.TryGetValue("common.results.host.name", out string hostName))
                            {
                                pingProbeGroupData.HostName = hostName;
                            }
                            destination.AddProbeGroupSuccess(pingProbeGroupData);
                        }
                    }

                    // No group could be found or created, which happens for an item with no
                    // address when the destination has no groups. The item then throws instead of
                    // being dropped.
                    if (pingProbeGroupData == null)
                    {
                        throw new ArgumentNullException(nameof(pingProbeGroupData));
                    }

                    var probeData = new PingProbeData { Index = sequenceId };

                    // Parses with the invariant culture, so "12.5" reads the same under any
                    // machine locale. The value then goes through Milliseconds to int and then to
                    // ushort.
                    if (double.TryParse(roundTripTime, NumberStyles.Float, CultureInfo.InvariantCulture, out double rtt))
                    {
                        probeData.RoundTripTimeMSec = (ushort) (int) new Milliseconds(rtt);
                    }
                    else
                    {
                        throw new InvalidDataException("ERROR in " + nameof(MetricItemsToPingProbeGroupsConverter) + "." + nameof(Convert) + ": Could not convert RTT value '" + roundTripTime +"' to ushort.");
                    }

                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.mpls", out string mpls))
                    {
                        probeData.Mpls = mpls;
                    }

                    // The object value is formatted as text and then parsed as a byte, so an int
                    // 46 and a string "46" both give 46. Text such as "300" that is outside 0–255
                    // gives null instead of throwing.
                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.dscp.number", out object dscp))
                    {
                        probeData.Dscp = byte.TryParse(string.Format("{0}", dscp), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedDscp) ? parsedDscp : (byte?)null;
                    }

                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.ecn.number", out object ecn))
                    {
                        probeData.Ecn = byte.TryParse(string.Format("{0}", ecn), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedEcn) ? parsedEcn : (byte?)null;
                    }

                    // Unlike the byte fields, an unparseable flag value leaves TcpFlagValue
                    // untouched rather than setting it to null.
                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.tcp-flags.number", out object tcpflag) && ushort.TryParse(tcpflag.ToString(), out var parsedFlag))
                    {
                        probeData.TcpFlagValue = parsedFlag;
                    }

                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.quic-ect0-count.number", out object quicEct0Count))
                    {
                        probeData.QuicEct0Count = byte.TryParse(string.Format("{0}", quicEct0Count), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) ? parsedValue : (byte?)null;
                    }

                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.quic-ect1-count.number", out object quicEct1Count))
                    {
                        probeData.QuicEct1Count = byte.TryParse(string.Format("{0}", quicEct1Count), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) ? parsedValue : (byte?)null;
                    }

                    if (iMetricItem.MetricData.TryGetValue("cp-ping.results.quic-ecn-ce-count.number", out object quicEcnCeCount))
                    {
                        probeData.QuicEcnCeCount = byte.TryParse(string.Format("{0}", quicEcnCeCount), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) ? parsedValue : (byte?)null;
                    }

                    pingProbeGroupData.AddProbe(probeData);
                }

                // The counter also advances for skipped "null" items.
                sequenceId++;
            }

            return destination;
        }
    }
}
