/*
 * Turns the step and top-level data of a DNS monitor test into one DnsTraceData. Convert first
 * asks TryPopulateDnsNameServerMetrics about the last step. If it returns false, after setting a
 * name-server error, only the first step's protocol and timestamp are added. Otherwise each step
 * becomes a numbered level holding its query, its answer, authority and additional records (built
 * from metric items through the key tables) and its server statistics. Any DNSSEC traces are
 * gathered and stored as JSON. Host, client subnet and the global error code are applied last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    /// <summary>
    /// All members are static and the tables are read-only, so calls share no mutable state.
    /// </summary>
    internal class DnsDataMetricConverter
    {
        /// <summary>
        /// Logical field names used to index the three section key tables, so one
        /// CreateResponseRecord serves the answer, authority and additional sections.
        /// </summary>
        private const string KeyClass = "Class";
        private const string KeyInfo = "Info";
        private const string KeyName = "Name";
        private const string KeyTtl = "Ttl";
        private const string KeyType = "Type";

        /// <summary>
        /// Compared case-insensitively with the step's protocol value to set IsTcp.
        /// </summary>
        private const string TCP = "TCP";

        /// <summary>
        /// Maps the top-level error code to the trace error enum at the end of Convert; a code
        /// missing here leaves Unknown, or an error code already set by a step.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableDnsTraceErrorCode> DnsErrorsTable =
            new Dictionary<string, AvailableDnsTraceErrorCode>
            {
                {"cp-dns.results.error.none", AvailableDnsTraceErrorCode.None},
                {
                    "cp-dns.results.error.nameserver-resolution-failure",
                    AvailableDnsTraceErrorCode.DnsDirectInnerResolveError
                },
                {"cp-dns.results.error.nameserver-unreachable", AvailableDnsTraceErrorCode.NameServerUnreachable},

                {"cp-dns.results.error.form-err", AvailableDnsTraceErrorCode.BadReturnCode_1},
                {"cp-dns.results.error.serv-fail", AvailableDnsTraceErrorCode.BadReturnCode_2},
                {"cp-dns.results.error.nx-domain", AvailableDnsTraceErrorCode.BadReturnCode_3},
                {"cp-dns.results.error.not-imp", AvailableDnsTraceErrorCode.BadReturnCode_4},
                {"cp-dns.results.error.refused", AvailableDnsTraceErrorCode.BadReturnCode_5},
                {"cp-dns.results.error.yx-domain", AvailableDnsTraceErrorCode.BadReturnCode_6},
                {"cp-dns.results.error.yxrr-set", AvailableDnsTraceErrorCode.BadReturnCode_7},
                {"cp-dns.results.error.nxrr-set", AvailableDnsTraceErrorCode.BadReturnCode_8},
                {"cp-dns.results.error.not-auth", AvailableDnsTraceErrorCode.BadReturnCode_9},
                {"cp-dns.results.error.not-zone", AvailableDnsTraceErrorCode.BadReturnCode_10},

                {"cp-dns.results.error.missing-host", AvailableDnsTraceErrorCode.Other_InputHost},
                {"cp-dns.results.error.dnssec-answer-unsigned", AvailableDnsTraceErrorCode.DnssecAnswerUnsigned},
                {
                    "cp-dns.results.error.dnssec-resolution-failure",
                    AvailableDnsTraceErrorCode.DnssecResolutionFailure
                },
                {"cp-dns.results.error.dnssec-unknown", AvailableDnsTraceErrorCode.DnssecUnknown},
                {"cp-dns.results.error.invalid-host", AvailableDnsTraceErrorCode.DnsOtherInvalidUrl},
                {"cp-dns.results.error.timeout", AvailableDnsTraceErrorCode.Timeout}
            };

        /// <summary>
        /// Maps a step's status string to its return code; a status missing here leaves ReturnCode
        /// unset for that level.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableDnsTraceRCode> DnsReturnCodesTable =
            new Dictionary<string, AvailableDnsTraceRCode>
            {
                {"cp-dns.results.error.none", AvailableDnsTraceRCode.NoError},
                {"cp-dns.results.error.form-err", AvailableDnsTraceRCode.FormatError},
                {"cp-dns.results.error.serv-fail", AvailableDnsTraceRCode.ServerError},
                {"cp-dns.results.error.nx-domain", AvailableDnsTraceRCode.NonexistentDomain},
                {"cp-dns.results.error.not-imp", AvailableDnsTraceRCode.NotImplementedError},
                {"cp-dns.results.error.refused", AvailableDnsTraceRCode.Refused},
                {"cp-dns.results.error.yx-domain", AvailableDnsTraceRCode.ExistingDomain},
                {"cp-dns.results.error.yxrr-set", AvailableDnsTraceRCode.ExistingRrSet},
                {"cp-dns.results.error.nxrr-set", AvailableDnsTraceRCode.NonexistentRrSet},
                {"cp-dns.results.error.not-auth", AvailableDnsTraceRCode.NotAuthoritative},
                {"cp-dns.results.error.not-zone", AvailableDnsTraceRCode.NameNotZone},
                {"cp-dns.results.error.timeout", AvailableDnsTraceRCode.Timeout}
            };

        /// <summary>
        /// Resolves each logical field to the metric data key of the answer section; the authority
        /// and additional tables below differ only in that key prefix.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> AnswerKeysTable = new Dictionary<string, string>
        {
            {KeyName, "cp-dns.results.answer.name"},
            {KeyClass, "cp-dns.results.answer.class"},
            {KeyType, "cp-dns.results.answer.type"},
            {KeyInfo, "cp-dns.results.answer.info"},
            {KeyTtl, "cp-dns.results.answer.ttl"}
        };

        private static readonly IReadOnlyDictionary<string, string> AuthorityKeysTable = new Dictionary<string, string>
        {
            {KeyName, "cp-dns.results.authority.name"},
            {KeyClass, "cp-dns.results.authority.class"},
            {KeyType, "cp-dns.results.authority.type"},
            {KeyInfo, "cp-dns.results.authority.info"},
            {KeyTtl, "cp-dns.results.authority.ttl"}
        };

        private static readonly IReadOnlyDictionary<string, string> AdditionalKeysTable = new Dictionary<string, string>
        {
            {KeyName, "cp-dns.results.additional.name"},
            {KeyClass, "cp-dns.results.additional.class"},
            {KeyType, "cp-dns.results.additional.type"},
            {KeyInfo, "cp-dns.results.additional.info"},
            {KeyTtl, "cp-dns.results.additional.ttl"}
        };

        /// <summary>
        /// One entry for each step that carries a DNSSEC trace metric; Level is that step's 1-based
        /// position.
        /// </summary>
        class DnssecData
        {
            public int Level { get; set; }
            public string Trace { get; set; }
            public string TrustChain { get; set; }   
        }

        /// <summary>
        /// Root object serialized with JsonConvert into DnssecData; the getter-only Version is
        /// written out with the list.
        /// </summary>
        class DnssecCapture
        {
            public int Version { get; } = 1;
            public IList<DnssecData> DnssecDataList { get; set; }            = new List<DnssecData>();
        }

        public static DnsTraceData Convert(IMonitorTestResults monitorTestResults)
        {
            // A null result, null steps or an empty step list give null instead of an empty trace.
            if (monitorTestResults?.StepResults == null || !monitorTestResults.StepResults.Any())
            {
                return null;
            }

            var r = new DnsTraceData();
            var timeFrameResolver = new TimeFrameResolver();

            // On a name-server failure, no per-step levels are built; the error code set by the
            // call stays on r.
            if (!TryPopulateDnsNameServerMetrics(r, monitorTestResults))
            {
                var firstStepData = monitorTestResults.StepResults.First()
                                                      .OtherData;
                PopulateDnsTraceData(r, firstStepData, timeFrameResolver);
                return r;
            }

            // Incremented before use, so the first step gets Index 1 and DnssecData.Level 1.
            byte level = 0;
            // Holds the duration of the last step that reports one, not a sum across steps.
            int? spanMSec = null;
            var matrix = new DnssecCapture();
            foreach (var step in monitorTestResults.StepResults)
            {
                var data = step.OtherData;

                level++;

                // An invalid-URL error in any step returns at once, keeping only the levels added
                // for earlier steps and skipping host, subnet and DNSSEC output.
                if (data.TryGetValue("common.results.error-code", out string errorCode) &&
                    errorCode.Equals("common.results.error.other.invalid-url"))
                {
                    r.ErrorCode = AvailableDnsTraceErrorCode.DnsOtherInvalidUrl;
                    return r;
                }

                var response = new DnsTraceResponseData();

                foreach (var answer in GetAnswers(step))
                {
                    response.AddAnswer(answer);
                }

                foreach (var authority in GetAuthorities(step))
                {
                    response.AddAuthority(authority);
                }

                foreach (var additional in GetAdditionals(step))
                {
                    response.AddAdditional(additional);
                }

                // Once set by a step with neither answers nor authorities, this code is not
                // cleared by later steps; only the top-level error code can replace it.
                if (0 == response.CountAnswers && 0 == response.CountAuthorities)
                    r.ErrorCode = AvailableDnsTraceErrorCode.TargetDnsServerNoResponse;

                if (data.TryGetValue("cp-dns.results.question.name", out string name))
                    response.Query.Name = name;
                if (data.TryGetValue("cp-dns.results.question.type",
                    out string dnsType))
                {
                    // An unparsable type leaves the query type at its default, and that value is
                    // also copied into the level's QueryType.
                    if (Enum.TryParse<AvailableDnsQueryType>(dnsType, out var dnsTypeEnumVal))
                        response.Query.DnsType = dnsTypeEnumVal;
                }

                if (data.TryGetValue("cp-dns.results.question.class",
                    out string dnsClass))
                {
                    if (Enum.TryParse<AvailableDnsTraceClass>(dnsClass, out var dnsClassEnumVal))
                        response.Query.DnsClass = dnsClassEnumVal;
                }

                var dnsTraceDataLevelGroup =
                    new DnsTraceDataLevelGroupStats();

                if (data.TryGetValue("cp-dns.results.server.address", out IPAddress ip))
                    dnsTraceDataLevelGroup.ServerAddress = ip.ToString();
                if (data.TryGetValue("cp-dns.results.server.port", out InternetPort port))
                    dnsTraceDataLevelGroup.ServerPort = (ushort)port;
                if (data.TryGetValue("cp-dns.results.duration.ms", out Milliseconds responseTime))
                {
                    dnsTraceDataLevelGroup.LookupTimeMSec = (int)responseTime;
                    spanMSec = (int)responseTime;
                }
                // Sizes above int.MaxValue are stored as -1: 3000000000 bytes gives -1, while 512
                // stays 512.
                if (data.TryGetValue("cp-dns.results.received-bytes", out ReceivedBytes size))
                    dnsTraceDataLevelGroup.CountBytes = (ulong)size > int.MaxValue ? -1 : (int)(ulong)size;
                if (data.TryGetValue("cp-dns.results.status", out string status))
                {
                    if (DnsReturnCodesTable.TryGetValue(status, out var value))
                        dnsTraceDataLevelGroup.ReturnCode = value;
                }

                if (data.TryGetValue("cp-dns.results.nsid", out string nsid))
                    dnsTraceDataLevelGroup.NameServerId = nsid;
                if (data.TryGetValue("cp-dns.results.hostname-bind", out string hostNameBind))
                    dnsTraceDataLevelGroup.ServerHostNameBind = hostNameBind;
                if (data.TryGetValue("common.results.error-details", out string errorDetails))
                    dnsTraceDataLevelGroup.ErrorMessage = errorDetails;

                if (data.TryGetValue("cp-dns.results.server.name", out string host))
                    dnsTraceDataLevelGroup.ServerAddressInput = host;

                // Each level holds one group, and each group holds this step's response with one
                // statistics entry.
                var responseData =
                    new DnsTraceDataLevelGroup
                    {
                        ResponseData = response
                    };

                responseData.Add(dnsTraceDataLevelGroup);

                var dnsTraceDataLevel =
                    new DnsTraceDataLevel
                    {
                        Index     = level,
                        QueryType = response.Query.DnsType
                    };

                dnsTraceDataLevel.Add(responseData);

                // Only the first metric item holding a DNSSEC trace is used; any later ones in the
                // step are ignored.
                var dnssecMetric = GetMatchingMetricItems(step, "cp-dns.results.dnssec-trace")
                   .FirstOrDefault();
                if (dnssecMetric != null)
                {
                    var dnssecData = new DnssecData();
                    dnssecData.Level = level;
                    if (dnssecMetric.MetricData.TryGetValue("cp-dns.results.dnssec-trace", out string dnssecTrace))
                        dnssecData.Trace = dnssecTrace;
                    if (dnssecMetric.MetricData.TryGetValue("cp-dns.results.dnssec-trust-chain", out string dnssecTrustChain))
                        dnssecData.TrustChain = dnssecTrustChain;
                    matrix.DnssecDataList.Add(dnssecData);
                    // Set as soon as one step has DNSSEC data, even if its trace and trust chain
                    // keys are absent.
                    r.IsDnssecDataAvailable = true;
                }

                // Runs for every step, so IsTcp and TimestampUtc end up with the values of the
                // last step that supplies them.
                PopulateDnsTraceData(r, data, timeFrameResolver);

                // A rejected level sets Other_InputValue and stops the loop; unlike the
                // invalid-URL case, the top-level data below is still applied.
                if (!r.Add(dnsTraceDataLevel))
                {
                    r.ErrorCode = AvailableDnsTraceErrorCode.Other_InputValue;
                    break;
                }
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.url", out Uri uri))
            {
                // DnsSafeHost gives the host without port or scheme, and IPv6 hosts without
                // brackets.
                r.Host = uri.DnsSafeHost;
            }

            if (spanMSec.HasValue)
                r.SpanMSec = spanMSec.Value;
            
            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.edns-client-subnet", out string ednsSubnet))
            {
                var (ip, netmask) = ParseEdnsSubnet(ednsSubnet);

                r.ClientSubnetAddress = ip;
                r.ClientSubnetMask = netmask;
            }

            // matrix is never null here; JSON is written only if at least one step held DNSSEC
            // data.
            if (matrix?.DnssecDataList?.Count > 0)
            {
                var data = Newtonsoft.Json.JsonConvert.SerializeObject(matrix);
                r.DnssecData = data;
            }

            if (monitorTestResults.OtherData.TryGetValue("common.results.error-code", out string globalErrorCode))
            {
                // Any top-level error code turns a still-clean result into Unknown, and a known
                // code then overrides it or any code a step set.
                if (r.ErrorCode == AvailableDnsTraceErrorCode.None)
                    r.ErrorCode = AvailableDnsTraceErrorCode.Unknown;
                if (DnsErrorsTable.TryGetValue(globalErrorCode, out var dnsErrorCodeEnumVal))
                    r.ErrorCode = dnsErrorCodeEnumVal;
            }

            return r;
        }

        /// <summary>
        /// Reads the five record fields through the section's key table; fields missing from the
        /// metric data keep their defaults, and unparsable type or class strings are skipped.
        /// </summary>
        private static DnsTraceResponseRecordAnswer CreateResponseRecord(IMetricItem metricItem,
                                                                         IReadOnlyDictionary<string, string> keysTable)
        {
            //
            // cp-dns.<>.* as defined by the DNS metric type.
            //

            var responseRecord = new DnsTraceResponseRecordAnswer();
            var data           = metricItem.MetricData;
            if (data.TryGetValue(keysTable[KeyName], out string name))
                responseRecord.Name = name;
            if (data.TryGetValue(keysTable[KeyType], out string dnsType))
            {
                if (Enum.TryParse<AvailableDnsTraceType>(dnsType, out var dnsTypeEnumVal))
                    responseRecord.DnsType = dnsTypeEnumVal;
            }

            if (data.TryGetValue(keysTable[KeyClass], out string dnsClass))
            {
                if (Enum.TryParse<AvailableDnsTraceClass>(dnsClass, out var dnsClassEnumVal))
                    responseRecord.DnsClass = dnsClassEnumVal;
            }

            if (data.TryGetValue(keysTable[KeyTtl], out object dnsTtl))
                responseRecord.TTL = System.Convert.ToUInt32(dnsTtl);
            if (data.TryGetValue(keysTable[KeyInfo], out string info))
                responseRecord.Info = info;

            return responseRecord;
        }

        private static IEnumerable<DnsTraceResponseRecordAnswer>
            GetAdditionals(IStepResults stepResults) => GetResponseRecordsList(stepResults, AdditionalKeysTable);

        private static IEnumerable<DnsTraceResponseRecordAnswer>
            GetAnswers(IStepResults stepResults) => GetResponseRecordsList(stepResults, AnswerKeysTable);

        private static IEnumerable<DnsTraceResponseRecordAnswer>
            GetAuthorities(IStepResults stepResults) => GetResponseRecordsList(stepResults, AuthorityKeysTable);

        /// <summary>
        /// Lazy filter, evaluated again each time the result is enumerated; it keeps metric items
        /// whose data contains the key.
        /// </summary>
        private static IEnumerable<IMetricItem> GetMatchingMetricItems(IStepResults stepResults, string key)
            => stepResults.Metrics.Where(metric => metric.MetricData.ContainsKey(key));

        /// <summary>
        /// One record for each metric item that has the section's name key; items holding other
        /// fields of the section but no name are not read.
        /// </summary>
        private static IEnumerable<DnsTraceResponseRecordAnswer> GetResponseRecordsList(IStepResults stepResults,
            IReadOnlyDictionary<string, string> keysTable)
        {
            var responseRecordsList = new List<DnsTraceResponseRecordAnswer>();

            //
            // We iterate over the records based on their name. The decision is arbitrary.
            // NOTE that DNS name is a compulsory mapping field by the DNS monitor type.
            //
            var matchingMetricItems = GetMatchingMetricItems(stepResults, keysTable[KeyName]);
            foreach (var matchingMetricItem in matchingMetricItems)
            {
                responseRecordsList.Add(CreateResponseRecord(matchingMetricItem, keysTable));
            }

            return responseRecordsList;
        }

        private static (IPAddress ip, byte netmask) ParseEdnsSubnet(string ednsSubnet)
        {
            IPAddress ip;
            byte netmask = 0;

            var slashPosition = ednsSubnet.IndexOf('/');
            // A slash at position 0 is treated as no slash, so the whole string is parsed and
            // fails, leaving ip null.
            if (slashPosition > 0)
                IPAddress.TryParse(ednsSubnet.Substring(0, slashPosition).Trim(), out ip);
            else
                IPAddress.TryParse(ednsSubnet, out ip);

            if (ip != null)
            {
                // Address length in bytes: 4 for IPv4 and 16 for IPv6, so the longest prefix is 32
                // or 128 bits.
                var bits = ip.GetAddressBytes().Length;
                // No slash, a trailing slash, a non-byte prefix, zero, or a prefix longer than the
                // address all fall back to the full address length.
                if (-1 == slashPosition || slashPosition >= ednsSubnet.Length - 1 ||
                    !byte.TryParse(ednsSubnet.Substring(slashPosition + 1), out netmask) || 0 == netmask ||
                    netmask > 8 * bits)
                {
                    netmask = (byte)(8 * bits);
                }
            }

            return (ip, netmask);
        }

        /// <summary>
        /// Sets only the fields whose keys are present; a step time frame equal to
        /// TimeFrame.Invalid leaves TimestampUtc unchanged.
        /// </summary>
        private static void PopulateDnsTraceData(DnsTraceData destination,
                                                 IReadOnlyDictionary<string, object> stepOtherData,
                                                 TimeFrameResolver timeFrameResolver)
        {
            if (stepOtherData.TryGetValue("cp-dns.results.protocol", out string protocol))
                destination.IsTcp = protocol.Equals(TCP, StringComparison.InvariantCultureIgnoreCase);
            if (stepOtherData.TryGetValue("common.results.metrics.timeframe.step", out TimeFrame timeframe) &&
                timeframe != TimeFrame.Invalid)
                destination.TimestampUtc = timeFrameResolver.ToDateTime(timeframe.Begin);
        }

        /// <summary>
        /// Records the inner resolve time from the last step and checks the top-level error code
        /// for a name-server failure before the per-step path runs.
        /// </summary>
        private static bool TryPopulateDnsNameServerMetrics(
            DnsTraceData destination,
            IMonitorTestResults monitorTestResults)
        {
            var stepOtherData =
                monitorTestResults.StepResults.Last()
                                  .OtherData;

            if (stepOtherData.TryGetValue("cp-dns.results.server.duration.ms", out Milliseconds durationMs))
                destination.DirectInnerResolveTimeMSec = (ushort)(int)durationMs;

            if (monitorTestResults.OtherData.TryGetValue("common.results.error-code", out string errorCode))
            {
                if (errorCode.Equals("cp-dns.results.error.nameserver-resolution-failure"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.DnsDirectInnerResolveError;
                }
                else if (errorCode.Equals("cp-dns.results.error.nameserver-unreachable"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.NameServerUnreachable;
                }

                // Only the two name-server errors above make the method return false, copying the
                // code to ErrorCode; any other error code returns true.
                if (destination.DirectInnerResolveErrorCode != AvailableDnsTraceErrorCode.None)
                {
                    destination.ErrorCode = destination.DirectInnerResolveErrorCode;
                    return false;
                }
            }

            return true;
        }
    }
}
